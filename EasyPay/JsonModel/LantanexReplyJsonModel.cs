using System.Collections.Generic;

namespace EasyPay.JsonModel
{
    /// <summary>
    /// 微信 access_token 接口返回
    /// </summary>
    public class WechatLoginJsonModel
    {
        public string openid { get; set; }
    }

    /// <summary>
    /// tokenLogin / threePartiesLogin 返回
    /// </summary>
    public class LantanexWrapUserInfoJsonModel
    {
        public bool succ { get; set; }
        public UserInfoJsonModel data { get; set; }
    }

    public class UserInfoJsonModel
    {
        public bool isR { get; set; }
        public string timeExpire { get; set; }
        public string userId { get; set; }
        public Dictionary<string, string>[] functions { get; set; }
        public string accessToken { get; set; }
    }

    /// <summary>
    /// 下单获取二维码返回
    /// </summary>
    public class LantanexWrapPurchaseJsonModel
    {
        public bool succ { get; set; }
        public string msg { get; set; }
        public PurchaseJsonModel data { get; set; }
    }

    public class PurchaseJsonModel
    {
        public string outTradeId { get; set; }
        public string code_url { get; set; }
        public string qr_code { get; set; }
    }

    /// <summary>
    /// 签约状态查询请求
    /// </summary>
    public class SigningStatusQueryModel : LantanexJsonModel
    {
        public static SigningStatusQueryModel GetSigningStatusQueryModel(string userName, string accessToken)
        {
            return new SigningStatusQueryModel() { userId = userName, accessToken = accessToken };
        }
    }

    /// <summary>
    /// 签约状态查询返回，status 为 2 表示已签约
    /// </summary>
    public class SigningStatusQueryJsonModel
    {
        public bool succ { get; set; }
        public SigningStatusJsonModel data { get; set; }
    }

    public class SigningStatusJsonModel
    {
        public int status { get; set; }
    }

    /// <summary>
    /// 历史订单返回
    /// </summary>
    public class UserOrdersModel
    {
        public bool succ { get; set; }
        public List<OrderModel> data { get; set; }
    }

    /// <summary>
    /// 历史订单（调用方不读取字段）
    /// </summary>
    public class OrderModel
    {
    }
}
