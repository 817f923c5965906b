/*
 * Hosts the EasyPay module the way the converter program does: sets the ChannelName AppDomain
 * entry, initializes the accounts with placeholder ids, registers its main window as the
 * "MainWindow" dialog container and opens the VIP purchase page. WPF: runs on Windows only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CommonLibrary.Enums;
using EasyPay;
using GalaSoft.MvvmLight.Threading;
using HandyControl.Controls;

namespace EasyPayHost
{
    class Program
    {
        [STAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.SetData("ChannelName", DataServicesPlatform.Official);
            var app = new Application();
            DispatcherHelper.Initialize();
            app.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/EasyPay;component/Styles/EasyPayResources.xaml")
            });
            var now = DateTime.Now.ToString();
            UserAccountHelper.Initialize("wechat-app-id", "wechat-secret", "alipay-app-id", "com.example.pdfconverter",
                "auth-key", DataServicesPlatform.Official.ToString(), "1.0.0", now, DataServicesPlatform.Official, now);
            var window = new Window { Title = "EasyPayHost", Width = 1100, Height = 760, Content = new Grid() };
            Dialog.SetToken(window, "MainWindow");
            window.Loaded += (s, e) => UserAccountHelper.DefaultAccount.ShowPurchaseView("直接购买", false, "直接购买", "MainWindow", false);
            app.Run(window);
        }
    }
}
