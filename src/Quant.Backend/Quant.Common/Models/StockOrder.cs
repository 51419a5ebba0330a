using System;
using System.Collections.Generic;

namespace Quant.Common.Models
{
	/// <summary>
	/// 股票委托
	/// </summary>
	public class StockOrder : NotifyEntity
	{
		private bool _isSelected;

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
		/// 信用类型：0 普通（担保品）；1 融资：B 融资买入、S 卖券还款；2 融券：S 融券卖出、B 买券还券
		/// </summary>
		public string CreditType { get; set; }

		public decimal OrderPrice { get; set; }

		public decimal OrderQuantity { get; set; }

		public decimal MatchQuantity { get; set; }

		public decimal MatchAmount { get; set; }

		/// <summary>
		/// 委托金额
		/// </summary>
		public decimal OrderAmount
		{
			get { return OrderPrice * OrderQuantity; }
		}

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

		/// <summary>
		/// 可撤：已受理、未撤、非废单且未全部成交
		/// </summary>
		public bool CancelEnabled
		{
			get { return !HasError && !IsTrash && !IsCancel && !string.IsNullOrEmpty(Ordersno) && Ordersno != "0" && MatchQuantity < OrderQuantity; }
		}

		/// <summary>
		/// 列表中勾选
		/// </summary>
		public bool IsSelected
		{
			get { return _isSelected; }
			set { Set(ref _isSelected, value); }
		}

		/// <summary>
		/// 所属的固收理财流程ID（补单时填写）
		/// </summary>
		public int ID { get; set; }

		/// <summary>
		/// 所属流程的交易号
		/// </summary>
		public List<int> TradeNoList { get; set; }
	}
}
