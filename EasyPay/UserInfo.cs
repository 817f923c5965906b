/*
 * Local snapshot of a member's account state that is written as one string and parsed back.
 * ToString joins the user name, display name, VIP flag, expiry text and update time in ticks with
 * "-+-", and ToUserInfo reverses this with a regex. Only those five values survive a round trip,
 * and the remaining members return to their defaults.
 */
using EasyPay.Enums;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EasyPay
{
    /// <summary>
    /// 快照用户信息（存到本地）
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 用户名
        /// </summary>
        private string userName;

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
            }
        }
        /// <summary>
        /// 是否vip
        /// </summary>
        public bool IsVIP { get; internal set; }

        /// <summary>
        /// vip或svip到期时间大于2098年的则视为永久。
        /// </summary>
        public bool IsForeverVIP {
            // Compares the parsed expiry against the fixed threshold in the code; an empty or
            // unparsable ExpiredDate gives false instead of throwing.
            get 
            {
                if (string.IsNullOrEmpty(ExpiredDate)) 
                {
                    return false;
                }
                try
                {
                    var nowDate = Convert.ToDateTime(ExpiredDate);
                    var foreverDay = Convert.ToDateTime("2098-12-30 00:00:00");
                    if (nowDate.CompareTo(foreverDay) >= 0) 
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex) 
                {
                    return false;
                }                
            } 
        }

        public int UserRemainingNumber { get; set; }
        /// <summary>
        /// 对应的服务器的有效期，如果比这个日期更早，则过期了
        /// </summary>
        public string ExpiredDate { get; internal set; }
        /// <summary>
        /// 本地快照的更新时间
        /// </summary>
        public DateTime UpdateDate { get; internal set; } = DateTime.Now;

        /// <summary>
        /// 缓存过期时间
        /// </summary>
        public string CacheExpireDate { get; internal set; }


        /// <summary>
        /// 当前账号的功能名称和名称对应的剩余数量等，如果为-1则不限制，0或负数代表无次数
        /// </summary>
        public Dictionary<string, string>[] functions { get; set; }

        /// <summary>
        /// 获取当前的账号名称
        /// </summary>
        public string ShowName 
        {
            get { return showName; }
            set 
            {
                showName = value;
            }
        }
        /// <summary>
        /// 昵称
        /// </summary>
        private string showName;
        /// <summary>
        /// Not part of the string form, so a parsed snapshot always reports None.
        /// </summary>
        public VipType CurrentVipType { get; set; } = VipType.None;


        /// <summary>
        /// The ticks of a current date have 18 digits, which matches what the last group in
        /// ToUserInfo requires.
        /// </summary>
        public override string ToString() => $"{UserName}-+-{ShowName}-+-{IsVIP}-+-{ExpiredDate}-+-{UpdateDate.Ticks}";
        public static UserInfo ToUserInfo(string s)
        {
            if (!string.IsNullOrWhiteSpace(s))
            {
                // Group 1 is the user name and group 2 the display name. Group 3 is true or false
                // in any case. Group 4 is an expiry that starts with a four-two-two digit date or
                // has at most one character, so an empty expiry still matches. Group 5 is at least
                // 18 digits of ticks. For example, u1-+-Nick-+-True-+--+- followed by 18 digits
                // parses to a VIP with an empty ExpiredDate.
                Regex regex = new Regex(@"(.*)\-\+\-(.*)\-\+\-(false|true)\-\+\-(\d{4}-\d{2}-\d{2}.*|.?)\-\+\-(\d{18,})", RegexOptions.IgnoreCase);
                var match = regex.Match(s);
                if (match.Success)
                {
                    return new UserInfo()
                    {
                        UserName = match.Groups[1].Value,
                        ShowName = match.Groups[2].Value,
                        ExpiredDate = match.Groups[4].Value,
                        UpdateDate = new DateTime(long.Parse(match.Groups[5].Value)),
                        IsVIP = !string.IsNullOrWhiteSpace(match.Groups[3].Value) && bool.Parse(match.Groups[3].Value),
                    };
                }
            }
            // Returned for blank input or a string that does not match, which GetUserCache treats
            // as no cached user.
            return null;
        }
    }
}
