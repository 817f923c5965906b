/*
 * Current user's name, VIP flag and expiry text; Reset sets both strings to empty and the flag to
 * false.
 */
using System;

namespace EasyPay.Model
{
    public class UserInfo
    {
        public string Name { get; set; }
        public bool IsVIP { get; set; }
        public string ExpireDate { get; set; }


        public void Reset()
        {
            this.Name = String.Empty;
            this.IsVIP = false;
            this.ExpireDate = String.Empty;
        }
    }
}
