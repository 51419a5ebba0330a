namespace Quant.Common.Models
{
	/// <summary>
	/// 策略类型，消息中的 strStrategyType / strategytype 为名称或数值
	/// </summary>
	public enum StrategyTypeEnum
	{
		Normal = 0,
		Strategy = 1,
		Sequence = 2,
		Quote = 3,
		Procedural = 4,
		ETFArbitrage = 5,
		FixedFinance = 6
	}

	public enum PositionStatus
	{
		Open = 0,
		Close = 1
	}

	/// <summary>
	/// 成交回报类型，消息中的 nMatchType
	/// </summary>
	public enum MatchType
	{
		/// <summary>成交</summary>
		CJ = 0,
		/// <summary>撤单（数量为撤销的数量）</summary>
		Cancelt = 1,
		/// <summary>部成部撤</summary>
		Partcanceled = 2,
		/// <summary>改单（原委托的剩余数量撤销）</summary>
		Amending = 3,
		/// <summary>成交，同 CJ</summary>
		Success = CJ
	}

	public enum RiskStatus
	{
		Normal = 0,
		Changed = 1
	}

	public enum RiskType
	{
		Module = 0,
		Strategy = 1
	}
}
