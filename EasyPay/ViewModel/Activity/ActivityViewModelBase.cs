/*
 * Base for the offer pop-ups. The constructor reports a promotion-page view under the source label
 * of its ActivityEnum, and the two commands end the dialog. Close first lets the subclass store
 * its don't-remind setting through TipNotRemindAgai, then runs CloseAction on the UI dispatcher.
 * OpenVipView closes and then opens the purchase view under the same source label. The dialog host
 * must set CloseAction before a command fires, or the close does nothing.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using ZenveTor;
using System;
using System.Windows;

namespace EasyPay.ViewModel.Activity
{
    /// <summary>
    /// 活动
    /// </summary>
    public abstract class ActivityViewModelBase : ViewModelBase, IDialogResultable<bool>
    {
        private bool notRemindAgain;
        private ActivityEnum ActivityType;

        public bool Result { get; set; }
        public Action CloseAction { get; set; }

        /// <summary>
        /// Each subclass writes its own config flag here; it runs on every close, including the buy
        /// path, and some subclasses ignore NotRemindAgain.
        /// </summary>
        protected abstract void TipNotRemindAgai();

        public bool NotRemindAgain
        {
            get { return notRemindAgain; }
            set
            {
                notRemindAgain = value;
                RaisePropertyChanged(nameof(NotRemindAgain));
            }
        }

        public RelayCommand OpenVipViewCommand { get; private set; }
        public RelayCommand CloseCommand { get; private set; }

        public ActivityViewModelBase(ActivityEnum activityEnum)
        {
            ActivityType = activityEnum;
            ZenveTorManager.PromotionPageRepor(GetPurchaseSource(this.ActivityType));
            OpenVipViewCommand = new RelayCommand(OpenVipView);
            CloseCommand = new RelayCommand(Close);
        }



        protected virtual void Close()
        {
            TipNotRemindAgai();
            Application.Current.Dispatcher.Invoke(() =>
            {
                CloseAction?.Invoke();
            });
        }
        protected virtual void OpenVipView()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Closing first stores the don't-remind choice before the purchase view opens.
                this.Close();
                ShowPurchaseView();
            });
        }

        /// <summary>
        /// 打开购买界面
        /// </summary>
        public void ShowPurchaseView(bool isShow = false)
        {
            UserAccountHelper.DefaultAccount.ShowPurchaseView(GetPurchaseSource(this.ActivityType), false, "首页进入", "MainWindow", isShow);
        }

        /// <summary>
        /// Maps the activity to the label used for analytics and the purchase view, for example
        /// Double11 gives "双十一活动"; any value without a case, such as AnniversaryCelebration,
        /// gives "未知".
        /// </summary>
        private string GetPurchaseSource(ActivityEnum activityEnum)
        {
            switch (activityEnum)
            {
                case ActivityEnum.Ordinary:
                    return "普通活动";
                case ActivityEnum.Double11:
                    return "双十一活动";
                case ActivityEnum.Double12:
                    return "双十二活动";
                case ActivityEnum.AlipaySubscription:
                    return "支付宝订阅活动";
                case ActivityEnum.LY618_BlindBox:
                    return "联运618盲盒活动";
                case ActivityEnum.LY618_Ordinary:
                    return "联运618活动";
                default:
                    return "未知";
            }
        }
    }
}
