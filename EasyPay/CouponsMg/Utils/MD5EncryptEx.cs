using System;
using System.Security.Cryptography;
using System.Text;

namespace CouponsMg.Utils
{
    /// <summary>
    /// 优惠券文件的可逆加密：TripleDES，密钥取固定口令的MD5，结果为Base64
    /// </summary>
    public static class MD5EncryptEx
    {
        private const string Password = "CouponsMg.Coupons";

        private static TripleDESCryptoServiceProvider CreateProvider()
        {
            using (var md5 = new MD5CryptoServiceProvider())
            {
                return new TripleDESCryptoServiceProvider
                {
                    Key = md5.ComputeHash(Encoding.UTF8.GetBytes(Password)),
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };
            }
        }

        public static string Encrypt(string text)
        {
            using (var des = CreateProvider())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string text)
        {
            using (var des = CreateProvider())
            {
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
