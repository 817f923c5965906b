/*
 * Defines the server reply to a signing request, whose OrderData holds the trade number and either
 * a QR code or a sign string, and the periodic signing request itself. AlipaySigningModel signs
 * under singleAmount rather than totalAmount. Its factory then copies every config field, the
 * install date and the app version onto the already signed instance. Unlike the direct model, it
 * keeps the configured service description unchanged and adds first-time price, subject, VIP
 * length, sign scene and execute-time offset.
 */
using System.Collections.Generic;

namespace EasyPay.JsonModel
{
    class AlipaySigningJsonModel
    {
        public bool succ { get; set; }
        public int statusCode { get; set; }
        public string msg { get; set; }
        public OrderData data { get; set; }
        public long time { get; set; }
    }
    public class OrderData
    {
        /// <summary>
        /// 商户网站唯一订单号
        /// </summary>
        public string outTradeNo { get; set; }
        /// <summary>
        /// qrCode为空则是signStr
        /// </summary>
        public string signOrQrCode { get; set; }
    }

    internal class AlipaySigningModel : AlipayBaseModel
    {
        public double firstTimePrice;
        public string subject;
        public string vipLength;
        public string signScene;
        public string installDate;
        public string appVersion;
        public int executeTimeOffSet;

        public AlipaySigningModel(string userId,double singleAmount) : base(userId, singleAmount)
        {
        }

        /// <summary>
        /// Same signed keys as the direct model except that the amount is keyed singleAmount. The
        /// factory passes configModel.SingleAmount to the constructor, so the signed amount equals
        /// the singleAmount field.
        /// </summary>
        protected override Dictionary<string, object> SetSignParameters(string userId,double singleAmount)
        {
            Dictionary<string, object> keyValuePairs = new Dictionary<string, object>()
            {
                 { "noncestr",noncestr},
                 { "packageName",AccountConfig.Lantanex_AUTH_PackageName },
                 { "singleAmount",singleAmount},
                 { "timestamp",timestamp},
                 { "userId",userId},
                 { "vipType",1}
            };
            return keyValuePairs;
        }

        public static AlipaySigningModel GetAlipaySigningModel(string userId,string accessToken,
            string installDate, Model.AlipaySigningConfigModel configModel)
        {
            // These values arrive after signing, so only the amount, user id, nonce and timestamp
            // are covered by sign.
            return new AlipaySigningModel(userId,configModel.SingleAmount)
            {
                accessToken= accessToken,
                singleAmount = configModel.SingleAmount,
                firstTimePrice= configModel.FirstTimePrice,
                periodType = configModel.PeriodType.ToString(),
                period = configModel.Period,
                subject=configModel.Subject,
                vipLength=configModel.VipLength,
                signScene=configModel.SignScene,
                subMerchantName=configModel.SubMerchantName,
                subMerchantServiceName=configModel.SubMerchantServiceName,
                subMerchantServiceDescription=configModel.SubMerchantServiceDescription,
                installDate=installDate,
                appVersion=AccountConfig.Lantanex_AUTH_PackageVersionCode,
                executeTimeOffSet= configModel.ExecuteTimeOffSet,
            };
        }
    }
}
