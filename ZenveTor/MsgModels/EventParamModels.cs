/*
 * Event-specific payloads that fill ZenveTorParamModel.EventParam through IEventParamModel;
 * JsonProperty names, or member names where none is given, become the keys inside the uploaded
 * "ep" object. PageEventParamModel is the base of AppLaunchEventParamModel and in turn
 * PurchaseVipEventParamModel. PostClient reads PageURL, Location, ActionType and Statue from it,
 * and VipSource and PaidSucc from the VIP purchase model, to derive click events.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    public class ConvertFileEventParamModel : IEventParamModel
    {
        /// <summary>
        /// Newtonsoft.Json writes this internal field because JsonProperty opts it in; without the
        /// attribute a non-public field would be skipped.
        /// </summary>
        [JsonProperty("location")]
        internal string Location; 
        /// <summary>
        /// 上传文件Key
        /// </summary>
        [JsonProperty("uploadKey")]
        public string UploadKey { get; internal set; }
        /// <summary>
        /// 文件名称
        /// </summary>
        [JsonProperty("FileName")]
        public string FileName { get; internal set; }
        /// <summary>
        /// 类型
        /// </summary>
        public Object ConvertType { get; internal set; }
    }

    public class ActivationEventParamModel : IEventParamModel
    {
        /// <summary>
        /// 激活时间
        /// </summary>
        [JsonProperty("active_time")]
        public string ActiveTime { get; internal set; }
    }

    /// <summary>
    /// Members with a bare JsonProperty serialize under their own names, such as ActionType and
    /// Location; the attribute lets Newtonsoft.Json restore them through their internal setters
    /// when a stored message is read back.
    /// </summary>
    public class PageEventParamModel : IEventParamModel
    {
        /// <summary>
        /// url
        /// </summary>
        [JsonProperty("pageUrl")]
        public string PageURL { get; internal set; }
        /// <summary>
        /// An int here, while WinExceptionEventParamModel uses a string and WMLaunchEventParamModel
        /// a long under the same "serialNo" key.
        /// </summary>
        [JsonProperty("serialNo")]
        public int SerialNo { get; internal set; }

        /// <summary>
        /// 次数
        /// </summary>
        [JsonProperty("totalCount")]
        public long TotalCount { get; internal set; }
        /// <summary>
        /// 自定义属性
        /// </summary>
        [JsonProperty]
        public string customProperty { get; internal set; }
        /// <summary>
        /// 声明是来源 
        /// </summary>
        [JsonProperty]
        public string Source { get; internal set; }
        /// <summary>
        /// 点击行为
        /// </summary>
        [JsonProperty]
        public string ActionType { get; internal set; }
        /// <summary>
        /// 功能名称
        /// </summary>
        [JsonProperty]
        public string function_name { get; internal set; }
        /// <summary>
        /// Like?
        /// </summary>
        [JsonProperty]
        public string is_like { get; internal set; }

        /// <summary>
        /// 步骤名
        /// </summary>
        [JsonProperty]
        public string step_name { get; internal set; }
        /// <summary>
        /// 状态
        /// </summary>
        [JsonProperty]
        public string Statue { get; internal set; }

        /// <summary>
        /// A string, so the count travels as text; the bare JsonProperty writes it as
        /// "PagesNum".
        /// </summary>
        [JsonProperty]
        public string PagesNum { get; internal set; }
        /// <summary>
        /// 失败原因
        /// </summary>
        [JsonProperty]
        public string FailReason { get; internal set; }
        /// <summary>
        /// 页面名称
        /// </summary>
        [JsonProperty]
        public string Location { get; internal set; }
        /// <summary>
        /// 携带的自定义属性
        /// </summary>
        [JsonProperty]
        public Dictionary<string, string> CustomDict { get; internal set; }
        /// <summary>
        /// 点击行为
        /// </summary>
        [JsonProperty]
        public string Button_Click { get; internal set; }

        /// <summary>
        /// 态 打开软件/点击数量    ADS中的事件一致
        /// </summary>
        [JsonProperty]
        public string state { get; internal set; }
    }

    /// <summary>
    /// When sent through Post, PostPublicEvent adds a click event built from VipSource and PaidSucc
    /// unless the event name is the launch literal. Through its base classes it also carries every
    /// page field. Its public fields, like the inherited properties, are serialized and restored
    /// on deserialization.
    /// </summary>
    public class PurchaseVipEventParamModel:AppLaunchEventParamModel
    {
        public int VipVisitTimes;
        public bool IsRenewal;
        public bool PaidSucc;
        public string VipSource;
        public string PurchaseContent;
    }

 


    /// <summary>
    /// Derives from PageEventParamModel, yet PostPublicEvent compares types exactly, so no page
    /// click event is ever derived from an instance of this class.
    /// </summary>
    public class AppLaunchEventParamModel : PageEventParamModel
    {
        public int LaunchDays;
        public int LaunchTimes;
        public bool IsVip;
        public bool IsNewUser;
    }

    /// <summary>
    /// Implements IEventParamModel directly, not through PageEventParamModel, so PostPublicEvent
    /// derives no click event from it.
    /// </summary>
    public class PurchaseEventParamModel : IEventParamModel
    {
        /// <summary>
        ///  订单支付金额（按照分提交）
        /// </summary>
        [JsonProperty("purchase_amount")]
        public int PurchaseAmount { get; set; }

        /// <summary>
        /// 规格时长
        /// </summary>
        [JsonProperty("purchase_length")]
        public string PurchaseLength { get; set; }
        /// <summary>
        /// 规格的单位（周/月/年）
        /// </summary>
        [JsonProperty("purchase_unit")]
        public string PurchaseUnit { get; set; }
        /// <summary>
        /// 折扣值 10/316  0.006
        /// </summary>
        [JsonProperty("purchase_discount")]
        public double PurchaseDiscount { get; set; }

        /// <summary>
        /// 今天第X次购买
        /// </summary>
        [JsonProperty("purchase_times")]
        public int PurchaseTime { get; set; }
        /// <summary>
        /// 支付状态
        /// </summary>
        [JsonProperty("purchase_state")]
        public string PurchaseState { get; set; }
        /// <summary>
        /// 来源 RegistVip
        /// </summary>
        [JsonProperty("purchase_source")]
        public string PurchaseSource { get; set; }

        /// <summary>
        /// aio
        /// </summary>
        [JsonProperty("purchase_mode")]
        public string PurchaseMode { get; set; }
        [JsonProperty("purchase_type")]
        public string PurchaseType { get; set; }
        [JsonProperty("purchase_order")]
        public string PurchaseOrder { get; set; }
        [JsonProperty("purchase_origin_order")]
        public string PurchaseOriginOrder { get; set; }
        [JsonProperty("install_time")]
        public long InstallTime { get; set; }
        [JsonProperty("last_update_time")]
        public long LastUpdateTime { get; set; }

        /// <summary>
        /// Month  OneWeek OneYear  Day
        /// </summary>
        [JsonProperty("Purchase_Content")]
        public string PurchaseContent { get; set; }

        [JsonProperty("SerialNo")]
        public int SerialNo { get; set; }

        /// <summary>
        /// Internal setter with JsonProperty, so Newtonsoft.Json fills it when reading although
        /// code outside the assembly cannot.
        /// </summary>
        [JsonProperty("totalCount")]
        public long TotalCount { get; internal set; }

        /// <summary>
        /// No JsonProperty and an internal setter, so this and the two members below are written
        /// under their names but left at their defaults when deserialized.
        /// </summary>
        public long Days { get; internal set; }

        public string Purchased { get; internal set; }
        public string IsVip { get; internal set; }
        /// <summary>
        /// Not used by any member of this class; the values are assigned explicitly, so reordering
        /// the members does not change them.
        /// </summary>
        public enum PurchaseCategory
        {
            one_day = -1,
            one_week = 7,
            one_month = 1,
            three_month = 3,
            one_year = 12,
            permanent = 13,
            three_years = 36,
            unknow = 0,
            Vip = 2,
        }

    }

    /// <summary>
    /// Public setters on the first three members, so any caller can fill them; TotalCount is
    /// internal-set but restored through its JsonProperty key.
    /// </summary>
    public class WinExceptionEventParamModel : IEventParamModel
    {
        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("errorMsg")]
        public string ErrorMsg { get; set; }

        [JsonProperty("serialNo")]
        public string SerialNo { get; set; }

        [JsonProperty("totalCount")]
        public long TotalCount { get; internal set; }
    }

    /// <summary>
    /// 人群属性
    /// </summary>
    public class WMLaunchEventParamModel : IEventParamModel
    {
        /// <summary>
        /// 首次启动时间
        /// </summary>
        [JsonProperty("first_launch")]
        public long FirstLauch { get; internal set; }
        /// <summary>
        /// 是否为首次安装
        /// </summary>
        [JsonProperty("first_install")]
        public long FirstInstall { get; internal set; }
        /// <summary>
        /// 上次更新时间
        /// </summary>
        [JsonProperty("last_update")]
        public long LastUpdate { get; internal set; }

        /// <summary>
        /// 启动次数
        /// </summary>
        [JsonProperty("serialNo")]
        public long SerialNo { get; internal set; }
        /// <summary>
        /// 今天启动的次数
        /// </summary>  
        [JsonProperty("totalCount")]
        public long TotalCount { get; internal set; }
    }
}
