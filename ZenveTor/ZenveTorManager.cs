/*
 * Public static entry point that turns app activity into report models through
 * BelviLixParamFactory and hands each one to PostClient.Instance.Post. ReportAppLaunch must run
 * first. It initializes the factory, posts the launch event, starts an endless heartbeat loop and
 * sets Inited. Most other reports return silently while BelviLixParamFactory.IsInitialized is
 * false, though several skip that check. Only the launch post passes false as Post's second
 * argument; every other report passes true. Some methods catch exceptions and route them into
 * ReportException.
 */
using CommonLibrary.Enums;
using ZenveTor.MsgModels;
using ZenveTor.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenveTor
{
	public static class ZenveTorManager
	{
        /// <summary>
        /// Becomes true only after the launch post and the heartbeat start both succeed; any
        /// exception before that leaves it false.
        /// </summary>
        public static bool Inited { get; set; }
        public static Action<Exception> ExceptionAction { get; set; }

        /// <summary>
        /// 启动时上报。
        /// </summary>
        /// <param name="appName">App名称</param>
        /// <param name="appVersion">程序版本号。1.0.0.0格式</param>
        /// <param name="channelName">渠道包标识</param>
        /// <param name="firstInstall">安装时间</param>
        /// <param name="lastUpdate">涉及方法启动时间</param>
        /// <param name="isVip">是否VIP</param>
        public static void ReportAppLaunch(string appName, string appVersion, DataServicesPlatform channelName, long firstInstall, long lastUpdate, bool isVip, Dictionary<string, object> userAngle)
        {
            try
            {
                // Must come before GetModelByLaunchEvent and every other report, since those read
                // the factory state set here; the channel enum is sent as its name via ToString.
                BelviLixParamFactory.Initialize(appName, appVersion, channelName.ToString(), firstInstall, lastUpdate, isVip, userAngle);
                var param = BelviLixParamFactory.Instance.GetModelByLaunchEvent();
                PostClient.Instance.Post(param, false);

                // Heartbeat loop that posts a "Health" page view with a delay growing about 10%
                // per tick, clamped so no wait crosses Beijing midnight and restarted each new
                // day.
                var task = new Task(async () =>
                {
                    // Beijing calendar day the current backoff sequence belongs to; comparing
                    // against it detects the day change.
                    DateTime currentDay = EnvironmentHelper.GetBeijingTimeNow.Date;
                    float growth = 1.1f;
                    int exponent = 1;

                    while (true)
                    {
                        ReportTracking("Health");
                        // exponent is incremented before use, so the waits are 1.1^2*1000 = 1210 ms,
                        // then 1331, then 1464 and so on; the cast truncates the fraction.
                        Int32 delay = (Int32)(Math.Pow(growth, ++exponent) * 1000);//单位ms
                        DateTime nextTick = EnvironmentHelper.GetBeijingTimeNow.AddMilliseconds(delay);
                        // If the next tick would land on a later Beijing day, the wait is cut to
                        // end at midnight, so a heartbeat fires at the start of each day.
                        if (nextTick.Date > currentDay)
                        {
                            // Abs keeps the delay non-negative if the clock has already passed
                            // midnight between the two readings.
                            delay = (Int32)(Math.Abs((currentDay.AddDays(1) - EnvironmentHelper.GetBeijingTimeNow).TotalMilliseconds));
                        }
                        await Task.Delay(delay);

                        // After waking on a new day, the marker moves forward and exponent returns to
                        // 1, so the next wait is again 1210 ms.
                        if (EnvironmentHelper.GetBeijingTimeNow.Date > currentDay)
                        {
                            currentDay = EnvironmentHelper.GetBeijingTimeNow.Date;
                            exponent = 1;
                        }
                    }
                },TaskCreationOptions.LongRunning);
                task.Start();
                
                Inited = true;
            }
            catch (Exception e)
            {
                // If Initialize itself threw, ReportException posts nothing because the factory is
                // not initialized.
                ReportException(e);
            }
        }
        /// <summary>
        /// 统计页面访问
        /// </summary>
        /// <param name="name">页面名称</param>
        public static void ReportTracking(string name)
        {
            try
            {
                if (!BelviLixParamFactory.IsInitialized)
                    return;

                var param = BelviLixParamFactory.Instance.GetModelByPageLoaded(name);
                PostClient.Instance.Post(param, true);
            }
            catch (Exception e)
            {
                ReportException(e);
            }
        }
        /// <summary>
        /// 自定义属性上报（最大50个属性）
        /// </summary>
        public static void ReportyCustomPropertyTracking(string name, string value)
        {

            // No try/catch here, unlike ReportTracking, so exceptions from the factory or Post
            // reach the caller.
            if (!BelviLixParamFactory.IsInitialized)
                return;
            var param = BelviLixParamFactory.Instance.GetModelByCustomNewProperty(name, value);
            PostClient.Instance.Post(param, true);

        }
        /// <summary>
        /// 自定义事件（不定个数属性）
        /// </summary>
        public static void ReportyParamesTracking(string name, string Purchased, string Source)
        {
        }
  
        public static void ReportEnterVip(string purchaseSource,bool IsVip,bool succ, string purchaseContent)
        {
            // Only null is replaced with the fixed default source label, not an empty string; this
            // happens before the initialization check, and an empty purchaseContent then falls
            // back to the source.
            if (purchaseSource == null)
                purchaseSource = "直接购买";
            if (!BelviLixParamFactory.IsInitialized)
                return;
            if (String.IsNullOrEmpty(purchaseContent))
                purchaseContent = purchaseSource;
            var param = BelviLixParamFactory.Instance.GetVipBackPurchase(purchaseSource,IsVip,succ, purchaseContent);
            PostClient.Instance.Post(param, true);
        }
        public static void ReportLoginTrack(string ActionType, string Statue, string FailReason,string Source)
        {

            if (!BelviLixParamFactory.IsInitialized)
                return;
            var param = BelviLixParamFactory.Instance.GetLoginTrack(ActionType, Statue, FailReason, Source);
            PostClient.Instance.Post(param, true);
        }

        /// <summary>
        /// 购买统计
        /// </summary>
        /// <param name="category">购买类别</param>
        /// <param name="amount">金额</param>
        /// <param name="unit">币种</param>
        /// <param name="channel">渠道</param>
        /// <param name="orderNo">订单号</param>
        /// <param name="suc">成功或失败</param>
        /// <param name="purchaseSource">购买来源/入口/源头</param>
        /// <param name="purchaseContent">购买内容</param>
        public static void ReportPurchase(PurchaseEventParamModel.PurchaseCategory category, int amount, string unit, string channel, string orderNo, bool suc, string purchaseSource, string purchaseContent = "")
        {
            // Same null-only default as ReportEnterVip; purchaseContent is passed through
            // unchanged, with an empty default.
            if (purchaseSource == null)
            {
                purchaseSource = "直接购买";
            }

            if (!BelviLixParamFactory.IsInitialized)
            {
                return;
            }

            var param = BelviLixParamFactory.Instance.GetModelByPurchase(category, amount, unit, channel, orderNo, suc, purchaseSource, purchaseContent);
            PostClient.Instance.Post(param, true);
        }


        //20191216协助需求 公司业务系统
        public static void SpecialCustomEventTrack(string eventName,string name)
        {
            // Both name and eventName must be non-empty for anything to be posted; name is checked
            // before initialization and eventName after it.
            if (String.IsNullOrEmpty(name))
                return;
            if (!BelviLixParamFactory.IsInitialized)
                return;
            if (!string.IsNullOrEmpty(eventName))
            {
                var param = BelviLixParamFactory.Instance.GetSpecialCustomEventLoaded(eventName, name);
                PostClient.Instance.Post(param, true);
            }
                
        }

        /// <summary>
        /// VIP生命周期事件
        /// </summary>
        public static void TrackVipVisitEventReport(string eventName, string actionType, int launchDays, int launchTimes, bool isRenewal, bool paidSucc, bool isVip ,string purchaseContent, string vipSource = "")
        {
            // Makes no IsInitialized check and has no try/catch. vipSource gets the default label
            // when empty, and purchaseContent then falls back to it, so neither is empty when
            // passed on.
            if (string.IsNullOrEmpty(eventName)) return;
            if (string.IsNullOrEmpty(actionType)) return;
            if (string.IsNullOrEmpty(vipSource))  vipSource = "直接购买";
            if (String.IsNullOrEmpty(purchaseContent))
                purchaseContent = vipSource;
            var param = BelviLixParamFactory.Instance.GetModelByVipEventProperty(eventName, actionType, launchDays, launchTimes, isRenewal, paidSucc, isVip, vipSource,purchaseContent);
            PostClient.Instance.Post(param, true);
        }

        /// <summary>
        /// app M和N次访问
        /// </summary>
        public static void TrackAppLaunchEventReport(string eventName, int launchDays, int launchTimes, bool isVip)
        {
            try
            {
                if (string.IsNullOrEmpty(eventName)) return;
                // Calls the factory without checking IsInitialized; any exception is sent to
                // ReportException.
                var param = BelviLixParamFactory.Instance.GetModelByLaunchEventProperty(eventName, launchDays, launchTimes, isVip);
                PostClient.Instance.Post(param, true);
            }
            catch (Exception e)
            {
                 ReportException(e);
            }
         
        }

        /// <summary>
        /// 通用自定义事件统计
        /// </summary>
        public static void TrackCustomEventReport(string eventName, string Location,string ActionType,string EventStatus="", string FailReason="")
        {
            if (string.IsNullOrEmpty(eventName)) return;
            // Null or empty Location and ActionType become ""; EventStatus and FailReason are
            // passed exactly as given, including null.
            if (string.IsNullOrEmpty(Location))  Location = "";
            if (string.IsNullOrEmpty(ActionType)) ActionType = "";
            if (!BelviLixParamFactory.IsInitialized)
                return;
            var param = BelviLixParamFactory.Instance.GetModelByNewCustomEventProperty(eventName, Location, ActionType, EventStatus,FailReason);
            PostClient.Instance.Post(param, true);
        }

        public static void ActivationReoprt(long activationTime)
        {
            try
            {
                // Calls the factory without checking IsInitialized; exceptions go to
                // ReportException.
                var param = BelviLixParamFactory.Instance.ActivationReoprtProperty(activationTime);
                PostClient.Instance.Post(param, true);
            }
            catch (Exception e)
            {
                ReportException(e);
            }

        }
        //20200423 临时添加多步转化统计
        public static void TransCompletStepReoprt(string eventName, string stepName)
        {
            // Neither checks initialization nor catches exceptions, so failures reach the caller.
            var param = BelviLixParamFactory.Instance.GetTransCompletReoprtProperty(eventName, stepName);
            PostClient.Instance.Post(param, true);
        }
        //20200430 历史事件的补丁，多步转化测试结果
        public static void GetTransCustomReoprtProperty(string eventName,string funcName)
        {
            var param = BelviLixParamFactory.Instance.GetTransCustomReoprtProperty(eventName, funcName);
            PostClient.Instance.Post(param, true);
        }


        //20201020 针对轻办公需求，测试组对产品上传问题的补充
        public static void UserFeedbackCollectionForLightUseDataUpload(string func_name,string satisfiable="无")
        {
            // Null or whitespace satisfiable is reset to its default. The report is a generic
            // custom event with a fixed event name and location, func_name as the action type and
            // satisfiable as the status.
            if (string.IsNullOrWhiteSpace(satisfiable)) satisfiable = "无";
            var eventName = "新用户意见反馈";
            var param = BelviLixParamFactory.Instance.GetModelByNewCustomEventProperty(eventName, "关闭", func_name, satisfiable, "");
            PostClient.Instance.Post(param, true);

        }


        /// <summary>
        /// Exceptions arising before initialization are dropped. An exception thrown here
        /// propagates, including out of the catch blocks above that call it.
        /// </summary>
        public static void ReportException(Exception exception)
        {
            if (!BelviLixParamFactory.IsInitialized)
                return;

            var param = BelviLixParamFactory.Instance.GetModelByException(exception);
            PostClient.Instance.Post(param, true);              
        }
                
        

        /// <summary>
        /// 促销统计事件，参照测试组需求
        /// </summary>
        /// <param name="activityType">活动类别：目前两种，春促（传 "春促"），双11（传"双11"）</param>
        public static void PromotionPageRepor(string activityType)
        {
            var eventName = "促销活动页面";
            // activityType is sent in the location slot, with a fixed action label and empty
            // status and fail reason.
            var param = BelviLixParamFactory.Instance.GetModelByNewCustomEventProperty(eventName, activityType, "打开","","");
            PostClient.Instance.Post(param, true);
        }


    
	}
}
