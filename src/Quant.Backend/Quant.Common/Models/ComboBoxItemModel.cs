namespace Quant.Common.Models
{
	/// <summary>
	/// 下拉列表的一项：Value 为取值，Text 为显示的文字
	/// </summary>
	public class ComboBoxItemModel
	{
		public string Value { get; set; }

		public string Text { get; set; }
	}
}
