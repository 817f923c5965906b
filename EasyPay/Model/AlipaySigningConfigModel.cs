/*
 * Settings for one auto-renewal signing plan. The signing request factories copy its amount,
 * period, subject and sub-merchant texts into the request. PeriodType is sent as its enum name,
 * for example MONTH or DAY.
 */
using System.Collections.Generic;
using CommonLibrary.Enums;
using EasyPay.Enums;

namespace EasyPay.Model
{
    public class AlipaySigningConfigModel
    {
        public string Name;
        public SigningEnum SigningModel;
        public List<DataServicesPlatform> ApplicableChannels;
        public double SingleAmount;
        public double FirstTimePrice;
        public PeriodEnum PeriodType;
        public string Period;
        public string Subject;
        public string VipLength;
        public string SubMerchantName;
        public string SubMerchantServiceName;
        public string SubMerchantServiceDescription;
        public string SignScene;
        public string OriginalPrice;
        public int ExecuteTimeOffSet;
    }
}
