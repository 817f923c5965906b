/*
 * Double-eleven style offer pop-up with a live countdown to an end time passed in by the caller.
 * Every instance hooks the class-wide timer, and each tick recomputes the remaining days, hours,
 * minutes and seconds into four two-digit strings for the view. Once the end time is past, the
 * tick calls Close. Closing unhooks the timer and saves NotRemindAgain as the VIP tip setting.
 */
using System;
using System.Windows.Threading;

namespace EasyPay.ViewModel.Activity
{
    public class Double11ActivitiesViewModel : ActivityViewModelBase
    {
        /// <summary>
        /// One timer is shared by every instance of this class; 41 ms is about 24 ticks a second,
        /// but the Num setters raise change notification only when the text differs, so the view
        /// updates about once a second.
        /// </summary>
        static readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(41) };
        DateTime double11ActivitiesEnd;
        private ActivityEnum activityEnum;

        public ActivityEnum ActivityEnum { get => activityEnum; set { activityEnum = value; RaisePropertyChanged(nameof(ActivityEnum)); } }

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
        public Double11ActivitiesViewModel(DateTime Double11ActivitiesEnd, ActivityEnum activityEnum) : base(activityEnum)
        {
            this.ActivityEnum = activityEnum;
            this.double11ActivitiesEnd = Double11ActivitiesEnd;
            _dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Removes this instance's handler; delegates built from the same target and method compare
        /// equal, so this matches the one added in the constructor.
        /// </summary>
        ~Double11ActivitiesViewModel()
        {
            _dispatcherTimer.Tick -= new EventHandler(DispatcherTimer_Tick);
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
        /// Worked example: 2 days 5:07:09.4 left gives "02", "05", "07", "09". D2 sets only a
        /// minimum width, so 120 days shows "120"; milliseconds are computed but not shown.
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
            int minutes = dateSpan.Minutes;//  前面进位，最大59
            int seconds = dateSpan.Seconds;//  前面进位，最大59
            int milliSeconds = dateSpan.Milliseconds;//  前面进位，最大999(忽略，无需显示速度太快看不到)
            FirstNum = string.Format("{0:D2}", days);
            SecondNum = string.Format("{0:D2}", hours);
            ThirdNum = string.Format("{0:D2}", minutes);
            FourthNum = string.Format("{0:D2}", seconds);





        }

        protected override void TipNotRemindAgai()
        {
            GlobalConfig.GlobalConfig.PDFConverterConfig.ActivityConfig.VipTipNotRemindAgain = NotRemindAgain;
        }
    }
}
