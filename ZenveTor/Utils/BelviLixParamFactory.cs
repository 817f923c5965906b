/*
 * Builds the report messages. Initialize keeps the app name, version, channel, install times, VIP
 * flag and the extra user entries (UserAngle) that PostClient merges into the uploaded user
 * section. Each message gets the user, app, channel, device (read once through WMIReader; fields
 * stay empty where WMI answers nothing), this process's session id, the event name, the Unix time
 * and its event parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZenveTor.MsgModels;

namespace ZenveTor.Utils
{
    /// <summary>
    /// Configuration lives in static fields, while the session id and cached device info belong to
    /// the instance. Replacing the instance is therefore how new install times reach the device
    /// info.
    /// </summary>
    public class BelviLixParamFactory
    {
        /// <summary>
        /// Created on first use by Instance and discarded by Initialize, so later callers get a
        /// fresh instance.
        /// </summary>
        private static BelviLixParamFactory instance;
        private static string appName;
        private static string appVersion;
        private static string channelName;
        /// <summary>
        /// The install times go into every device info built afterwards, and also into the launch
        /// and purchase parameters.
        /// </summary>
        private static long firstInstall;
        private static long lastUpdate;
        /// <summary>
        /// This flag sets UserInfo.IsVip and Type in GetModel. PostClient.Send later overwrites
        /// IsVip with ChangeVip and Type with "b" before uploading.
        /// </summary>
        private static bool isVip;

        /// <summary>
        /// Only Initialize sets this, and nothing in this class checks it. Builders called earlier
        /// produce null names, zero times and a non-VIP user.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// 额外的用户属性，上传时并入用户信息
        /// </summary>
        public static Dictionary<string, object> UserAngle { get; private set; } = new Dictionary<string, object>();

        public static BelviLixParamFactory Instance
        {
            get
            {
                // Lazily creates the instance on first access; after Initialize the next access
                // builds a new one.
                if (instance == null)
                {
                    instance = new BelviLixParamFactory();
                }
                return instance;
            }
        }

        /// <summary>
        /// Stored as 32 hex digits (GUID format "N"). Because Initialize discards the instance,
        /// each Initialize also starts a new session id.
        /// </summary>
        private readonly string sessionID = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Stays null until the first event is built, then holds the cached device info for this
        /// instance.
        /// </summary>
        private ZenveTorParamModel.DeviceInfoModel deviceInfo;

        /// <summary>
        /// Overwrites every static setting at once, so every later message uses these values.
        /// </summary>
        public static void Initialize(string appName, string appVersion, string channelName, long firstInstall, long lastUpdate, bool isVip, Dictionary<string, object> userAngle)
        {
            BelviLixParamFactory.appName = appName;
            BelviLixParamFactory.appVersion = appVersion;
            BelviLixParamFactory.channelName = channelName;
            BelviLixParamFactory.firstInstall = firstInstall;
            BelviLixParamFactory.lastUpdate = lastUpdate;
            BelviLixParamFactory.isVip = isVip;
            // A null argument becomes an empty dictionary, so Send's merge never reads a null
            // UserAngle.
            UserAngle = userAngle ?? new Dictionary<string, object>();
            // 之前建好的设备信息不含安装时间，重新建立
            instance = null;
            IsInitialized = true;
        }

        /// <summary>
        /// WMI读取失败（例如Mono下）时返回默认值
        /// </summary>
        private static T ReadWMI<T>(string wmiObjName, string wmiObjProperty)
        {
            // Any exception, such as a missing WMI class or a value of another type, is caught
            // here, so strings come back null and numbers 0.
            try
            {
                return new WMIReader().ReadByWMI<T>(@"root\cimv2", wmiObjName, wmiObjProperty);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        private ZenveTorParamModel.DeviceInfoModel GetDeviceInfo()
        {
            // The WMI queries run once per instance, on the first event after construction or
            // Initialize.
            if (this.deviceInfo == null)
            {
                // Example: readings of 1920 and 1080 give ScreenResolution "1920*1080". Failed
                // readings give "0*0".
                var width = (int)ReadWMI<uint>("Win32_VideoController", "CurrentHorizontalResolution");
                var height = (int)ReadWMI<uint>("Win32_VideoController", "CurrentVerticalResolution");
                // The one UUID serves as DeviceID and BIOSUUID, and through GetModel also as
                // UserID.
                var uuid = ReadWMI<string>("Win32_ComputerSystemProduct", "UUID");
                this.deviceInfo = new ZenveTorParamModel.DeviceInfoModel
                {
                    DeviceID = uuid,
                    BIOSUUID = uuid,
                    CpuId = ReadWMI<string>("Win32_Processor", "ProcessorId"),
                    Category = "PC",
                    OS = ReadWMI<string>("Win32_OperatingSystem", "Caption"),
                    OSVersion = ReadWMI<string>("Win32_OperatingSystem", "Version"),
                    Language = CultureInfo.CurrentUICulture.Name,
                    DeviceBrand = ReadWMI<string>("Win32_ComputerSystem", "Manufacturer"),
                    DeviceModels = ReadWMI<string>("Win32_ComputerSystem", "Model"),
                    PhysicalMemory = ReadWMI<ulong>("Win32_ComputerSystem", "TotalPhysicalMemory").ToString(),
                    ScreenWidth = width,
                    ScreenHeight = height,
                    ScreenResolution = width + "*" + height,
                    FirstInstall = firstInstall,
                    LastUpdate = lastUpdate
                };
            }
            // Every model from this instance references this same object, so changing one model's
            // device info changes them all.
            return this.deviceInfo;
        }

        /// <summary>
        /// Each call builds a new message from the static settings, the cached device info and this
        /// instance's session id.
        /// </summary>
        private ZenveTorParamModel GetModel(string eventName, IEventParamModel eventParam)
        {
            var device = GetDeviceInfo();
            // Type is "b" for VIP users and "d" otherwise. AppVersionName and AppVersionCode both
            // carry appVersion, EventTime is in whole UTC seconds, and GeoInfo stays empty.
            return new ZenveTorParamModel
            {
                UserID = device.DeviceID,
                UserInfo = new ZenveTorParamModel.UserInfoModel { IsVip = isVip, Type = isVip ? "b" : "d" },
                AppInfo = new ZenveTorParamModel.AppInfoModel { AppName = appName, AppVersionName = appVersion, AppVersionCode = appVersion, FirstActiveChannelName = channelName },
                ChannelName = channelName,
                DeviceInfo = device,
                SessionID = this.sessionID,
                EventName = eventName,
                EventTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                EventParam = eventParam,
                GeoInfo = new ZenveTorParamModel.GeoInfoModel()
            };
        }

        /// <summary>
        /// 启动事件
        /// </summary>
        public ZenveTorParamModel GetModelByLaunchEvent()
        {
            // PostPublicEvent excludes this event name when deriving purchase clicks.
            return GetModel("应用启动", new WMLaunchEventParamModel { FirstLauch = DBHelper.GetFirstLauchTime(), FirstInstall = firstInstall, LastUpdate = lastUpdate });
        }

        /// <summary>
        /// 页面访问，"Health"为心跳
        /// </summary>
        public ZenveTorParamModel GetModelByPageLoaded(string name)
        {
            // A name of "Health" makes PostClient queue the message as Health and skip the derived
            // click event.
            return GetModel("page_event", new PageEventParamModel { PageURL = name, Location = name });
        }

        public ZenveTorParamModel GetModelByCustomNewProperty(string name, string value)
        {
            // The event name is the caller's name rather than page_event, so this message is never
            // treated as Health.
            return GetModel(name, new PageEventParamModel { customProperty = value });
        }

        public ZenveTorParamModel GetVipBackPurchase(string purchaseSource, bool isVip, bool succ, string purchaseContent)
        {
            // The isVip argument goes only into the event parameters; UserInfo still takes the
            // static flag. PostPublicEvent derives a purchase click event from this message.
            return GetModel("vip_event", new PurchaseVipEventParamModel { VipSource = purchaseSource, IsVip = isVip, PaidSucc = succ, Statue = succ ? "成功" : "失败", PurchaseContent = purchaseContent });
        }

        public ZenveTorParamModel GetLoginTrack(string actionType, string statue, string failReason, string source)
        {
            // Location stays unset here, so the derived click event has a null page name and uses
            // actionType as its click name.
            return GetModel("login_event", new PageEventParamModel { ActionType = actionType, Statue = statue, FailReason = failReason, Source = source });
        }

        private PurchaseEventParamModel GetPurchaseParam(PurchaseEventParamModel.PurchaseCategory category, int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource, string purchaseContent)
        {
            // PurchaseLength holds the category's numeric value as text and PurchaseType its name.
            // For example, a member whose value is 12 gives "12".
            return new PurchaseEventParamModel
            {
                PurchaseAmount = amount,
                PurchaseLength = ((int)category).ToString(),
                PurchaseType = category.ToString(),
                PurchaseUnit = unit,
                PurchaseMode = channel,
                PurchaseOrder = orderNo,
                PurchaseState = suc ? "success" : "fail",
                PurchaseSource = purchaseSource,
                PurchaseContent = purchaseContent,
                InstallTime = firstInstall,
                LastUpdateTime = lastUpdate
            };
        }

        public ZenveTorParamModel GetModelByPurchase(PurchaseEventParamModel.PurchaseCategory category, int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource, string purchaseContent)
        {
            // Nothing here is derived as a click, because PostPublicEvent accepts only the exact
            // PurchaseVipEventParamModel type.
            return GetModel("purchase_event", GetPurchaseParam(category, amount, unit, channel, orderNo, suc, purchaseSource, purchaseContent));
        }

        /// <summary>
        /// 支付宝签约附带的统计参数，与GetModelByPurchase内容相同
        /// </summary>
        public ZenveTorParamByAliModel GetModelByPurchaseByAli(PurchaseEventParamModel.PurchaseCategory category, int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource, string purchaseContent)
        {
            // Going through GetModelByPurchase gives the same event time and session id. The
            // fields are then copied into the Ali model, with a new device object but the same
            // EventParam reference.
            var m = GetModelByPurchase(category, amount, unit, channel, orderNo, suc, purchaseSource, purchaseContent);
            var d = m.DeviceInfo;
            return new ZenveTorParamByAliModel
            {
                UserID = m.UserID,
                UserInfo = new ZenveTorParamByAliModel.UserInfoModel { IsVip = m.UserInfo.IsVip, Type = m.UserInfo.Type },
                AppInfo = new ZenveTorParamByAliModel.AppInfoModel { AppName = appName, AppVersionName = appVersion, AppVersionCode = appVersion, FirstActiveChannelName = channelName },
                ChannelName = m.ChannelName,
                DeviceInfo = new ZenveTorParamByAliModel.DeviceInfoModel
                {
                    DeviceID = d.DeviceID, BIOSUUID = d.BIOSUUID, CpuId = d.CpuId, Category = d.Category, OS = d.OS, OSVersion = d.OSVersion,
                    Language = d.Language, DeviceBrand = d.DeviceBrand, DeviceModels = d.DeviceModels, PhysicalMemory = d.PhysicalMemory,
                    ScreenWidth = d.ScreenWidth, ScreenHeight = d.ScreenHeight, ScreenResolution = d.ScreenResolution, FirstInstall = d.FirstInstall, LastUpdate = d.LastUpdate
                },
                SessionID = m.SessionID,
                EventName = m.EventName,
                EventTime = m.EventTime,
                EventParam = m.EventParam,
                GeoInfo = new ZenveTorParamByAliModel.GeoInfoModel()
            };
        }

        public ZenveTorParamModel GetSpecialCustomEventLoaded(string eventName, string name)
        {
            // Location alone is set, so a derived click has a null click name.
            return GetModel(eventName, new PageEventParamModel { Location = name });
        }

        public ZenveTorParamModel GetModelByVipEventProperty(string eventName, string actionType, int launchDays, int launchTimes, bool isRenewal, bool paidSucc, bool isVip, string vipSource, string purchaseContent)
        {
            // The flags land only in the event parameters. Because this is a
            // PurchaseVipEventParamModel, it also yields a derived purchase click unless eventName
            // is the launch name.
            return GetModel(eventName, new PurchaseVipEventParamModel { ActionType = actionType, LaunchDays = launchDays, LaunchTimes = launchTimes, IsRenewal = isRenewal, PaidSucc = paidSucc, IsVip = isVip, VipSource = vipSource, PurchaseContent = purchaseContent });
        }

        public ZenveTorParamModel GetModelByLaunchEventProperty(string eventName, int launchDays, int launchTimes, bool isVip)
        {
            // AppLaunchEventParamModel fails PostPublicEvent's exact type checks, so no click
            // event is derived.
            return GetModel(eventName, new AppLaunchEventParamModel { LaunchDays = launchDays, LaunchTimes = launchTimes, IsVip = isVip });
        }

        public ZenveTorParamModel GetModelByNewCustomEventProperty(string eventName, string location, string actionType, string eventStatus, string failReason)
        {
            return GetModel(eventName, new PageEventParamModel { Location = location, ActionType = actionType, Statue = eventStatus, FailReason = failReason });
        }

        public ZenveTorParamModel ActivationReoprtProperty(long activationTime)
        {
            // The activation time is sent as its decimal text.
            return GetModel("activation_event", new ActivationEventParamModel { ActiveTime = activationTime.ToString() });
        }

        public ZenveTorParamModel GetTransCompletReoprtProperty(string eventName, string stepName)
        {
            return GetModel(eventName, new PageEventParamModel { step_name = stepName });
        }

        public ZenveTorParamModel GetTransCustomReoprtProperty(string eventName, string funcName)
        {
            return GetModel(eventName, new PageEventParamModel { function_name = funcName });
        }

        public ZenveTorParamModel GetModelByException(Exception exception)
        {
            // ErrorMsg holds the full exception text, including the stack trace.
            return GetModel("exception_event", new WinExceptionEventParamModel { Source = exception.Source, ErrorMsg = exception.ToString() });
        }

        /// <summary>
        /// 由页面事件派生的点击事件
        /// </summary>
        public ZenveTorParamModel GetButton_Click_CustomEventProperty(string pageName, string clickName, string statue)
        {
            // The name button_click is never Health, and PostPublicEvent sends this through
            // FunctionSendPost, so it cannot spawn further events.
            return GetModel("button_click", new PageEventParamModel { Location = pageName, Button_Click = clickName, Statue = statue });
        }
    }
}
