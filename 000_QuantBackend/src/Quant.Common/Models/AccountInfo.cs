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
	}
}
