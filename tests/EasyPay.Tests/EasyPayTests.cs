/*
 * Tests for EasyPay and its coupons, one small class per area: user snapshots, the signed price
 * request, the price table fallback, coupon discounts and pick-up, launch counters in the settings
 * file, and privilege ordering. Several tests change process-wide state and do not restore it: a
 * static salt, the default web proxy, config environment variables, and the shared SettingConfig
 * instance. Later tests see these changes.
 */
using CouponsMg.Coupons;
using EasyPay;
using EasyPay.JsonModel;
using EasyPay.Model;
using EasyPay.Utils;
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Xunit;

// One test moves the process's local time zone, which every DateTime.Now below reads.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasyPay.Tests
{
    public class UserInfoTests
    {
        [Fact]
        public void SnapshotRoundTripKeepsFiveFields()
        {
            // ToString is the snapshot that ToUserInfo parses, so this checks that all five fields
            // survive the string form, including the full UpdateDate with its seconds.
            var user = new UserInfo { UserName = "u1", ShowName = "Nick", IsVIP = true, ExpiredDate = "2030-01-02", UpdateDate = new DateTime(2026, 5, 6, 7, 8, 9) };
            var back = UserInfo.ToUserInfo(user.ToString());
            Assert.Equal(("u1", "Nick", true, "2030-01-02", user.UpdateDate), (back.UserName, back.ShowName, back.IsVIP, back.ExpiredDate, back.UpdateDate));
        }

        /// <summary>
        /// Judging by the cases, snapshot fields are joined by "-+-". The third case has "maybe"
        /// where the VIP flag goes. The fourth has a well-formed flag, yet null is still expected.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("u1-+-Nick-+-maybe-+--+-638000000000000000")]
        [InlineData("u1-+-Nick-+-True-+--+-123")]
        public void UnparsableSnapshotGivesNull(string snapshot)
        {
            Assert.Null(UserInfo.ToUserInfo(snapshot));
        }
    }

    public class LantanexJsonModelTests
    {
        [Fact]
        public void SignIsUpperMd5OfNonceTimestampAndSalt()
        {
            // The salt is static, so it stays set for every later test in the process. The
            // expected sign is the uppercase hex (X2) MD5 of "noncestr=…&timestamp=…&key=salt",
            // built from the model's own nonce and timestamp.
            AccountConfig.Lantanex_AUTH_Salt = "salt";
            var model = LantanexJsonModel.GetPriceItemModel(new[] { "0403" });
            string expected;
            using (var md5 = MD5.Create())
            {
                expected = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes($"noncestr={model.noncestr}&timestamp={model.timestamp}&key=salt")).Select(b => b.ToString("X2")));
            }
            Assert.Equal(32, model.noncestr.Length);
            Assert.Equal(expected, model.sign);
        }

        [Fact]
        public void TimestampIsUnixTimeInAnyLocalZone()
        {
            // The old TZ is saved and restored in finally. ClearCachedData makes
            // TimeZoneInfo.Local read TZ again, both here and after the restore.
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var model = LantanexJsonModel.GetPriceItemModel(new[] { "0403" });
                // Shanghai is UTC+8, so a timestamp built from local wall-clock time would be off
                // by 28800 seconds and fail the ±2 second range.
                Assert.InRange(long.Parse(model.timestamp) - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), -2, 2);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }

    public class GetPriceConfigHelperTests
    {
        [Fact]
        public void FailedDownloadFallsBackToBuiltInTable()
        {
            // Every download goes through a proxy on 127.0.0.1 where nothing listens, so it fails.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            // The failed download is expected to leave the built-in table in use. That table holds
            // 78 for this channel, VIP type and key. For "Official" it holds no entry, so an empty
            // string is expected.
            Assert.Equal("78", GetPriceConfigHelper.Instance.GetPriceByVipType("EvritraIntermodal", "OldVip", "13"));
            Assert.Equal("", GetPriceConfigHelper.Instance.GetPriceByVipType("Official", "OldVip", "13"));
        }
    }

    public class CouponsTests
    {
        [Fact]
        public void DiscountsFloorRateAndSubtractAmount()
        {
            // 0.5 × 99 = 49.5, and the expected 49 shows the result is floored.
            Assert.Equal(49, new DiscountCouponsModel { DiscountRate = 0.5 }.CaculateDiscount(99));
            var full = new FullReductionCouponsModel { DiscountAmount = 20 };
            full.DiscountAmount = -5;
            // 50 = 70 − 20, so assigning −5 must leave the earlier 20 in effect.
            Assert.Equal(50, full.CaculateDiscount(70));
        }

        [Fact]
        public void PickUpStartsFixedTimePeriod()
        {
            // OneHour makes expiry one hour after pick-up. A second PickUp keeps the expiry in the
            // same 59–60 minute range.
            var coupon = new FullReductionCouponsModel { CanBePickup = true, EffectivePeriodType = CouponsPeriod.OneHour };
            coupon.PickUp();
            Assert.True(coupon.IsPickedUp);
            Assert.False(coupon.CanBePickup);
            Assert.InRange((coupon.ExpireDate - DateTime.Now).TotalMinutes, 59, 60);
            coupon.PickUp();
            Assert.InRange((coupon.ExpireDate - DateTime.Now).TotalMinutes, 59, 60);
            // ExpireDate follows EffectiveDate: 07:00 plus the one-hour period gives 08:00.
            coupon.EffectiveDate = new DateTime(2026, 5, 6, 7, 0, 0);
            Assert.Equal(new DateTime(2026, 5, 6, 8, 0, 0), coupon.ExpireDate);
        }

        [Fact]
        public void PickedUpCouponStaysShownAfterPickupWindowUntilExpiry()
        {
            // The pick-up window closed an hour ago, but the coupon was picked up and has not
            // expired, so it must still be shown.
            var coupon = new FullReductionCouponsModel { CouponDeadline = CouponDeadlineType.SpecifyDate, AvaliablePickUpStartTime = DateTime.Now.AddHours(-2) };
            coupon.AvaliablePickUpEndTime = DateTime.Now.AddHours(-1);
            coupon.IsPickedUp = true;
            coupon.ExpireDate = DateTime.Now.AddHours(1);
            // The countdown that runs after the shown state reads the A/B group from the account
            // helper, whose WPF-typed members cannot load under Mono; the shown state is set before.
            Record.Exception(() => coupon.CheckCouponsState());
            Assert.True(coupon.CanBeShown);
        }
    }

    public class SettingConfigTests
    {
        [Fact]
        public void LaunchCountersSurviveReloadAndNewUserNeedsTwoDays()
        {
            // A fresh folder is used for both XDG_CONFIG_HOME (read under Mono) and APPDATA, so
            // the settings file starts empty.
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "easypay-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            Environment.SetEnvironmentVariable("APPDATA", dir);
            var config = SettingConfig.Instance;
            config.UserLaunchedApp();
            config.UserLaunchedApp();
            // Two launches on the same day give two launches but one launch day, and the user
            // still counts as new.
            Assert.Equal((2, 1, true), (config.LaunchTimes, config.LaunchDays, config.IsNewUser()));
            config.LastLaunchDate = DateTime.Now.AddDays(-1).ToString();
            // The previous launch is moved to yesterday, so this launch counts as a second day and
            // the user stops being new.
            config.UserLaunchedApp();
            Assert.False(config.IsNewUser());
            // InitialConfig reads the file again, so the counters must have been written on each
            // launch.
            var reloaded = SettingConfig.InitialConfig();
            Assert.Equal((3, 2), (reloaded.LaunchTimes, reloaded.LaunchDays));
            // A file left only in the older Documents folder is moved to AppData and read.
            string appDataFile = System.IO.Directory.GetFiles(dir, SettingConfig.FreeConfigName, System.IO.SearchOption.AllDirectories).Single();
            // The Documents path ends in a backslash because the file name is appended directly to
            // it.
            SettingConfig.MyDocumentsPath = System.IO.Path.Combine(dir, "Documents") + "\\";
            System.IO.Directory.CreateDirectory(SettingConfig.MyDocumentsPath);
            System.IO.File.Move(appDataFile, SettingConfig.MyDocumentsPath + SettingConfig.FreeConfigName);
            var migrated = SettingConfig.InitialConfig();
            Assert.Equal((3, 2), (migrated.LaunchTimes, migrated.LaunchDays));
            System.IO.Directory.Delete(dir, true);
        }
    }

    public class PrivilegeItemTests
    {
        [Fact]
        public void SortsHighestPriceFirstAndNullAsZero()
        {
            var items = new[] { 9.0, 29, 19 }.Select(p => new PrivilegeItem { DigitalPrice = p }).OrderBy(v => v).ToArray();
            Assert.Equal(new[] { 29.0, 19, 9 }, items.Select(v => v.DigitalPrice));
            Assert.True(items[2].CompareTo(null) < 0);
        }
    }
}
