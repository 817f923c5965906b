/*
 * Account-cancellation notice opened from the user centre. No view model is named for it, so the
 * view is its own dialog result: closing hands back Result (false) to GetResultAsync.
 */
using HandyControl.Tools.Extension;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EasyPay.View
{
    public partial class AccountCancellation : UserControl, IDialogResultable<bool>
    {
        public AccountCancellation()
        {
            InitializeComponent();
            DataContext = this;
        }

        public bool Result { get; set; }

        public Action CloseAction { get; set; }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            CloseAction?.Invoke();
        }
    }
}
