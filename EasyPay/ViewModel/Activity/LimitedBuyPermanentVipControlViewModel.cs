/*
 * Limited-time lifetime-VIP offer pop-up. The deadline is one day after the user's first VIP
 * visit, and a class-wide timer counts down to it as hours, minutes, seconds and milliseconds.
 * Price is read live from the shared price table, and closing saves NotRemindAgain as the
 * LimitedBuyPermanentVip setting. Once the deadline passes, the pop-up closes itself and stops
 * recalculating.
 */
using System;
using System.Windows.Threading;
using EasyPay.Utils;

namespace EasyPay.ViewModel.Activity
{
    /// <summary>
    /// VIP时间限制购买终身VIP价格配置
    /// </summary>
    public class LimitedBuyPermanentVipControlViewModel : ActivityViewModelBase
    {
        /// <summary>
        /// Shared by all instances; each constructor adds one more handler and starts the timer.
        /// </summary>
        static readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(41) };
        /// <summary>
        /// Computed once at construction from UserAccountHelper.FirstVisitVipTime.
        /// </summary>
        DateTime limitedBuyPermanentVipEnd = Convert.ToDateTime(UserAccountHelper.FirstVisitVipTime).AddDays(1);

        /// <summary>
        /// Cleared once the deadline passes, so later ticks neither recompute nor call Close again.
        /// </summary>
        private bool isTimerActive = true;
        public string price = string.Empty;
        /// <summary>
        /// Each read looks up platform, then "OldVip", then "13" in the price table; a missing or
        /// non-numeric entry parses to 0. With "78" the getter returns "78", or "89" when
        /// ABQH360PriceTest is "b". A value given to the setter is replaced on the next read.
        /// </summary>
        public string Price
        {
            get
            {
                int.TryParse(GetPriceConfigHelper.Instance.GetPriceByVipType(UserAccountHelper.CurrentPlatform.ToString(), "OldVip", "13"), out int basePrice);
                price = basePrice.ToString();
                if (UserAccountHelper.ABQH360PriceTest.Equals("b"))
                {
                    price = (basePrice + 11).ToString();
                }
                return price;
            }
            set { price = value; }
        }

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


        string firstNum = "0";
        string secondNum = "0";
        string thirdNum = "0";
        string fourthNum = "0";



        public LimitedBuyPermanentVipControlViewModel() : base(ActivityEnum.Ordinary)
        {
            _dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            _dispatcherTimer.Start();
        }

        protected override void TipNotRemindAgai()
        {
            GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.LimitedBuyPermanentVip = NotRemindAgain;
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (isTimerActive)
            {
                CaculateRemaindTime();
            }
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
        /// Days are dropped: while the first visit lies in the past, the span to a deadline one day
        /// later stays under a day. Example: 3:25:07.412 left gives "03", "25", "07", "412".
        /// </summary>
        void CaculateRemaindTime()
        {
            DateTime starDate = DateTime.Now;
            TimeSpan dateSpan = limitedBuyPermanentVipEnd - starDate;

            if (DateTime.Now >= limitedBuyPermanentVipEnd)
            {
                isTimerActive = false;
                this.Close();
            }

            int hours = dateSpan.Hours;
            int minutes = dateSpan.Minutes;//  前面进位，最大59
            int seconds = dateSpan.Seconds;//  前面进位，最大59
            int milliSeconds = dateSpan.Milliseconds;

            FirstNum = string.Format("{0:D2}", hours);
            SecondNum = string.Format("{0:D2}", minutes);
            ThirdNum = string.Format("{0:D2}", seconds);
            FourthNum = string.Format("{0:D2}", milliSeconds);
        }
    }
}
