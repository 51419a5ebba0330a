/*
 * Holds the bindable state of one fixed-income flow: account, target amount, status with its text
 * and progress, trade numbers, and the four execution units A, B1, B2 and C. IsEnd and IsPause are
 * derived from Status and have no fields of their own.
 */
using System.Collections.Generic;

namespace Quant.Common.Models
{
	/// <summary>
	/// 融易点（固收理财）流程：A 单元、B 单元的买入（B1）与卖出（B2）、C 单元；Amount 为单日目标可用资金（万元）
	/// </summary>
	public class FixedFinanceOrder : NotifyEntity
	{
		/// <summary>暂停，等待补单</summary>
		public const string StatusPaused = "2";
		/// <summary>已完成</summary>
		public const string StatusFinished = "3";
		/// <summary>已终止</summary>
		public const string StatusStopped = "4";

		private int _id;
		private decimal _amount;
		private string _status;
		private string _statusText;
		private decimal _progress;
		private FixedFinanceUnitModel _unitA;
		private FixedFinanceUnitModel _unitBBuy;
		private FixedFinanceUnitModel _unitBSell;
		private FixedFinanceUnitModel _unitC;

		public string FundID { get; set; }

		/// <summary>
		/// 账户的信用标志（AccountInfo.CreditFlag）
		/// </summary>
		public string TradeType { get; set; }

		/// <summary>
		/// StrategyNo, like FundID and TradeType, has no change notification.
		/// </summary>
		public int StrategyNo { get; set; }

		/// <summary>
		/// 流程ID，0 为未启动
		/// </summary>
		public int ID
		{
			get { return _id; }
			set { Set(ref _id, value); }
		}

		/// <summary>
		/// 各单元的交易号
		/// </summary>
		public List<int> TradeNoList { get; set; }

		public decimal Amount
		{
			get { return _amount; }
			set { Set(ref _amount, value); }
		}

		public string Status
		{
			get { return _status; }
			set
			{
				// Without these two calls, bindings to IsEnd and IsPause would keep stale values
				// after Status changes.
				Set(ref _status, value);
				RaisePropertyChanged("IsEnd");
				RaisePropertyChanged("IsPause");
			}
		}

		public string StatusText
		{
			get { return _statusText; }
			set { Set(ref _statusText, value); }
		}

		/// <summary>
		/// 进度（%）
		/// </summary>
		public decimal Progress
		{
			get { return _progress; }
			set { Set(ref _progress, value); }
		}

		public bool IsEnd
		{
			// Only status "3" or "4" ends the flow. Any other value, including null, leaves it
			// running.
			get { return Status == StatusFinished || Status == StatusStopped; }
		}

		public bool IsPause
		{
			// Only "2" counts as paused, so IsEnd and IsPause are never both true.
			get { return Status == StatusPaused; }
		}

		/// <summary>
		/// The unit setters notify only when a unit object is replaced. Changes inside a unit are
		/// raised by that unit's own properties.
		/// </summary>
		public FixedFinanceUnitModel UnitA
		{
			get { return _unitA; }
			set { Set(ref _unitA, value); }
		}

		public FixedFinanceUnitModel UnitBBuy
		{
			get { return _unitBBuy; }
			set { Set(ref _unitBBuy, value); }
		}

		public FixedFinanceUnitModel UnitBSell
		{
			get { return _unitBSell; }
			set { Set(ref _unitBSell, value); }
		}

		public FixedFinanceUnitModel UnitC
		{
			get { return _unitC; }
			set { Set(ref _unitC, value); }
		}
	}
}
