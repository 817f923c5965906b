/*
 * Backs the leave dialog with a countdown to 24 hours after UserAccountHelper.FirstLaunchTime,
 * refreshed on each static CountdownTask event. Stay returns Result false; Leave sends an
 * analytics event and returns true. Both detach the countdown handler and invoke CloseAction.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Globalization;
using System.Linq;
using HandyControl.Tools.Extension;
using GoogleAnalysis.Shared;

namespace EasyPay.ViewModel
{
    public class LeaveViewModel : ViewModelBase, IDialogResultable<bool>
    {
        private string permanentMember;
        public string PermanentMember
        {
            get => permanentMember;
            set => Set("PermanentMember", ref permanentMember, value);
        }

        private string discountPrice;
        public string DiscountPrice
        {
            get => discountPrice;
            set => Set("DiscountPrice", ref discountPrice, value);
        }

        public string CurrencySymbol => CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
        public bool RegionName => CultureInfo.CurrentCulture.Name == "zh-CN";
        /// <summary>
        /// Same grouping as in the popup: win32 alone suffices, otherwise the first privilege must
        /// be in CNY.
        /// </summary>
        public bool IsShowDiscount => UserAccountHelper.DefaultAccount.CurrentPlatform == Enums.Platform.win32 || UserAccountHelper.DefaultAccount.Privileges is { } && UserAccountHelper.DefaultAccount.Privileges.Count() > 0
                                           && UserAccountHelper.DefaultAccount.Privileges[0].Unit == "CNY";
        /// <summary>
        /// True only on non-win32 platforms and before a fixed cutoff time.
        /// </summary>
        public bool IsDisplayDoubleEleven => DateTime.Now < DateTime.Parse("2022/1/1 00:00:00") && UserAccountHelper.DefaultAccount.CurrentPlatform != Enums.Platform.win32;
        public bool IsShowDiscountNative => IsShowDiscount && UserAccountHelper.DefaultAccount.CurrentPlatform == Enums.Platform.win32;
        public bool IsShowDiscountMicrosoft => IsShowDiscount && UserAccountHelper.DefaultAccount.CurrentPlatform == Enums.Platform.uwp;

        private TimeSpan countDownTimeSpan;
        public TimeSpan CountDownTimeSpan
        {
            get => countDownTimeSpan;
            set => Set("CountDownTimeSpan", ref countDownTimeSpan, value);
        }

        public RelayCommand StayCommand { get; set; }

        public RelayCommand LeaveCommand { get; set; }

        public LeaveViewModel()
        {
            StayCommand = new RelayCommand(Stay);
            LeaveCommand = new RelayCommand(Leave);

            // Subscribed at construction so the countdown runs as soon as the dialog exists; Stay
            // and Leave detach it.
            UserAccountHelper.CountdownTask += UserAccountHelper_CountdownTask;
        }

        private void UserAccountHelper_CountdownTask(object arg1, EventArgs arg2)
        {
            // Skips the tick when no first launch time is stored. Once 24 hours have passed, the
            // property keeps its last value; e.g. a first launch 20 hours ago sets 4 hours, and at
            // 25 hours nothing changes.
            if (!string.IsNullOrEmpty(UserAccountHelper.FirstLaunchTime))
            {
                DateTime date = Convert.ToDateTime(UserAccountHelper.FirstLaunchTime);
                if (DateTime.Compare(date.AddHours(24), DateTime.Now) > 0)
                {
                    TimeSpan timeSpan = date.AddHours(24) - DateTime.Now;
                    CountDownTimeSpan = timeSpan;
                }
            }
        }

        private void Stay()
        {
            // False tells the caller the user chose to stay.
            Result = false;
            CloseAction?.Invoke();
            UserAccountHelper.CountdownTask -= UserAccountHelper_CountdownTask;
        }

        private void Leave()
        {
            AnalysisServices.SendDataBuriedPoint("促销窗-关闭");
            Result = true;
            UserAccountHelper.CountdownTask -= UserAccountHelper_CountdownTask;

            CloseAction?.Invoke();
        }

        public Action CloseAction { get; set; }

        public bool Result { get; set; } = false;
    }
}
