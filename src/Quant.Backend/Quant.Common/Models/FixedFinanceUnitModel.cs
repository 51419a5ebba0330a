/*
 * Holds one execution unit of a fixed-income flow: bindable amount, stock and status, plus
 * drop-downs for stock, price level and credit type. Each unit builds its own credit-type list,
 * which starts selected on "0".
 */
namespace Quant.Common.Models
{
	/// <summary>
	/// 融易点流程的一个执行单元（A、B1、B2、C）：标的、价格档位、信用类型和金额（万元）
	/// </summary>
	public class FixedFinanceUnitModel : NotifyEntity
	{
		private decimal _amount;
		private StockInfoItem _selectedStock;
		private string _status;

		/// <summary>
		/// TradeNo raises no change notification, so bindings won't see updates to it.
		/// </summary>
		public int TradeNo { get; set; }

		public decimal Amount
		{
			get { return _amount; }
			set { Set(ref _amount, value); }
		}

		public StockInfoItem SelectedStock
		{
			get { return _selectedStock; }
			set { Set(ref _selectedStock, value); }
		}

		public string Status
		{
			get { return _status; }
			set { Set(ref _status, value); }
		}

		/// <summary>
		/// 标的，取值为"市场.代码"
		/// </summary>
		public ComboBoxModel StockSource { get; set; }

		/// <summary>
		/// 价格档位：0 最新价，1-10 买一至买十，11-20 卖一至卖十
		/// </summary>
		public ComboBoxModel PriceSource { get; set; }

		/// <summary>
		/// 委托的信用类型（StockOrder.CreditType）：0 普通，1 融资（融资买入、卖券还款），2 融券（融券卖出、买券还券），默认普通
		/// </summary>
		public ComboBoxModel TradeTypeSource { get; set; } = new ComboBoxModel(new[]
		{
			new ComboBoxItemModel { Value = "0", Text = "普通" },
			new ComboBoxItemModel { Value = "1", Text = "融资" },
			new ComboBoxItemModel { Value = "2", Text = "融券" }
		});
	}
}
