using System.Collections.ObjectModel;

namespace Quant.Common.Models
{
	/// <summary>
	/// Carries a call's success flag and error text, with rows in an ObservableCollection for
	/// binding.
	/// </summary>
	public class DataListResult<T>
	{
		public bool IsSuccess { get; set; }

		public ObservableCollection<T> Result { get; set; }

		public string Error { get; set; }
	}
}
