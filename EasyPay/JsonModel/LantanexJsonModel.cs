/*
 * A single request body used for several backend calls: pay QR code orders, price lookup by
 * function ids, token login, and Alipay or WeChat user info. Static factories fill only the fields
 * each call needs. Every instance is signed in its constructor over noncestr and timestamp alone,
 * so the sign does not depend on order, user or token fields. head is rebuilt on each read. The
 * two wrapper classes at the end describe the price-list reply.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace EasyPay.JsonModel
{
    /// <summary>
    /// 获取签名
    /// 1.把所有参数进行ASCII码排序
    /// 2.与明文KEY连接
    /// 3.进行MD5运算
    /// </summary>
    public class LantanexJsonModel
    {
        public string[] functionIds { get; set; }
        public string userId { get; set; } //签约用户id
        public string app_id { get; set; } //预下单用户id？？
        public string appid { get; set; }//微信APPID 用于后台下预下单创建金额
        public string total_fee { get; set; }
        public string total_amount { get; set; }//支付宝生成二维码的价格
        public string body { get; set; }//MD5所需 生成二维码Content
        public string spbill_create_ip { get; set; }//终端ip ps ALI 的签名不需要
        public string subject { get; set; }//生成二维码的描述
        public string attach { get; set; }
        public int vipType { get; set; } //vip类型
        public string platformType => "windows";
        public string aliUserId { get; set; }
        public string loginPlatform { get; set; }//云打印登录平台
        public string sign { get; set; }
        public string accessToken { get; set; }
        public string packageName => AccountConfig.Lantanex_AUTH_PackageName;
        public string timestamp { get; set; }
        public string noncestr { get; set; }
        public string openId { get; set; }
        /// <summary>
        /// 于Camory验证
        /// </summary>
        public Head head
        {
            // Returns a new Head on each read, always with flavor windows and the configured
            // package name and version code.
            get
            {
                return new Head
                {
                    versioncode = AccountConfig.Lantanex_AUTH_PackageVersionCode,
                    packagename = AccountConfig.Lantanex_AUTH_PackageName,
                    flavorName = "windows"
                };
            }
        }

        public class Head
        {
            public string versioncode { get; set; }
            public string packagename { get; set; }
            public string flavorName { get; set; }
        }

        /// <summary>
        /// The nonce and timestamp must be set before GetSign, which reads both.
        /// </summary>
        public LantanexJsonModel()
        {
            noncestr = GetNoncestr();
            timestamp = GetTimeStamp();
            sign = GetSign();
        }

        /// <summary>
        /// 签名为MD5大写
        /// </summary>
        /// <returns></returns>
        public string GetSign()
        {
            // Shape: noncestr=<32 hex>&timestamp=<seconds>&key=<salt>, hashed with MD5 and
            // uppercased to 32 hex characters.
            string signStr = "noncestr=" + noncestr + "&" + "timestamp=" + timestamp + "&key="
                + AccountConfig.Lantanex_AUTH_Salt;
            return GetMD5WithString(signStr).ToUpper();
        }
        
        public string GetMD5WithString(string source)
        {
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] bytes = Encoding.UTF8.GetBytes(source);
            byte[] hashBytes = md5.ComputeHash(bytes, 0, bytes.Length);
            md5.Clear();
            string hash = string.Empty;
            for (int i = 0; i < hashBytes.Length; i++)
            {
                // Two lowercase hex digits per byte; 16 bytes give 32 characters, so the following
                // PadLeft changes nothing.
                hash += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
            }
            hash = hash.PadLeft(32, '0');
            return hash;
        }


        public string GetTimeStamp()
        {
            // Seconds between DateTime.UtcNow and the Unix epoch, rounded to the nearest whole
            // second by Convert.ToInt64.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds)
                .ToString();
        }
        public string GetNoncestr()
        {
            return Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
        }
        public static LantanexJsonModel GetPayQRCodeModel(string LantanexUserID, string Price, string Subject,int vipType)
        {
            // Price fills both total_fee and total_amount, Subject fills both subject and body,
            // and both app id fields are set. These values come after signing and are not covered
            // by sign.
            return new LantanexJsonModel()
            {
                appid="<WECHAT_APP_ID>",
                app_id = AccountConfig.ALILogin_WebURL_Arg_APPID,
                vipType = vipType,
                userId = LantanexUserID,
                total_fee = Price,
                subject = Subject,
                body=Subject,
                total_amount=Price,
                spbill_create_ip = "192.168.11.84"//这里可以写ip
            };
        }

        /// <summary>
        /// 根据决策树ids获取云打印价格列表
        /// </summary>
        /// <param name="priceIds"></param>
        /// <returns></returns>
        public static LantanexJsonModel GetPriceItemModel(string[] priceIds)
        {
            // Only the function ids are set beyond the signed nonce and timestamp.
            return new LantanexJsonModel()
            {
                functionIds = priceIds//决策树的ids
            };
        }

        /// <summary>
        /// 获取登录用户信息
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static LantanexJsonModel GetUserTokenLoginModel(string token)
        {
            return new LantanexJsonModel()
            {
                accessToken = token
            };
        }
        public static LantanexJsonModel GetALIUserInfoModel(string aliUserID)
        {
            // The fixed loginPlatform value ALI marks an Alipay user lookup, in contrast to WX
            // below.
            return new LantanexJsonModel()
            {
                aliUserId = aliUserID,
                loginPlatform = "ALI"
            };
        }
        public static LantanexJsonModel GetWechatUserInfoModel(string weChatUserID)
        {
            // The fixed loginPlatform value WX pairs the openId with a WeChat lookup.
            return new LantanexJsonModel()
            {
                openId = weChatUserID,
                loginPlatform = "WX"
            };
        }

    }
    /// <summary>
    /// 云打印价格访问camory后台后返回的包裹格式
    /// </summary>
    public class LantanexWrapPrivilegeJsonModel
    {
        public bool succ { get; set; }
        public int statusCode { get; set; }
        /// <summary>
        /// Price items of the reply; stays null when the JSON has no data member.
        /// </summary>
        public List<LantanexPrivilegeJsonModel> data { get; set; }
        public long time { get; set; }
    }
    public class LantanexPrivilegeJsonModel
    {
        /// <summary>
        /// The allowed codes are listed in the trailing comment; the value is kept as the raw
        /// string.
        /// </summary>
        public string purchasingType { get; set; }//购买方式：LOCA-线下交易 PREPAID-预决算NORMAL-无
        /// <summary>
        /// 用于云打印传递与云后台的决策树交换数据：具体得到该价格，全称functionIds
        /// </summary>
        public string functionId { get; set; }
        /// <summary>
        /// 购买数量
        /// </summary>
        public int buyCount { get; set; }
        /// <summary>
        /// 商品价格
        /// </summary>
        public double price { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string subject { get; set; }
        /// <summary>
        /// 折扣率
        /// </summary>
        public double discount { get; set; }
        /// <summary>
        /// 是否被推荐 True 是 False 否
        /// </summary>
        public string recommended { get; set; }
    }
}
