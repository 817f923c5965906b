/*
 * Builds the request for a direct Alipay auto-renewal signing. The base constructor signs
 * noncestr, timestamp, package name, totalAmount, userId and a fixed vipType of 1 before any
 * property is assigned. The factory then copies the signing config onto the instance, rewrites the
 * service description from amount and period, and attaches purchase statistics. The constructor
 * also sets a body text and a head carrying the package name and version code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EasyPay.Model;
using ZenveTor.MsgModels;
using ZenveTor.Utils;

namespace EasyPay.JsonModel
{
    public class AlipayDirectSigningModel : AlipayBaseModel
    {
        public string body;
        public LantanexJsonModel.Head head;

        public AlipayDirectSigningModel(string userId, double singleAmount) : base(userId, singleAmount)
        {
            // Overrides the appId default set by the base class.
            this.appId = "<ALIPAY_APP_ID>";
            DirectoryInfo info = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Joins UserAccountHelper.FirstLaunchTime and the base directory's last write time,
            // formatted yyyy-MM-dd HH:mm:ss, with a hyphen.
            this.body= UserAccountHelper.FirstLaunchTime + "-" + info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
            this.head = new LantanexJsonModel.Head()
            {
                versioncode = AccountConfig.Lantanex_AUTH_PackageVersionCode,
                packagename = AccountConfig.Lantanex_AUTH_PackageName,
                flavorName = "windows"
            };
        }

        /// <summary>
        /// Called from the base constructor, before this class's constructor body and object
        /// initializer run. It can therefore use only the parameters and the nonce and timestamp
        /// the base has already set. The amount is signed under the key totalAmount.
        /// </summary>
        protected override Dictionary<string,object> SetSignParameters(string userId,double totalAmount)
        {
            Dictionary<string, object> keyValuePairs = new Dictionary<string, object>()
            {
                 { "noncestr",noncestr},
                 { "packageName",AccountConfig.Lantanex_AUTH_PackageName },
                 { "totalAmount",totalAmount},
                 { "timestamp",timestamp},
                 { "userId",userId},
                 { "vipType",1}
            };
            return keyValuePairs;
        }

        
        public static AlipayDirectSigningModel GetAlipayDirectSigningModel(string userId,string accessToken,
            string installDate,AlipaySigningConfigModel configModel)
        {
            // Everything in this initializer is assigned after the signature was computed, so none
            // of it is covered by sign.
            var alipayDirectSigningModel = new AlipayDirectSigningModel(userId, configModel.SingleAmount)
            {
                accessToken = accessToken,
                singleAmount = configModel.SingleAmount,
                periodType=configModel.PeriodType.ToString(),
                period=configModel.Period,
                subMerchantName=configModel.SubMerchantName,
                subMerchantServiceName=configModel.SubMerchantServiceName,
                subMerchantServiceDescription = configModel.SubMerchantServiceDescription,
                statisticsData=GetStatisticsData()
            };
            if (configModel.PeriodType == Enums.PeriodEnum.MONTH)
            {
                // Throws NullReferenceException when Period is null. A period of "12" months gets
                // the one-year wording; any other count gives, for example, 15 and "3" as
                // "15元畅享3个月会员".
                if (configModel.Period.Equals("12"))
                {
                    alipayDirectSigningModel.subMerchantServiceDescription = string.Format("{0}元畅享1年会员", alipayDirectSigningModel.singleAmount);

                }
                else
                {
                    alipayDirectSigningModel.subMerchantServiceDescription = string.Format(
                        "{0}元畅享{1}个月会员", alipayDirectSigningModel.singleAmount, alipayDirectSigningModel.period);

                }
            }
            else if(configModel.PeriodType == Enums.PeriodEnum.DAY)
            {

                // Example: 1 and "7" give "1元畅享7天会员". Period types other than MONTH and DAY keep
                // the configured description.
                alipayDirectSigningModel.subMerchantServiceDescription = string.Format(
                    "{0}元畅享{1}天会员", alipayDirectSigningModel.singleAmount, alipayDirectSigningModel.period);

            }
            return alipayDirectSigningModel; 

        }
        /// <summary>
        /// 获取直接签约的统计预参数
        /// </summary>
        /// <returns></returns>
        public static ZenveTorParamByAliModel GetStatisticsData()
        {
            //统计相关参数
            // The statistics model carries category Vip, amount 0 and CNY, whatever the plan
            // costs.
            return BelviLixParamFactory.Instance.GetModelByPurchaseByAli(PurchaseEventParamModel.PurchaseCategory.Vip,
                        0,
                        "CNY", "ali", "直接购买", true, "支付宝签约", "");
        }
    }
}
