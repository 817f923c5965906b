/*
 * Pairs a generated QR code image with its creation time, the purchase item it was made for and
 * the payment result. The Description attributes carry Chinese display labels for the first two.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace EasyPay.Model
{
    /// <summary>
    /// 二维码模型
    /// </summary>
    public class QRCodeModel
    {
        /// <summary>
        /// 二维码图片
        /// </summary>
        [Description("二维码")]
        public BitmapImage QRCode { get; set; }

        /// <summary>
        /// 二维码生成时间
        /// </summary>
        [Description("生成时间")]
        public DateTime CreateTime { get; set; }

        public PurchaseItem purchaseItem { get; set; }

        public PayResult payResult { get; set; }
    }
}
