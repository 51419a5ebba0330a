namespace Quant.CTPTradeAdapter.Model
{
	/// <summary>
	/// 开平标志
	/// </summary>
	public enum OpenCloseFlag
	{
		Open,
		Close
	}

	/// <summary>
	/// 买卖方向
	/// </summary>
	public enum DirectionType
	{
		Buy,
		Sell
	}

	/// <summary>
	/// 成交量条件：CV 即全部数量
	/// </summary>
	public enum VolumeConditionType
	{
		CompleteVolume,
		CV = CompleteVolume
	}

	/// <summary>
	/// 报单操作标志
	/// </summary>
	public enum ActionFlag
	{
		Delete
	}
}
