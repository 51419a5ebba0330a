namespace Quant.Common.Models
{
	/// <summary>
	/// 资金账号的资金；信用账户另有保证金、授信和负债
	/// </summary>
	public class StockFund : NotifyEntity
	{
		private decimal _fundavl;
		private decimal _availableMargin;

		public string FundID { get; set; }

		/// <summary>
		/// 币种：0 人民币
		/// </summary>
		public string MoneyType { get; set; }

		/// <summary>
		/// 资金余额（可用加冻结）
		/// </summary>
		public decimal FundBalance { get; set; }

		/// <summary>
		/// 可用资金
		/// </summary>
		public decimal Fundavl
		{
			get { return _fundavl; }
			set { Set(ref _fundavl, value); }
		}

		/// <summary>
		/// 冻结资金（未成交的买入委托）
		/// </summary>
		public decimal FrozenFund { get; set; }

		/// <summary>
		/// 证券市值
		/// </summary>
		public decimal StockValue { get; set; }

		/// <summary>
		/// 总资产
		/// </summary>
		public decimal TotalAsset { get; set; }

		/// <summary>
		/// 可用保证金（信用账户）
		/// </summary>
		public decimal AvailableMargin
		{
			get { return _availableMargin; }
			set { Set(ref _availableMargin, value); }
		}

		/// <summary>
		/// 可用授信额度（信用账户）
		/// </summary>
		public decimal AvailableCredit { get; set; }

		/// <summary>
		/// 融资负债（信用账户）
		/// </summary>
		public decimal FinanceDebt { get; set; }

		/// <summary>
		/// 融券负债，按卖出金额（信用账户）
		/// </summary>
		public decimal ShortDebt { get; set; }
	}
}
