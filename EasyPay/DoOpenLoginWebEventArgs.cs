/*
 * Event data pairing a login URL with a callback that takes a string and returns a nullable bool.
 */
using System;

namespace EasyPay
{
    public class DoOpenLoginWebEventArgs : EventArgs
    {
        public  string LoginUrl { get; set; }
        public Func<string, bool?> ShowCustomWindow { get; set; }
    }
}
