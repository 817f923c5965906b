/*
 * Static environment probes. One reports whether the OS major version exceeds 6, and the other
 * gives the current UTC+8 clock marked as Local kind.
 */
using System;

namespace ZenveTor.Utils
{
    public class EnvironmentHelper
    {
        public static bool IsUWPEnvironment
        {
            get
            {
                return Environment.OSVersion.Version.Major > 6;
            }
        }

        public static DateTime GetBeijingTimeNow
        {
            get
            {
                return DateTime.SpecifyKind(DateTime.UtcNow.AddHours(8), DateTimeKind.Local);
            }
        }
    }
}
