using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 期权委托
	/// </summary>
	public class OptionOrder : BaseEntity
	{
		public string FundID { get; set; }

		public int StrategyNo { get; set; }

		public int TradeNo { get; set; }

		/// <summary>
		/// 委托编号
		/// </summary>
		public string OrderID { get; set; }

		public string OptionCode { get; set; }

		public string OptionName { get; set; }

		/// <summary>
		/// 期权业务：OPB 买入开仓、OPS 卖出开仓、OCB 买入平仓、OCS 卖出平仓、CVO 备兑开仓、CVC 备兑平仓、OEX 行权
		/// </summary>
		public string StockBusiness { get; set; }

		/// <summary>
		/// 撤单委托
		/// </summary>
		public bool IsWithdraw { get; set; }

		public decimal OrderPrice { get; set; }

		public decimal OrderQuantity { get; set; }

		public decimal MatchQuantity { get; set; }

		public decimal MatchAmount { get; set; }

		public bool HasError { get; set; }

		public string Error { get; set; }

		public DateTime CreatedOn { get; set; }

		public bool IsPublished { get; set; }
	}
}
