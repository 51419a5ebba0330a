/*
 * Input classes for placing and cancelling a futures order. The CancelOrderParameter fields go
 * into the CTP cancel request as they are, except OrderSysID, which is trimmed and also keys the
 * waiting cancel callback.
 */
namespace Quant.CTPTradeAdapter.Model
{
	/// <summary>
	/// 期货报单参数
	/// </summary>
	public class OrderParameter
	{
		public string InstrumentID { get; set; }

		public OpenCloseFlag OpenCloseFlag { get; set; }

		public DirectionType Direction { get; set; }

		public decimal Price { get; set; }

		public int Quantity { get; set; }

		/// <summary>
		/// 报单引用的后缀（如"_"加策略编号），接口在前面加上本次登录内递增的序号
		/// </summary>
		public string OrderRef { get; set; }

		public VolumeConditionType VolumeCondition { get; set; }

		/// <summary>
		/// 价格档位：0 最新价，1-10 买一至买十，11-20 卖一至卖十
		/// </summary>
		public int PriceLevel { get; set; }

		/// <summary>
		/// 价格浮动，单位0.01
		/// </summary>
		public int PriceFloat { get; set; }
	}

	/// <summary>
	/// 撤单参数
	/// </summary>
	public class CancelOrderParameter
	{
		public string InstrumentID { get; set; }

		public string ExchangeID { get; set; }

		public string OrderSysID { get; set; }

		/// <summary>
		/// Delete is the only value the enum offers.
		/// </summary>
		public ActionFlag ActionFlag { get; set; }

		public string OrderRef { get; set; }
	}
}
