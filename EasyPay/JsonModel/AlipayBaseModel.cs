/*
 * Shared base for Alipay signing requests. The constructor fills nonce, timestamp and sign in that
 * order. Each subclass chooses the signed fields through SetSignParameters. GetSign sorts them by
 * ordinal key, URL-escapes each value, appends the salt as key=, and returns the uppercase MD5
 * hex. Signing happens in the constructor, so fields assigned afterwards, such as accessToken,
 * period or the descriptions, are not part of the signature. The subclass override also runs
 * before the subclass's own constructor body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ZenveTor.MsgModels;

namespace EasyPay.JsonModel
{
    public abstract class AlipayBaseModel
    {
        public string accessToken;
        //支付宝app_id
        public string appId = AccountConfig.ALILogin_WebURL_Arg_APPID;
        public string noncestr, timestamp;
        public string sign;

        //签约时传这四个参数

        public string packageName => AccountConfig.Lantanex_AUTH_PackageName;
        public string channelName => UserAccountHelper.ChangedChannelName(UserAccountHelper.CurrentPlatform);
        public string qrCode = "true";

        public string periodType;
        public string period;
        public double singleAmount;
        public string subMerchantName;
        public string subMerchantServiceName;
        public string subMerchantServiceDescription;
        public ZenveTorParamByAliModel statisticsData;

        public AlipayBaseModel(string userId, double singleAmount)
        {
            noncestr = GetNoncestr();
            timestamp = GetTimeStamp();
            // noncestr and timestamp must be set before this call because SetSignParameters reads
            // them.
            sign = GetSign(SetSignParameters(userId, singleAmount));
        }

        protected virtual string GetSign(Dictionary<string, object> signPairs)
        {
            var sortedSignPairs = AsciiDictionary(signPairs);
            StringBuilder sb = new StringBuilder();
            foreach (var item in sortedSignPairs)
            {
                // Produces, for example,
                // noncestr=…&packageName=…&singleAmount=15&timestamp=…&userId=…&vipType=1& and
                // then key=salt. A null value throws at ToString.
                sb.Append(item.Key + "=" + Uri.EscapeDataString(item.Value.ToString()) + "&");
            }
            sb.Append("key=" + AccountConfig.Lantanex_AUTH_Salt);
            return GetMD5WithString(sb.ToString()).ToUpper();
        }

        protected abstract Dictionary<string, object> SetSignParameters(string userId,double singleAmount);
        public string GetMD5WithString(string source)
        {
            // Each of the 16 hash bytes becomes two lowercase hex digits, giving 32 characters, so
            // the final PadLeft changes nothing. Callers uppercase the result.
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] bytes = Encoding.UTF8.GetBytes(source);
            byte[] hashBytes = md5.ComputeHash(bytes, 0, bytes.Length);
            md5.Clear();
            string hash = string.Empty;
            for (int i = 0; i < hashBytes.Length; i++)
            {
                hash += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
            }
            hash = hash.PadLeft(32, '0');
            return hash;
        }

        public static Dictionary<string, object> AsciiDictionary(Dictionary<string, object> sArray)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            String[] arrayKeys = sArray.Keys.ToArray<string>();
            // Ordinal comparison sorts by character code, for example noncestr, packageName,
            // singleAmount, timestamp, userId, vipType. The new dictionary is filled in that order
            // for GetSign to enumerate.
            Array.Sort(arrayKeys, string.CompareOrdinal);
            foreach (string sKey in arrayKeys)
            {
                object val = sArray[sKey];
                dictionary.Add(sKey, val);
            }
            return dictionary;
        }


        public string GetTimeStamp()
        {
            // Seconds between DateTime.UtcNow and the Unix epoch; Convert.ToInt64 rounds the
            // fractional seconds to the nearest whole second.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds)
                .ToString();
        }
        public string GetNoncestr()
        {
            // A GUID without hyphens is exactly 32 hex characters, so Substring keeps all of them.
            return Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
        }

    }
}
