/*
 * Defines the plain request and response models exchanged with the Evritra payment service,
 * serialized under their lowercase property names. BaseModel and LoginParamJsonModel fill the
 * merchant identity from LyHelper in their constructors, so every new instance already carries
 * those values. CreatePaymentModel describes one purchase with defaults for count, purchasing type
 * and realm. The two message models wrap the service's replies, with OrderInfoModel nested as the
 * order data.
 */
using CommonLibrary;
using System;

namespace EasyPay.LySdk
{
    /// <summary>
    /// 基础po模型类
    /// </summary>
    public class BaseModel
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public string mchId { get; set; }

        /// <summary>
        /// 商户对应的appid
        /// </summary>
        public string appId { get; set; }

        /// <summary>
        /// 随机字符串
        /// </summary>
        /// <example>
        /// 5fbcf19ecae446339368e10d93361235
        /// </example>
        public string nonce { get; set; }

        /// <summary>
        /// 时间戳（MM:13位）
        /// </summary>
        /// <example>
        /// 1523247897341
        /// </example>
        public string timestamp { get; set; }

        /// <summary>
        /// 接口的版本，当前版本是1.0
        /// </summary>
        /// <example>
        /// 1.0
        /// </example>
        public string version { get; set; }

        /// <summary>
        /// 二次签名数据(非必须)
        /// </summary>
        public string sign { get; set; }

        /// <summary>
        /// 签名类型（目前只支持RSA2 固定值）
        /// </summary>
        /// <example>
        /// RSA2
        /// </example>
        public string signType { get; set; }

        /// <summary>
        /// Every instance gets a fresh 32-character hex nonce (a GUID in "N" format, without
        /// hyphens) and a timestamp from TimeHelper called with 13. The timestamp is fixed when the
        /// object is constructed, not when it is sent, and sign stays null unless set.
        /// </summary>
        public BaseModel()
        {
            mchId = LyHelper.MchId;
            appId = LyHelper.AppId;
            signType = "RSA2";
            version = "1.0";
            nonce = Guid.NewGuid().ToString("N");
            timestamp = TimeHelper.DtDateTime2Unix(DateTime.Now, 13).ToString();
        }

    }

    /// <summary>
    /// 创建支付对象信息
    /// </summary>
    public class CreatePaymentModel
    {
        /// <summary>
        /// userId and token have no defaults and stay null unless the caller sets them.
        /// </summary>
        public string userId { get; set; }
        public string token { get; set; }

        /// <summary>
        /// 商品ID
        /// </summary>
        public string functionId { get; set; }


        /// <summary>
        /// 商品数量
        /// </summary>
        public int count { get; set; } = 1;

        /// <summary>
        /// 商品名称
        /// </summary>
        public string productName { get; set; }

        /// <summary>
        /// 产品描述
        /// </summary>
        public string productDesc { get; set; }


        public string packageName { get; set; }



        /// <summary>
        /// 有效期(周，月，年)
        /// </summary>
        public int vipLength { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public double price { get; set; }

        public string prices { get; set; }

        /// <summary>
        /// 合作商品单号
        /// </summary>
        public string partnerOrder { get; set; }

        /// <summary>
        /// 购买类型(用于判断是否为适时免费超级会员)
        /// </summary>
        public string purchasingType { get; set; } = "subscrible";

        /// <summary>
        /// 域名
        /// </summary>
        public string realm { get; set; } = LyHelper.EvritraRealm;

        /// <summary>
        /// 安装日期，时间戳
        /// </summary>
        public string installDate { get; set; }

        public string ver { get; set; }

    }

    /// <summary>
    /// 联想网站请求代码和数据对象
    /// </summary>
    public class HttpMessageModel
    {
        /// <summary>
        /// 消息代码
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 消息数据
        /// </summary>
        public string data { get; set; }

        /// <summary>
        /// 消息
        /// </summary>
        public string message { get; set; }
    }

    /// <summary>
    /// 联想支付回调Model
    /// </summary>
    public class HttpPurchaseMessageModel
    {
        /// <summary>
        /// data holds the nested order, while succ and statusCode stay strings, so callers compare
        /// text rather than booleans or numbers.
        /// </summary>
        public string succ { get; set; }
        public string statusCode { get; set; }
        public string msg { get; set; }
        public OrderInfoModel data { get; set; }
        public string time { get; set; }
    }

    /// <summary>
    /// 订单支付信息
    /// </summary>
    public class OrderInfoModel
    {
        /// <summary>
        /// 交易单号
        /// </summary>
        public string tradeNo { get; set; }

        /// <summary>
        /// 交易单地址
        /// </summary>
        public string tradeUrl { get; set; }
    }
    public class LoginParamJsonModel
    {
        public string mchId { get; set; }
        public string appid { get; set; }
        public string key { get; set; }

        /// <summary>
        /// Copies the merchant id, app id and key from LyHelper at construction.
        /// </summary>
        public LoginParamJsonModel()
        {
            appid = LyHelper.AppId;
            mchId = LyHelper.MchId;
            key = LyHelper.Key;
        }
    }
}
