using System;
using System.Collections.Generic;
using Quant.Common.Models;
using Quant.Framework.ViewModels;

namespace Quant.Common.ViewModels
{
	/// <summary>
	/// 策略标签页的参数，由打开标签页的一方给出
	/// </summary>
	public class TabModel
	{
		/// <summary>
		/// 标签页名，StrategyTabClosedEvent按它关闭
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// 标签页所用的资金账号，为空时用当前登录的账号
		/// </summary>
		public List<AccountInfo> Accounts { get; set; }

		/// <summary>
		/// 策略号
		/// </summary>
		public int StrategyNo { get; set; }

		/// <summary>
		/// 参数文本，如标的代码列表
		/// </summary>
		public string Arguments { get; set; }
	}

	/// <summary>
	/// 策略标签页的视图模型基类
	/// </summary>
	public class TabViewModel : BaseViewModel
	{
		[ThreadStatic]
		private static TabModel _opening;

		public TabModel TabModel { get; private set; }

		/// <summary>
		/// Takes the TabModel handed in through Open, so the derived constructor can read it
		/// first thing; an empty one when the view model is built outside Open.
		/// </summary>
		protected TabViewModel()
		{
			TabModel = _opening != null ? _opening : new TabModel { Name = "", Arguments = "" };
		}

		/// <summary>
		/// 打开标签页：createView创建的视图模型取到model
		/// </summary>
		public static T Open<T>(TabModel model, Func<T> createView)
		{
			_opening = model;
			try
			{
				return createView();
			}
			finally
			{
				_opening = null;
			}
		}
	}
}
