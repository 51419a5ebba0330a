using System.Windows;

namespace Quant.Framework
{
	/// <summary>
	/// 程序的弹出窗口，由WindowManager按名字创建和保存
	/// </summary>
	public class Popup : Window
	{
		/// <summary>
		/// 窗口里显示的控件
		/// </summary>
		public object ControlContent
		{
			get { return Content; }
			set { Content = value; }
		}

		public void Show(bool isModal)
		{
			if (isModal)
			{
				ShowDialog();
				return;
			}
			Show();
			Activate();
		}
	}
}
