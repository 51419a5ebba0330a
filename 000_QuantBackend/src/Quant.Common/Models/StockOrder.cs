using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 股票委托
	/// </summary>
	public class StockOrder : BaseEntity
	{
		public string FundID { get; set; }

		public string CustID { get; set; }

		public int StrategyNo { get; set; }

		public int TradeNo { get; set; }

		/// <summary>
		/// 批次号，批量委托才有
		/// </summary>
		public string BatchNo { get; set; }

		/// <summary>
		/// 委托编号，"0"为柜台尚未受理
		/// </summary>
		public string Ordersno { get; set; }

		/// <summary>
		/// 内部委托号
		/// </summary>
		public string InOrdersno { get; set; }

		/// <summary>
		/// 市场ID：1 沪市、2 深市
		/// </summary>
		public string Market { get; set; }

		public string StockCode { get; set; }

		public string StockName { get; set; }

		/// <summary>
		/// 买卖方向：B 买、S 卖
		/// </summary>
		public string BsFlag { get; set; }

		/// <summary>
		/// 信用类型：0 普通（担保品）、1 融资/融券、2 买券还券/卖券还款
		/// </summary>
		public string CreditType { get; set; }

		public decimal OrderPrice { get; set; }

		public decimal OrderQuantity { get; set; }

		public decimal MatchQuantity { get; set; }

		public decimal MatchAmount { get; set; }

		/// <summary>
		/// 已撤单
		/// </summary>
		public bool IsCancel { get; set; }

		/// <summary>
		/// 废单
		/// </summary>
		public bool IsTrash { get; set; }

		public bool HasError { get; set; }

		public string Error { get; set; }

		public DateTime CreatedOn { get; set; }

		public PositionStatus PositionStatus { get; set; }

		/// <summary>
		/// 已在下单时提示过，批量回报时不再提示
		/// </summary>
		public bool IsPublished { get; set; }
	}
}
