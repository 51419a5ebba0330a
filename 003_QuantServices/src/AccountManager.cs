using Quant.Common.Models;

namespace Quant.Services
{
	public static class AccountManager
	{
		/// <summary>
		/// 当前登录的资金账号，登录后设置
		/// </summary>
		public static AccountInfo Account { get; set; } = new AccountInfo();
	}
}
