/*
 * Carries a risk-control change: its type, its status, and the module and strategy names it
 * concerns.
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 风控参数变化（接口 9669）
	/// </summary>
	public class RiskParameter : BaseEntity
	{
		public RiskType RiskType { get; set; }

		public RiskStatus Status { get; set; }

		public string ModuleName { get; set; }

		public string StrategyName { get; set; }
	}
}
