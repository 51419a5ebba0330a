namespace Quant.Common.Models
{
	/// <summary>
	/// 资金账号
	/// </summary>
	public class AccountInfo : BaseEntity
	{
		public string FundID { get; set; }

		/// <summary>
		/// 机构代码
		/// </summary>
		public string OrgID { get; set; }

		/// <summary>
		/// 信用标志：0 普通账户、1 信用账户
		/// </summary>
		public string CreditFlag { get; set; } = "0";

		public bool IsCreditAccount
		{
			get { return CreditFlag == "1"; }
		}

		/// <summary>
		/// 期货账户的客户权益（上日结存加平仓盈亏），期货接口查询资金时填写，以下同
		/// </summary>
		public decimal Balance { get; set; }

		/// <summary>
		/// 可用资金
		/// </summary>
		public decimal Available { get; set; }

		/// <summary>
		/// 占用保证金
		/// </summary>
		public decimal CurrMargin { get; set; }

		/// <summary>
		/// 平仓盈亏
		/// </summary>
		public decimal CloseProfit { get; set; }
	}
}
