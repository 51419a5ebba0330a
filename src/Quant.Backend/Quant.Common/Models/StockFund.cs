namespace Quant.Common.Models
{
	/// <summary>
	/// 资金账号的资金；信用账户另有可用保证金
	/// </summary>
	public class StockFund : NotifyEntity
	{
		private decimal _fundavl;
		private decimal _availableMargin;

		public string FundID { get; set; }

		/// <summary>
		/// 可用资金
		/// </summary>
		public decimal Fundavl
		{
			get { return _fundavl; }
			set { Set(ref _fundavl, value); }
		}

		/// <summary>
		/// 证券市值
		/// </summary>
		public decimal StockValue { get; set; }

		/// <summary>
		/// 可用保证金（信用账户）
		/// </summary>
		public decimal AvailableMargin
		{
			get { return _availableMargin; }
			set { Set(ref _availableMargin, value); }
		}
	}
}
