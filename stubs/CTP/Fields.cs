// Stand-in for the CTP trader API's data fields: the records the requests carry and the answers and pushes return.
// Not the vendor's layout: plain classes, sent as JSON in the frames of stubs/StubServer/Wire.cs.
namespace CTP
{
	public enum Direction
	{
		Buy,
		Sell
	}

	public enum OffsetFlag
	{
		Open,
		Close
	}

	public enum PosiDirection
	{
		Long,
		Short
	}

	public enum OrderStatus
	{
		AllTraded,
		NoTradeQueueing,
		Canceled
	}

	/// <summary>
	/// The error of an answer; ErrorID 0 is success.
	/// </summary>
	public class RspInfo
	{
		public int ErrorID;
		public string ErrorMsg;
	}

	public class ReqAuthenticateField
	{
		public string BrokerID, UserID, UserProductInfo, AuthCode;
	}

	public class RspAuthenticateField
	{
		public string BrokerID, UserID, UserProductInfo;
	}

	public class ReqUserLoginField
	{
		public string BrokerID, UserID, Password, MacAddress;
	}

	public class RspUserLoginField
	{
		public string BrokerID, UserID, TradingDay;
		public int SessionID;
	}

	public class UserLogoutField
	{
		public string BrokerID, UserID;
	}

	/// <summary>
	/// The filter of every query; an empty InstrumentID means all instruments.
	/// </summary>
	public class QryField
	{
		public string BrokerID, InvestorID, InstrumentID;
	}

	public class SettlementInfoField
	{
		public string BrokerID, InvestorID, TradingDay, Content;
	}

	public class SettlementInfoConfirmField
	{
		public string BrokerID, InvestorID, ConfirmDate;
	}

	public class InputOrderField
	{
		public string BrokerID, InvestorID, InstrumentID, OrderRef;
		public Direction Direction;
		public OffsetFlag Offset;
		public double LimitPrice;
		public int Volume;
	}

	public class InputOrderActionField
	{
		public string BrokerID, InvestorID, InstrumentID, ExchangeID, OrderSysID, OrderRef;
	}

	public class OrderField
	{
		public string InvestorID, InstrumentID, ExchangeID, OrderRef, OrderLocalID, OrderSysID, InsertDate, InsertTime, StatusMsg;
		public int SessionID, Volume, VolumeTraded;
		public Direction Direction;
		public OffsetFlag Offset;
		public double LimitPrice;
		public OrderStatus Status;
	}

	public class TradeField
	{
		public string InvestorID, InstrumentID, ExchangeID, OrderRef, OrderLocalID, OrderSysID, TradeID, TradeDate, TradeTime;
		public Direction Direction;
		public OffsetFlag Offset;
		public double Price;
		public int Volume;
	}

	public class TradingAccountField
	{
		public string BrokerID, AccountID;
		public double PreBalance, Balance, Available, CurrMargin, FrozenMargin, CloseProfit;
	}

	public class InvestorPositionField
	{
		public string InvestorID, InstrumentID, ExchangeID;
		public PosiDirection PosiDirection;
		public int Position;
		public double OpenCost, UseMargin;
	}

	public class InvestorPositionDetailField
	{
		public string InvestorID, InstrumentID, ExchangeID, TradeID, OpenDate;
		public Direction Direction;
		public int Volume;
		public double OpenPrice, Margin;
	}

	public class InstrumentField
	{
		public string InstrumentID, ExchangeID, InstrumentName;
		public int VolumeMultiple;
		public double PriceTick;
	}
}
