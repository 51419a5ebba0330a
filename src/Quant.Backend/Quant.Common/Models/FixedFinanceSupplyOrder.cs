namespace Quant.Common.Models
{
	/// <summary>
	/// 一个流程当天的补单（存为个性化设置）：Total 应补股数，Order 应补金额，Match、Amount 已成交的股数、金额，Unit 执行单元
	/// </summary>
	public class FixedFinanceSupplyOrder
	{
		public int ID { get; set; }

		/// <summary>
		/// yyyy-MM-dd
		/// </summary>
		public string Date { get; set; }

		public decimal Total { get; set; }

		public decimal Order { get; set; }

		public decimal Match { get; set; }

		public decimal Amount { get; set; }

		public string Unit { get; set; }
	}
}
