/*
 * Starts the analytics library the way a host program does: points the upload at the local
 * receiver (stubs/LogReceiver), reports the app launch with a channel and one userAngle entry,
 * then a page visit and a custom event taken from the command line, and waits for the uploads.
 * Usage: ZenveTorExample.exe [port] [page] [event] [location] [action]
 * Under Mono start it with MONO_THREADS_PER_CPU=16: Mono's ServicePoint deadlocks when parallel
 * uploads block all of its few pool threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CommonLibrary.Enums;
using ZenveTor;

namespace ZenveTorExample
{
    class Program
    {
        static void Main(string[] args)
        {
            string Arg(int i, string def) => args.Length > i ? args[i] : def;
            Environment.SetEnvironmentVariable("ZENVETOR_URL", "http://127.0.0.1:" + Arg(0, "5080"));
            ZenveTorManager.ExceptionAction = e => Console.WriteLine("upload error: " + e.Message);
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            ZenveTorManager.ReportAppLaunch("PDFConverter", "1.0.0.0", DataServicesPlatform.Official, now, now, false,
                new Dictionary<string, object> { { "abTest", "A" } });
            ZenveTorManager.ReportTracking(Arg(1, "主页"));
            ZenveTorManager.TrackCustomEventReport(Arg(2, "转换"), Arg(3, "主页"), Arg(4, "开始转换"), "成功");
            // 上传在后台线程进行，留时间让队列发完
            Thread.Sleep(3000);
            Console.WriteLine("ZenveTor inited: " + ZenveTorManager.Inited);
        }
    }
}
