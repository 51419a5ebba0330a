/*
 * Lets the user record keyboard chords for five quick-order actions, check them and register them
 * as hotkeys. Opening the panel unregisters the live hotkeys and fills each text box from the
 * stored settings. Key presses on a box are gathered into a chord, which is written into the box
 * when a key is released. OK checks and registers the chords, stores them and closes the window.
 * Closing the window without a save puts the stored hotkeys back, and _isSaved is the shared flag
 * that tells the close handler which case it is in.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Prism.Events;
using Quant.Common;
using Quant.Common.Events;
using Quant.Core;
using Quant.Core.Utils;
using Quant.Framework;
using Quant.Modules.Common;
using Quant.Services;
using Quant.Windows;

namespace Quant.Strategies.QuickOrder.Views
{
    public partial class KeySettingView : UserControl
    {
        /// <summary>
        /// Key names gathered for the chord being pressed now; null between chords, created on the
        /// first KeyDown and dropped on KeyUp.
        /// </summary>
        private List<string> _keys;

        /// <summary>
        /// Set only by a successful OK; read when the window closes to decide whether the stored
        /// hotkeys must be registered again.
        /// </summary>
        private bool _isSaved = false;

        public KeySettingView()
        {
            InitializeComponent();

            chkEnable.IsChecked = CustomSetting.IsHotKeysEnabled;

            BindEvents();

            // Unregisters all seven live quick-order hotkeys before the boxes are filled; they
            // stay unregistered until OK or the close handler registers them again.
            InitHotKeys();

            orderByAmt.IsChecked = CustomSetting.QuickOrderByAmt;
            orderByQty.IsChecked = CustomSetting.QuickOrderByQty;

            // The close handler is attached only if WindowManager already knows the window;
            // otherwise closing neither restores hotkeys nor stores the order-by choices.
            var window = WindowManager.GetWindow("HotKeySetting");
            if (window != null)
            {
                window.Closed += this.WindowClosed;
            }
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            // After a close without saving this restores the stored hotkeys that the constructor
            // unregistered; after a save it does nothing, as OK already registered them.
            RegisterHotKeys();
            CustomSetting.QuickOrderByAmt = this.orderByAmt.IsChecked.Value;
            CustomSetting.QuickOrderByQty = this.orderByQty.IsChecked.Value;
        }

        /// <summary>
        /// 绑定事件
        /// </summary>
        private void BindEvents()
        {
            btnOK.Click += btnOK_Click;
            btnCancel.Click += btnCancel_Click;
            btnReset.Click += btnReset_Click;

            buyKey.KeyDown += HotKey_KeyDown;
            buyKey.KeyUp += HotKey_KeyUp;
            sellKey.KeyDown += HotKey_KeyDown;
            sellKey.KeyUp += HotKey_KeyUp;
            fundBuyKey.KeyDown += HotKey_KeyDown;
            fundBuyKey.KeyUp += HotKey_KeyUp;
            marginSellKey.KeyDown += HotKey_KeyDown;
            marginSellKey.KeyUp += HotKey_KeyUp;
            highLimitBuyKey.KeyDown += HotKey_KeyDown;
            highLimitBuyKey.KeyUp += HotKey_KeyUp;
        }

        /// <summary>
        /// 初始化快捷键
        /// </summary>
        private void InitHotKeys()
        {
            UnregisterHotKeys();

            buyKey.Text = CustomSetting.BuyHotKey;
            sellKey.Text = CustomSetting.SellHotKey;
            fundBuyKey.Text = CustomSetting.FundBuyHotKey;
            marginSellKey.Text = CustomSetting.MarginSellHotKey;
            highLimitBuyKey.Text = CustomSetting.HighLimitBuyKey;
        }

        /// <summary>
        /// A new list is made only at the start of a chord; later KeyDown events of the same chord
        /// add to it.
        /// </summary>
        private void HotKey_KeyDown(object sender, KeyEventArgs e)
        {
            if (_keys == null)
                _keys = new List<string>();
            GetKey(e);
        }

        private void HotKey_KeyUp(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb != null && _keys != null)
            {
                var chord = new List<string>();
                // Modifiers are pulled out in a fixed order, so pressing order does not matter:
                // keys gathered as Shift, Ctrl, A give "Ctrl + Shift + A".
                foreach (var item in new string[] { "Ctrl", "Alt", "Shift" })
                {
                    if (_keys.Contains(item)) {
                        chord.Add(item);
                        _keys.Remove(item);
                    }
                }
                // Only the first non-modifier key is kept; with modifiers alone the box is
                // cleared, so a chord needs one ordinary key.
                if (_keys.Count > 0)
                {
                    chord.Add(_keys[0]);
                    var text = string.Join(" + ", chord);
                    tb.Text = text;
                    CheckKeys(tb);
                }
                else { 
                    tb.Text = "";
                }
                // The chord ends at the first key release, so the next press starts a fresh chord.
                _keys = null;
            }
        }

        private void GetKey(KeyEventArgs e)
        {
            AddKey(e.Key);
            // Both are read because with Alt held WPF reports Key.System and puts the real key in
            // SystemKey; the System value itself is skipped in AddKey.
            AddKey(e.SystemKey);
        }

        private void AddKey(Key key)
        {
            string keyChar = string.Empty;

            if (key == Key.System || key == Key.None ||
                key == Key.LWin || key == Key.RWin)
            {
                return;
            }

            keyChar = HotKeyHelper.GetKeyChar(key);
            if (!string.IsNullOrEmpty(keyChar))
            {
                // Duplicates are skipped, so auto-repeat and the Key/SystemKey pair do not add a
                // name twice.
                if (!_keys.Contains(keyChar))
                    _keys.Add(keyChar);
            }
        }


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var bRes = true;
            var sError = string.Empty;

            // Ids 11, 12, 13, 16 and 21 are the action ids this panel edits; 14 and 15 keep their
            // stored keys and are registered again after a successful save.
            var keyDict = new Dictionary<int, string>();
            keyDict.Add(11, buyKey.Text);
            keyDict.Add(12, sellKey.Text);
            keyDict.Add(13, fundBuyKey.Text);
            keyDict.Add(16, marginSellKey.Text);
            keyDict.Add(21, highLimitBuyKey.Text);
            
            // Any purely numeric entry stops the save before any setting is changed or any hotkey
            // registered.
            foreach (var key in keyDict.Values)
            {
                if (StringUtils.IsNumeric(key))
                {
                    WindowManager.ShowMessage(LocaleHelper.GetString("LErrorNumberHotKey"));
                return;
                }
            }
            

            var isEnabled = DataConvert.ToBoolean(chkEnable.IsChecked);

            CustomSetting.IsHotKeysEnabled = isEnabled;

            // Each id is unregistered even when hotkeys are disabled or its box is empty, so
            // clearing a box or turning hotkeys off drops its old binding; the loop stops at the
            // first chord that fails and keeps it for the message.
            foreach (var item in keyDict)
            {
                HotKeyHelper.UnregisterHotKey(item.Key);
                if (isEnabled && !string.IsNullOrEmpty(item.Value))
                {
                    bRes = HotKeyHelper.RegisterHotKey(item.Key, item.Value);
                    if (!bRes)
                    {
                        sError = item.Value;
                        break;
                    }
                }
            }

            if (bRes)
            {
                CustomSetting.BuyHotKey = buyKey.Text;
                CustomSetting.SellHotKey = sellKey.Text;
                CustomSetting.FundBuyHotKey = fundBuyKey.Text;
                CustomSetting.MarginSellHotKey = marginSellKey.Text;
                CustomSetting.HighLimitBuyKey = highLimitBuyKey.Text;
                if (isEnabled)
                {
                    // These two were unregistered by InitHotKeys when the panel opened.
                    HotKeyHelper.RegisterHotKey(14, CustomSetting.FundSellHotKey);
                    HotKeyHelper.RegisterHotKey(15, CustomSetting.MarginBuyHotKey);
                }

                // Set before the window is closed so that WindowClosed sees the save and skips
                // re-registering.
                _isSaved = true;
                btnCancel_Click(sender, e);

                ServiceProvider.GetEvent<OrderHotkeyChangedEvent>().Publish(null);
            }
            else
            {
                WindowManager.ShowMessage(LocaleHelper.GetString("LErrorBindHotKey", sError));
            }
        }

        private void UnregisterHotKeys()
        {
            HotKeyHelper.UnregisterHotKey(11);
            HotKeyHelper.UnregisterHotKey(12);
            HotKeyHelper.UnregisterHotKey(13);
            HotKeyHelper.UnregisterHotKey(14);
            HotKeyHelper.UnregisterHotKey(15);
            HotKeyHelper.UnregisterHotKey(16);
            HotKeyHelper.UnregisterHotKey(21);
        }

        private void RegisterHotKeys()
        {
            if (!_isSaved)
            {
                HotKeyHelper.RegisterSavedHotKeys();
            }
        }

        /// <summary>
        /// 重置按钮事件
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Reset clears the stored keys for all seven ids, including the two with no box here,
            // and takes effect at once without OK; the window stays open.
            UnregisterHotKeys();

            buyKey.Text = "";
            sellKey.Text = "";
            fundBuyKey.Text = "";
            marginSellKey.Text = "";
            highLimitBuyKey.Text = "";

            CustomSetting.BuyHotKey = "";
            CustomSetting.SellHotKey = "";
            CustomSetting.FundBuyHotKey = "";
            CustomSetting.FundSellHotKey = "";
            CustomSetting.MarginBuyHotKey = "";
            CustomSetting.MarginSellHotKey = "";
            CustomSetting.HighLimitBuyKey = "";

            ServiceProvider.GetEvent<OrderHotkeyChangedEvent>().Publish(null);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            WindowManager.CloseWindow("HotKeySetting");
        }

        /// <summary>
        /// Keeps chords unique across the five boxes: recording Ctrl + B in the sell box clears any
        /// other box holding Ctrl + B; empty text is not compared.
        /// </summary>
        private void CheckKeys(TextBox textbox) {
            if (!string.IsNullOrEmpty(textbox.Text))
            {
                var arr = new TextBox[] { buyKey, sellKey, fundBuyKey, marginSellKey, highLimitBuyKey };
                foreach (var tb in arr)
                { 
                    if (tb != textbox)
                    {
                        if (tb.Text == textbox.Text) {
                            tb.Text = "";
                        }
                    }
                }
            }
        }
    }
}
