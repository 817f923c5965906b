/*
 * Runs the ZenveTor reporting client against a log receiver listening on a free loopback port and
 * checks the JSON it receives. The static constructor moves app data into a fresh temp folder and
 * starts the receiver. It then points ZENVETOR_URL at the receiver, sends one event before the
 * launch report, and waits for the launch to arrive. The receiver adds every parsed message to the
 * shared Received queue and refuses uploads while Fail is set. Because all tests share this queue,
 * each one picks its messages by event name or location. The last two tests check DataHandle's key
 * renaming and its dictionary-to-object conversion.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CommonLibrary.Enums;
using Newtonsoft.Json.Linq;
using Xunit;
using ZenveTor;
using ZenveTor.MsgModels;
using ZenveTor.Utils;

namespace ZenveTor.Tests
{
    public class ZenveTorTests
    {
        /// <summary>
        /// Holds every message the receiver gets, refused ones included, for the whole test class.
        /// </summary>
        private static readonly ConcurrentQueue<JObject> Received = new ConcurrentQueue<JObject>();
        /// <summary>
        /// The receiver's thread reads this through its callback while a test writes it, so it is
        /// volatile.
        /// </summary>
        private static volatile bool Fail;

        static ZenveTorTests()
        {
            // AppData (LiteDB file, report file) in a fresh temp folder, before DBHelper is touched
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "zt-" + Guid.NewGuid().ToString("N")));
            // The class fails to load unless the run sets MONO_THREADS_PER_CPU to 16.
            Assert.Equal("16", Environment.GetEnvironmentVariable("MONO_THREADS_PER_CPU"));
            // Port 0 lets the system pick a free port; the listener is stopped straight away so
            // the receiver can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            LogReceiver.Program.Listen(port, () => Fail, json => Received.Enqueue(JObject.Parse(json)));
            Environment.SetEnvironmentVariable("ZENVETOR_URL", "http://127.0.0.1:" + port);

            // This event is sent before the launch report, and the first test asserts that it
            // never arrives.
            ZenveTorManager.TrackCustomEventReport("报告在启动前", "主页", "打开");
            ZenveTorManager.ReportAppLaunch("PDFConverter", "1.2.3.4", DataServicesPlatform.Evritra_LY, 100, 200, false,
                new Dictionary<string, object> { { "abGroup", "B" } });
            // Every test starts only after the launch report has been received.
            WaitFor(m => (string)m["en"] == "应用启动");
        }

        private static JObject[] WaitFor(Func<JObject, bool> match, int count = 1)
        {
            // Waits up to 100 polls of 100 ms, about 10 seconds, and returns whatever matched,
            // possibly fewer than count, so callers check the length themselves.
            for (var i = 0; i < 100 && Received.Count(match) < count; i++)
            {
                Thread.Sleep(100);
            }
            return Received.Where(match).ToArray();
        }

        /// <summary>
        /// Returns the failed uploads stored for today whose text contains the given string.
        /// </summary>
        private static string[] Stored(string text) => DBHelper.GetUploadFailStringForToday().Where(s => s.Contains(text)).ToArray();

        [Fact]
        public void LaunchIsUploadedWithCompactKeysAndEarlierEventIsDropped()
        {
            var launch = WaitFor(m => (string)m["en"] == "应用启动").Single();
            Assert.True(ZenveTorManager.Inited);
            Assert.Equal("B", (string)launch["u"]["abGroup"]);
            Assert.Equal("PDFConverter", (string)launch["a"]["ad"]);
            Assert.Equal("Evritra_LY", (string)launch["c"]);
            Assert.Equal(100, (long)launch["ep"]["first_install"]);
            // first_launch must equal the launch time the client stored in its database.
            Assert.Equal(DBHelper.GetFirstLauchTime(), (long)launch["ep"]["first_launch"]);
            Assert.DoesNotContain(Received, m => (string)m["en"] == "报告在启动前");
        }

        [Fact]
        public void CustomEventIsUploadedWithItsDerivedClick()
        {
            ZenveTorManager.TrackCustomEventReport("转换文件", "转换页", "开始转换", "成功");
            var ev = WaitFor(m => (string)m["en"] == "转换文件").Single();
            Assert.Equal("开始转换", (string)ev["ep"]["ActionType"]);
            Assert.Equal("成功", (string)ev["ep"]["Statue"]);
            // A custom event also yields a button_click message, with Location taken from the
            // second argument and Button_Click from the third.
            var click = WaitFor(m => (string)m["en"] == "button_click" && (string)m["ep"]["Location"] == "转换页").Single();
            Assert.Equal("开始转换", (string)click["ep"]["Button_Click"]);
        }

        [Fact]
        public void PurchaseIsUploadedWithContentAndSerialNoUnderTheirOwnKeys()
        {
            ZenveTorManager.ReportPurchase(PurchaseEventParamModel.PurchaseCategory.Vip, 2990, "CNY", "aio", "订单-1", true, "RegistVip", "OneYear");
            var ep = WaitFor(m => (string)m["en"] == "purchase_event").Single()["ep"];
            Assert.Equal("订单-1", (string)ep["purchase_order"]);
            Assert.Equal("OneYear", (string)ep["Purchase_Content"]);
            // SerialNo is sent as a JSON integer, not a string.
            Assert.Equal(JTokenType.Integer, ep["SerialNo"].Type);
        }

        [Fact]
        public void RefusedEventIsStoredAndResentByNextPostClientButHealthIsNot()
        {
            Fail = true;
            ZenveTorManager.ReportTracking("Health");
            ZenveTorManager.TrackCustomEventReport("被拒事件", "失败页", "点击");
            Func<JObject, bool> refused = m => (string)m["ep"]["Location"] == "失败页";
            // Both the event and its derived button_click carry Location 失败页, and each is tried
            // three times, giving six arrivals.
            var tries = WaitFor(refused, 6);
            Fail = false;
            // the store follows the third refusal; the DB is read only when no write is pending
            Thread.Sleep(1000);
            Assert.Equal(6, tries.Length);
            Assert.Equal(2, Stored("失败页").Length);
            // The refused Health report is never stored for a resend.
            Assert.Empty(Stored("\"Health\""));

            // Creating a PostClient resends the two stored messages, which brings the count to
            // eight and empties the store.
            new PostClient();
            var resent = WaitFor(refused, 8);
            Thread.Sleep(1000);
            Assert.Equal(8, resent.Length);
            Assert.Contains(resent.Skip(6), m => (string)m["en"] == "被拒事件" && (string)m["ep"]["ActionType"] == "点击");
            Assert.Empty(Stored("失败页"));
        }

        [Fact]
        public void ChangeDicKeyRenamesEachKnownKeyToItsCode()
        {
            var names = new[] { "UserID", "UserInfo", "AppInfo", "ChannelName", "DeviceInfo", "SessionID", "EventName", "EventTime", "EventParam", "GeoInfo" };
            var dic = names.ToDictionary(n => n, n => (object)n);
            dic.Add("Other", "Other");
            // Known keys are renamed to their codes by position in the two arrays; the unknown key
            // Other is left as it is.
            DataHandle.ChangeDicKey(dic);
            var codes = new[] { "id", "u", "a", "c", "d", "s", "en", "et", "ep", "g" };
            Assert.Equal(codes.Concat(new[] { "Other" }).OrderBy(k => k), dic.Keys.OrderBy(k => k));
            Assert.All(codes.Zip(names, (c, n) => (c, n)), p => Assert.Equal(p.n, dic[p.c]));
        }

        public class Settings
        {
            public bool On { get; set; }
            public bool One { get; set; }
            /// <summary>
            /// The non-default initial values show that the conversion overwrites each property.
            /// </summary>
            public bool Yes { get; set; } = true;
            public string Text { get; set; } = "x";
            public int Count { get; set; } = 7;
            public int? Size { get; set; }
            public DateTime When { get; set; } = DateTime.Now;
            public decimal? Price { get; set; }
        }

        [Fact]
        public void DicToObjectReadsOnAndOneAsTrueAndEmptyAsDefault()
        {
            // "on" and "1" read as true and "yes" as false; empty strings give the type's default,
            // 0 or DateTime.MinValue, and 0m even for the nullable decimal, while the string
            // property keeps "".
            var s = DataHandle.DicToObject<Settings>(new Dictionary<string, object>
            {
                { "On", "on" }, { "One", "1" }, { "Yes", "yes" }, { "Text", "" }, { "Count", "" }, { "Size", "5" },
                { "When", "" }, { "Price", "" }
            });
            Assert.True(s.On);
            Assert.True(s.One);
            Assert.False(s.Yes);
            Assert.Equal("", s.Text);
            Assert.Equal(0, s.Count);
            Assert.Equal(5, s.Size);
            Assert.Equal(DateTime.MinValue, s.When);
            Assert.Equal(0m, s.Price);
        }
    }
}
