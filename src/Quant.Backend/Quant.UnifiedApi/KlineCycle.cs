/*
 * Lists the candle periods for price bar data.
 */
namespace Quant.UnifiedApi
{
	public enum KlineCycle
	{
		Minute,
		Hour,
		Day,
		Week,
		Month,
		Quarter,
		Year,
		Self = 255
	}
}
