/*
 * Holds one coupon's settings and live state as a bindable model, with subclasses supplying the
 * coupon type and the price calculation. Two date windows drive it: a pickup window from
 * AvaliablePickUpStartTime to AvaliablePickUpEndTime, and a usage window from EffectiveDate to
 * ExpireDate. Under FixedTime deadlines, setting either start date recomputes the matching end
 * from its period. CheckCouponsState, run on each tick of CouponsConfig's timer, re-derives
 * CanBePickup, IsExpired and CanBeShown from the clock and refreshes the four countdown strings.
 * The state flags raise PropertyChanged only when their stored value actually changes, so
 * listeners see transitions rather than every tick.
 */
using EasyPay;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CouponsMg.Coupons
{
    /// <summary>
    /// 优惠券父类
    /// </summary>
    public abstract class CouponsBaseModel : INotifyPropertyChanged
    {

        /// <summary>
        /// 优惠券类型
        /// </summary>
        public abstract CouponsType CouponsType { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so that subclasses and outside code can raise notifications; computed properties
        /// such as CountdownTitle have no setter and must be raised here by name.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 优惠券面额类型
        /// </summary>
        public VipCouponType VipCouponType { get; set; }

        /// <summary>
        /// 优惠券可领取周期
        /// </summary>
        public CouponsPeriod AvaliablePickupPeriodType { get; set; } = CouponsPeriod.TwoDays;

        /// <summary>
        /// 优惠券有效周期
        /// </summary>
        public CouponsPeriod EffectivePeriodType { get; set; } = CouponsPeriod.TwoDays;

        /// <summary>
        /// FixedTime makes the AvaliablePickUpStartTime and EffectiveDate setters derive their end
        /// dates from the period types; any other value leaves the end dates to be set explicitly.
        /// </summary>
        public CouponDeadlineType CouponDeadline { get; set; } = CouponDeadlineType.FixedTime;

        /// <summary>
        /// 是否随配置文件保存
        /// </summary>
        public bool IsSave { get; set; }

        public string ABTestName { get; set; } = string.Empty;
        public string ABTestRole { get; set; } = "a";
        /// <summary>
        /// 活动描述
        /// </summary>
        public string ActivityDescription { get; set; }

        /// <summary>
        /// 优惠券可领取开始日期
        /// </summary>
        public DateTime AvaliablePickUpStartTime
        {
            get => avaliablePickUpStartTime;
            // Under FixedTime the end is recalculated through the AvaliablePickUpEndTime setter,
            // treating the period enum's numeric value as hours, so the start-before-end check
            // runs too; the period must already be set for the new value to apply.
            set
            {
                avaliablePickUpStartTime = value;
                if (CouponDeadline == CouponDeadlineType.FixedTime)
                {
                    AvaliablePickUpEndTime = avaliablePickUpStartTime.AddHours((int)AvaliablePickupPeriodType);
                }
                OnPropertyChanged(nameof(AvaliablePickUpStartTime));
            }
        }
        /// <summary>
        /// With these defaults, a new coupon's pickup window runs from construction time to two
        /// days later.
        /// </summary>
        private DateTime avaliablePickUpStartTime = DateTime.Now;

        /// <summary>
        /// 优惠券可领取结束日期
        /// </summary>
        public DateTime AvaliablePickUpEndTime
        {
            get => avaliablePickUpEndTime;
            // Rejects an end earlier than the current start with ArgumentOutOfRangeException, so
            // callers setting both dates must set the start first, e.g. start now, then end now
            // plus one hour; an equal end is accepted.
            set
            {
                if (AvaliablePickUpStartTime > value)
                {
                    throw new ArgumentOutOfRangeException("优惠券可领取开始日期不能大于截止日期");
                }
                avaliablePickUpEndTime = value;
                OnPropertyChanged(nameof(AvaliablePickUpEndTime));
            }
        }
        private DateTime avaliablePickUpEndTime = DateTime.Now.AddDays(2);

        /// <summary>
        /// 优惠券有效开始日期
        /// </summary>
        public DateTime EffectiveDate
        {
            get => effectiveDate;

            // Under FixedTime, moving the start also sets ExpireDate to start plus
            // EffectivePeriodType hours, overwriting any ExpireDate assigned earlier; unlike the
            // pickup window, ExpireDate is not checked against this start.
            set
            {
                effectiveDate = value;
                if (CouponDeadline == CouponDeadlineType.FixedTime)
                {
                    ExpireDate = effectiveDate.AddHours((int)EffectivePeriodType);
                }

                OnPropertyChanged(nameof(EffectiveDate));
            }
        }
        private DateTime effectiveDate = DateTime.Now;

        /// <summary>
        /// 优惠券有效结束日期
        /// </summary>
        public DateTime ExpireDate
        {
            get => expireDate;
            set
            {
                expireDate = value;
                OnPropertyChanged(nameof(ExpireDate));
            }
        }
        private DateTime expireDate = DateTime.Now.AddDays(2);

        /// <summary>
        /// 优惠券使用限额
        /// </summary>
        public double ThresholdAmount
        {
            get => thresholdAmount;
            // Clamps zero and negative input to 0, e.g. -5 stores 0. This makes the coupon usable
            // at any price in GetCoupons and switches CouponsTitle to its no-threshold text.
            set
            {
                if (value <= 0)
                {
                    thresholdAmount = 0;
                }
                else
                {
                    thresholdAmount = value;
                }
                OnPropertyChanged(nameof(ThresholdAmount));
            }
        }
        private double thresholdAmount;

        /// <summary>
        /// 优惠券是否可与其他优惠券叠加
        /// </summary>
        public bool IsStackable
        {
            get => isStackable;
            set
            {
                isStackable = value;
                OnPropertyChanged(nameof(IsStackable));
            }
        }
        private bool isStackable;

        /// <summary>
        /// 优惠券会被自动领取
        /// </summary>
        public bool IsAutoPickUp
        {
            get => isAutoPickUp;
            set
            {
                isAutoPickUp = value;
                OnPropertyChanged(nameof(IsAutoPickUp));
            }
        }
        private bool isAutoPickUp;

        /// <summary>
        /// 优惠券已经被领取
        /// </summary>
        public bool IsPickedUp
        {
            // Auto-pickup coupons always read as picked up whatever the stored flag holds, so
            // setting IsPickedUp to false has no visible effect while IsAutoPickUp is true.
            get
            {
                if (IsAutoPickUp)
                {
                    return true;
                }
                return isPickedUp;
            }
            set
            {
                // Compares against the stored field rather than the getter, so a notification is
                // raised only when the stored flag itself changes.
                if (isPickedUp != value)
                {
                    isPickedUp = value;
                    OnPropertyChanged(nameof(IsPickedUp));
                }
            }
        }
        private bool isPickedUp = false;

        /// <summary>
        /// 优惠券已过期
        /// </summary>
        public bool IsExpired
        {
            get => isExpired;
            set
            {
                if (isExpired != value)
                {
                    isExpired = value;
                    OnPropertyChanged(nameof(IsExpired));
                }
            }
        }
        private bool isExpired = false;

        /// <summary>
        /// 优惠券是否可被领取
        /// </summary>
        public bool CanBePickup
        {
            get => canBePickup;
            set
            {
                if (canBePickup != value)
                {
                    canBePickup = value;
                    OnPropertyChanged(nameof(CanBePickup));
                }
            }
        }
        private bool canBePickup = true;

        /// <summary>
        /// 优惠券是否可在页面内展示
        /// </summary>
        public bool CanBeShown
        {
            get => canBeShown;
            set
            {
                if (canBeShown != value)
                {
                    canBeShown = value;
                    OnPropertyChanged(nameof(CanBeShown));
                }
            }
        }
        private bool canBeShown = true;

        /// <summary>
        /// 优惠券活动类型
        /// </summary>
        public ActivityEnum ActivityType
        {
            get => activityType;
            set
            {
                if (activityType != value)
                {
                    activityType = value;
                    OnPropertyChanged(nameof(ActivityType));
                }
            }
        }
        private ActivityEnum activityType = ActivityEnum.None;

        /// <summary>
        /// 优惠券标题
        /// </summary>
        public virtual string CouponsTitle
        {
            // Computed from ThresholdAmount with no change notification of its own; subclasses may
            // override it.
            get
            {
                if (ThresholdAmount > 0)
                {
                    return $"双十一特惠-满{ThresholdAmount}可用";
                }
                else
                {
                    return $"优惠券-无门槛使用";
                }
            }
        }

        /// <summary>
        /// 优惠券倒计时标题
        /// </summary>
        public string CountdownTitle
        {
            // Depends on IsPickedUp but raises no notification itself; PickUp raises it by name
            // after picking up.
            get
            {
                if (IsPickedUp)
                {
                    return $"使用倒计时";
                }
                else
                {
                    return $"领取倒计时";
                }
            }
        }

        /// <summary>
        /// Prefixes an extra phrase only for OldUser activity coupons, then appends either the
        /// stackable or the non-stackable text.
        /// </summary>
        public virtual string StackableText
        {
            get
            {
                string str = string.Empty;
                if (ActivityType == ActivityEnum.OldUser)
                {
                    str = "老用户回馈,";
                }
                if (IsStackable)
                {
                    return $"{str}可与其他优惠券叠加使用";
                }
                else
                {
                    return $"{str}不可与其他优惠券叠加使用";
                }
            }
        }

        /// <summary>
        /// 优惠券领取倒计时的第一个数字
        /// </summary>
        public string FirstNum
        {
            // Holds the first countdown field as text, as filled in by CaculateRemaindTime: padded
            // total hours when under two days remain, otherwise days.
            get => firstNum;

            set
            {
                if (firstNum != value)
                {
                    firstNum = value;
                    OnPropertyChanged(nameof(FirstNum));
                }
            }
        }
        private string firstNum = "0";

        /// <summary>
        /// 优惠券领取倒计时的第二个数字
        /// </summary>
        public string SecondNum
        {
            get => secondNum;
            set
            {
                if (secondNum != value)
                {
                    secondNum = value;
                    OnPropertyChanged(nameof(SecondNum));
                }
            }
        }
        private string secondNum = "0";

        /// <summary>
        /// 优惠券领取倒计时的第三个数字
        /// </summary>
        public string ThirdNum
        {
            get => thirdNum;
            set
            {
                if (thirdNum != value)
                {
                    thirdNum = value;
                    OnPropertyChanged(nameof(ThirdNum));
                }
            }
        }
        private string thirdNum = "0";

        /// <summary>
        /// 优惠券领取倒计时的第四个数字
        /// </summary>
        public string FourthNum
        {
            get => fourthNum;
            set
            {
                if (fourthNum != value)
                {
                    fourthNum = value;
                    OnPropertyChanged(nameof(FourthNum));
                }
            }
        }
        private string fourthNum = "0";

        /// <summary>
        /// Does nothing unless CanBePickup is true, and it clears that flag, so a second call is
        /// ignored. Stamping EffectiveDate with the current time starts the usage window; under
        /// FixedTime this also sets ExpireDate to now plus EffectivePeriodType hours.
        /// </summary>
        public void PickUp()
        {
            if (CanBePickup)
            {
                IsPickedUp = true;
                CanBePickup = false;
                EffectiveDate = DateTime.Now;
                OnPropertyChanged(nameof(CountdownTitle));
            }
        }

        /// <summary>
        /// Base coupons return 0; subclasses return the price after applying the coupon.
        /// </summary>
        internal virtual double CaculateDiscount(double price)
        {
            return 0;
        }

        /// <summary>
        /// The order matters: expiry is judged from the pickup state, visibility from expiry, and
        /// the countdown is computed only for visible coupons, so each step reads the result of the
        /// one before.
        /// </summary>
        internal void CheckCouponsState()
        {
            CheckCouponsCanBePickupState();
            CheckCouponsExpireState();
            CheckCouponsCanBeShownState();
            CaculateRemaindTime();
        }

        /// <summary>
        /// A coupon can be picked up only while not yet picked up and while the current time lies
        /// in the half-open window [start, end); at exactly AvaliablePickUpEndTime it can no longer
        /// be picked up.
        /// </summary>
        private void CheckCouponsCanBePickupState()
        {
            if (IsPickedUp)
            {
                CanBePickup = false;
                return;
            }
            var currentTime = DateTime.Now;
            if (currentTime < AvaliablePickUpStartTime)
            {
                CanBePickup = false;
                return;
            }

            if (currentTime >= AvaliablePickUpEndTime)
            {
                CanBePickup = false;
                return;
            }

            CanBePickup = true;
        }

        /// <summary>
        /// Only picked-up coupons are checked, and for the others IsExpired keeps its last value. A
        /// coupon counts as expired once ExpireDate is strictly before now, except when
        /// UserAccountHelper.ABQH360PriceTest is "b", which keeps it unexpired.
        /// </summary>
        private void CheckCouponsExpireState()
        {
            if (!IsPickedUp)
            {
                return;
            }
            DateTime dt = DateTime.Now;
            if (ExpireDate < dt)
            {
                if ("b".Equals(UserAccountHelper.ABQH360PriceTest))
                {
                    IsExpired = false;
                    return;
                }

                IsExpired = true;
            }
            else
            {
                IsExpired = false;
            }
        }

        /// <summary>
        /// Hides a coupon if it has expired, if its pickup window has ended and it is either not
        /// picked up or past its usage window, or if its pickup window has not started. E.g. a
        /// coupon picked up with ExpireDate an hour ahead stays visible after the pickup window
        /// closes.
        /// </summary>
        private void CheckCouponsCanBeShownState()
        {
            if (IsExpired)
            {
                CanBeShown = false;
                return;
            }
            var currentTime = DateTime.Now;
            if (avaliablePickUpEndTime < currentTime && (!IsPickedUp || ExpireDate <= currentTime))
            {
                CanBeShown = false;
                return;
            }
            else
            {
                if (avaliablePickUpStartTime > currentTime)
                {
                    CanBeShown = false;
                    return;
                }
            }

            CanBeShown = true;
        }

        /// <summary>
        /// 计算优惠券的剩余时间
        /// </summary>
        private void CaculateRemaindTime()
        {
            // Hidden coupons keep their last countdown strings.
            if (!CanBeShown)
            {
                return;
            }
            DateTime endTime;

            //当优惠券开始时间大于当前表示还未开始领取
            if (DateTime.Now < AvaliablePickUpStartTime)
            {
                endTime = AvaliablePickUpStartTime;
            }
            else
            {
                endTime = AvaliablePickUpEndTime;
            }

            //当优惠券已被领用，计算的使用完成时间
            if (IsPickedUp)
            {
                // Once the coupon is picked up, the countdown targets the end of the usage window
                // instead of the pickup window.
                endTime = ExpireDate;

            }

            DateTime dt = DateTime.Now;

            #region 使用完成时间倒计时
            // With the "b" value of UserAccountHelper.ABQH360PriceTest, an end time already
            // reached shows all zeros instead of a negative span.
            if ("b".Equals(UserAccountHelper.ABQH360PriceTest))
            {
                if (endTime <= dt)
                {
                    FirstNum = "0";
                    SecondNum = "0";
                    ThirdNum = "0";
                    FourthNum = "0";
                    return;
                }
            }
            #endregion

            var ts = endTime - dt;

            var days = ts.Days;
            int hours = ts.Hours;
            int minutes = ts.Minutes;
            int seconds = ts.Seconds;
            int milliseconds = ts.Milliseconds;
            // Under two days the fields are hours with the days folded in, then minutes, seconds
            // and three-digit milliseconds: 1 d 3 h 5 min 7 s 250 ms gives 27, 05, 07, 250. From
            // two days on they are days, hours, minutes and seconds: 3 d 4 h 5 min 6 s gives 03,
            // 04, 05, 06.
            if (days < 2)
            {
                hours += days * 24;
                FirstNum = string.Format("{0:D2}", hours);
                SecondNum = string.Format("{0:D2}", minutes);
                ThirdNum = string.Format("{0:D2}", seconds);
                FourthNum = string.Format("{0:D3}", milliseconds);
            }
            else
            {
                FirstNum = string.Format("{0:D2}", days);
                SecondNum = string.Format("{0:D2}", hours);
                ThirdNum = string.Format("{0:D2}", minutes);
                FourthNum = string.Format("{0:D2}", seconds);
            }
        }


    }
}
