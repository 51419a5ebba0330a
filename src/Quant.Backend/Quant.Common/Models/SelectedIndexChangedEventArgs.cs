using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 下拉列表的选中项变了
	/// </summary>
	public class SelectedIndexChangedEventArgs : EventArgs
	{
	}
}
