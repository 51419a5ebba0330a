using Quant.Common;

namespace Quant.Services
{
	public static partial class GlobalCache
	{
		/// <summary>
		/// 期货穿透式认证的认证码，为空时登录前不认证
		/// </summary>
		public static string CTPAuthCode { get; set; } = ProfileSetting.CTPAuthCode;

		/// <summary>
		/// 期货认证时报送的产品信息
		/// </summary>
		public static string CTPProductInfo { get; set; } = ProfileSetting.CTPProductInfo;

		/// <summary>
		/// 解密期货密码的私钥
		/// </summary>
		public static string AccountPrivateKey { get; set; } = ProfileSetting.AccountPrivateKey;
	}
}
