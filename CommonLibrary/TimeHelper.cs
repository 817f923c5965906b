using System;

namespace CommonLibrary
{
    public static class TimeHelper
    {
        /// <summary>
        /// 时间转 Unix 时间戳：13 位为毫秒，其余为秒
        /// </summary>
        public static long DtDateTime2Unix(DateTime time, int length)
        {
            TimeSpan span = time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return length == 13 ? (long)span.TotalMilliseconds : (long)span.TotalSeconds;
        }
    }
}
