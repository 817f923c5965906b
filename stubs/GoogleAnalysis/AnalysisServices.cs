/*
 * Stand-in for the analytics service behind GoogleAnalysis.Shared.AnalysisServices. It sends
 * nothing anywhere: it records every point it is given (with the tracking id, app, version and
 * channel from Init) in memory and writes each one to Trace.
 */
using CommonLibrary.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GoogleAnalysis.Shared
{
    public static class AnalysisServices
    {
        private static readonly object sync = new object();
        private static readonly List<string> points = new List<string>();
        private static string session;
        private static bool started;

        public static void Init(string trackingId, string appName, string version, DataServicesPlatform channel)
        {
            session = $"{trackingId}/{appName}/{version}/{channel}";
        }

        public static void Start()
        {
            started = true;
        }

        public static void SendDataBuriedPoint(string point)
        {
            string record = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {session} {(started ? "" : "(not started) ")}{point}";
            lock (sync)
            {
                points.Add(record);
            }
            Trace.WriteLine(record, "AnalysisServices");
        }
    }
}
