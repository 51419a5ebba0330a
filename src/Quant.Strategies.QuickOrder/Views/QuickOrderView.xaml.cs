/*
 * Code-behind for the quick-order view: it creates its view model with itself as the owner and
 * turns pager button clicks into page moves. Each pager button carries its pager in Tag, and
 * PreviousPage and NextPage move that pager one page back or forward.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Quant.Strategies.QuickOrder.ViewModels;
using Quant.Windows.Controls;
using Hook;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Quant.Common;
using Quant.Common.Events;
using Quant.Common.Models;
using Quant.Framework;
using Quant.Services;
using Quant.Windows;

namespace Quant.Strategies.QuickOrder.Views
{
    public partial class QuickOrderView : UserControl, IDisposable
    {
        private HookKeyBoard _keyboardHook;
        
        public QuickOrderView()
        {
            InitializeComponent();

            this.Loaded += QuickOrderView_Loaded;

            DataContext = new QuickOrderViewModel(this, "");
        }

        private void QuickOrderView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void Dispose()
        { 
        }

        public void UninstallHook()
        {
            this._keyboardHook.UninstallHook();
        }

        /// <summary>
        /// Sets handle to false for every key, so this view marks no key as handled.
        /// </summary>
        public void OnKeyPress(HookKeyBoard.HookStruct hookStruct, int threadID, out bool handle)
        {
            handle = false;
        }

        private void ShowStockCustomHeaderPopup(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            this.stockHeaderContextMenu.IsOpen = false;
            this.stockHeaderPopup.IsOpen = true;
        }  

        private void PreviousPage(object sender, RoutedEventArgs e)
        {
            // A Tag that is not a PageInfo becomes null through as, and GoToPage then does
            // nothing.
            GoToPage(((FrameworkElement)sender).Tag as PageInfo, -1);
        }

        private void NextPage(object sender, RoutedEventArgs e)
        {
            GoToPage(((FrameworkElement)sender).Tag as PageInfo, 1);
        }

        /// <summary>
        /// 翻页（按钮的 Tag 为 OrderPager 或 DealPager）：GoTo 把页码限在第一页和最后一页之间，再交给分页的回调（BindOrder、BindDeal）重新查询
        /// </summary>
        private static void GoToPage(PageInfo pager, int step)
        {
            if (pager == null)
            {
                return;
            }
            // From page 3, PreviousPage asks for page 2 and NextPage for page 4.
            pager.GoTo(pager.PageIndex + step);
        }
    }
}
