namespace Quant.Common.Models
{
	/// <summary>
	/// 资金账号
	/// </summary>
	public class AccountInfo : BaseEntity
	{
		public string FundID { get; set; }
	}
}
