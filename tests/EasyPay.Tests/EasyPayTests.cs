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

namespace EasyPay.Tests
{
    public class UserInfoTests
    {
        [Fact]
        public void SnapshotRoundTripKeepsFiveFields()
        {
            var user = new UserInfo { UserName = "u1", ShowName = "Nick", IsVIP = true, ExpiredDate = "2030-01-02", UpdateDate = new DateTime(2026, 5, 6, 7, 8, 9) };
            var back = UserInfo.ToUserInfo(user.ToString());
            Assert.Equal(("u1", "Nick", true, "2030-01-02", user.UpdateDate), (back.UserName, back.ShowName, back.IsVIP, back.ExpiredDate, back.UpdateDate));
        }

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
    }

    public class GetPriceConfigHelperTests
    {
        [Fact]
        public void FailedDownloadFallsBackToBuiltInTable()
        {
            // Every download goes through a proxy on 127.0.0.1 where nothing listens, so it fails.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            Assert.Equal("78", GetPriceConfigHelper.Instance.GetPriceByVipType("EvritraIntermodal", "OldVip", "13"));
            Assert.Equal("", GetPriceConfigHelper.Instance.GetPriceByVipType("Official", "OldVip", "13"));
        }
    }

    public class CouponsTests
    {
        [Fact]
        public void DiscountsFloorRateAndSubtractAmount()
        {
            Assert.Equal(49, new DiscountCouponsModel { DiscountRate = 0.5 }.CaculateDiscount(99));
            var full = new FullReductionCouponsModel { DiscountAmount = 20 };
            full.DiscountAmount = -5;
            Assert.Equal(50, full.CaculateDiscount(70));
        }

        [Fact]
        public void PickUpStartsFixedTimePeriod()
        {
            var coupon = new FullReductionCouponsModel { CanBePickup = true, EffectivePeriodType = CouponsPeriod.OneHour };
            coupon.PickUp();
            Assert.True(coupon.IsPickedUp);
            Assert.False(coupon.CanBePickup);
            Assert.InRange((coupon.ExpireDate - DateTime.Now).TotalMinutes, 59, 60);
            coupon.PickUp();
            Assert.InRange((coupon.ExpireDate - DateTime.Now).TotalMinutes, 59, 60);
        }
    }

    public class SettingConfigTests
    {
        [Fact]
        public void LaunchCountersSurviveReloadAndNewUserNeedsTwoDays()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "easypay-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            Environment.SetEnvironmentVariable("APPDATA", dir);
            var config = SettingConfig.Instance;
            config.UserLaunchedApp();
            config.UserLaunchedApp();
            Assert.Equal((2, 1, true), (config.LaunchTimes, config.LaunchDays, config.IsNewUser()));
            config.LastLaunchDate = DateTime.Now.AddDays(-1).ToString();
            config.UserLaunchedApp();
            Assert.False(config.IsNewUser());
            var reloaded = SettingConfig.InitialConfig();
            Assert.Equal((3, 2), (reloaded.LaunchTimes, reloaded.LaunchDays));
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
