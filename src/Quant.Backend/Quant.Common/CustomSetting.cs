namespace Quant.Common
{
	/// <summary>
	/// 用户个性化设置
	/// </summary>
	public static partial class CustomSetting
	{
		/// <summary>
		/// 成交时是否响提示音，同快速下单的设置保存在设置文件的 CustomSetting 节
		/// </summary>
		public static bool DealAlertTone { get { return Get(false); } set { Set(value); } }
	}
}
