namespace Quant.Common
{
	/// <summary>
	/// 用户个性化设置
	/// </summary>
	public static partial class CustomSetting
	{
		/// <summary>
		/// 成交时是否响提示音
		/// </summary>
		public static bool DealAlertTone { get; set; }
	}
}
