/*
 * Two string properties whose lowercase names match JSON keys directly.
 */

namespace EasyPay.Model
{
    internal class WechatUserInfoResponseModel
    {
        public string headimgurl { get; set; }
        public string nickname { get; set; }
    }

}
