/*
 * 618 offer pop-up built from a coupon. The constructor picks the text shown for the user's test
 * group, and a class-wide timer counts down to the coupon's pick-up end time as days, hours,
 * minutes and seconds. When that time passes, the tick calls Close, which unhooks the timer and
 * saves NotRemindAgain as the LY618 VIP setting.
 */
using CouponsMg.Coupons;
using System;
using System.Windows.Threading;

namespace EasyPay.ViewModel.Activity
{
    public class LY618ActivityViewModel : ActivityViewModelBase
    {
        /// <summary>
        /// Shared by all instances; each constructor adds its own handler.
        /// </summary>
        static readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(41) };
        DateTime double11ActivitiesEnd;

        /// <summary>
        /// 活动描述 ，折扣
        /// </summary>
        public string ActivityDescription { get; set; }

        public string FirstNum
        {
            get => firstNum;
            set
            {
                if (firstNum != value)
                {
                    firstNum = value; RaisePropertyChanged(nameof(FirstNum));
                }
            }
        }

        public string SecondNum
        {
            get => secondNum;
            set
            {
                if (secondNum != value)
                {
                    secondNum = value; RaisePropertyChanged(nameof(SecondNum));
                }
            }
        }

        public string ThirdNum
        {
            get => thirdNum;
            set
            {
                if (thirdNum != value)
                {
                    thirdNum = value; RaisePropertyChanged(nameof(ThirdNum));
                }
            }
        }

        public string FourthNum
        {
            get => fourthNum;
            set
            {
                if (fourthNum != value)
                {
                    fourthNum = value; RaisePropertyChanged(nameof(FourthNum));
                }
            }
        }
        /// <summary>
        /// Stays 10 unless the group-B branch sets it; it has no change notification, so it must be
        /// set before the view binds, as the constructor does.
        /// </summary>
        public double Discount { get; set; } = 10;
        string firstNum = "0";
        string secondNum = "0";
        string thirdNum = "0";
        string fourthNum = "0";
        /// <summary>
        /// The group checks run in order and the first true one wins; with none true,
        /// ActivityDescription stays null. Group A expects a FullReductionCouponsModel and group B
        /// a DiscountCouponsModel. Example: threshold 100 and discount 20 give "满100减20"; a
        /// DiscountRate of 0.8 gives Discount 8.
        /// </summary>
        public LY618ActivityViewModel(CouponsBaseModel couponsBaseModel) : base(ActivityEnum.LY618_Ordinary)
        {
            if (ActivityHelp.Is618ActivityGroupA)
            {
                var fullReduction = couponsBaseModel as FullReductionCouponsModel;
                 this.ActivityDescription = $"满{fullReduction.ThresholdAmount}减{fullReduction.DiscountAmount}";
            }
            else if (ActivityHelp.Is618ActivityGroupB)
            {
                var discountCouponsModel = couponsBaseModel as DiscountCouponsModel;

                  this.Discount = discountCouponsModel.DiscountRate * 10;
            }
            else if (ActivityHelp.Is618ActivityGroupC)
            {
                this.ActivityDescription = $"买一送一";
            }

                    // The countdown runs for every group, including when no group matched.
                    this.double11ActivitiesEnd = couponsBaseModel.AvaliablePickUpEndTime;
            _dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            _dispatcherTimer.Start();
        }
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            CaculateRemaindTime();
        }

        /// <summary>
        /// Leaves the shared timer before closing, so a closed pop-up is neither kept alive nor
        /// ticked again.
        /// </summary>
        protected override void Close()
        {
            _dispatcherTimer.Tick -= DispatcherTimer_Tick;
            base.Close();
        }
        /// <summary>
        /// Example: 1 day 3:04:05 left gives "01", "03", "04", "05"; milliseconds are computed but
        /// not shown, and the setters skip notification when the text has not changed.
        /// </summary>
        void CaculateRemaindTime()
        {
            DateTime starDate = DateTime.Now;
            if (double11ActivitiesEnd < starDate)
            {
                this.Close();
                return;
            }


            var dateSpan = double11ActivitiesEnd - starDate;

            int days = dateSpan.Days;
            int hours = dateSpan.Hours;
            int minutes = dateSpan.Minutes;
            int seconds = dateSpan.Seconds;
            int milliSeconds = dateSpan.Milliseconds;
            FirstNum = string.Format("{0:D2}", days);
            SecondNum = string.Format("{0:D2}", hours);
            ThirdNum = string.Format("{0:D2}", minutes);
            FourthNum = string.Format("{0:D2}", seconds);





        }

        protected override void TipNotRemindAgai()
        {
            GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.LY618VIPActivities_NotRemindAgain = NotRemindAgain;
        }
    }
}
