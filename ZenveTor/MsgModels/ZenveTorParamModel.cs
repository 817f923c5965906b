/*
 * Defines the event message that PostClient queues, stores as JSON and uploads. One event carries
 * its user, app, device, session and geo sections, and its event-specific data sits behind
 * IEventParamModel. In ZenveTorParamModel every member carries a short JsonProperty key, and those
 * keys, not the property names, form the stored and uploaded JSON. ZenveTorParamByAliModel has the
 * same shape with its own nested types but, apart from two keys, no JsonProperty names. The nested
 * types of the two classes are distinct and do not convert into each other.
 */
using System;
using System.Timers;
using Newtonsoft.Json;

namespace ZenveTor.MsgModels
{
    /// <summary>
    /// Newtonsoft.Json uses a non-public setter when the property carries JsonProperty, so the
    /// internal-set members below are still filled when a stored message is read back; get-only
    /// members cannot be.
    /// </summary>
    [JsonObject]

    public class ZenveTorParamModel
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        [JsonProperty("id")]
        public string UserID { get; internal set; }


        /// <summary>
        /// 用户信息
        /// </summary>
        [JsonProperty("u")]
        public UserInfoModel UserInfo { get; set; }
        /// <summary>
        /// 本应用信息
        /// </summary>
        [JsonProperty("a")]
        public AppInfoModel AppInfo { get; internal set; }
        /// <summary>
        /// 登陆渠道
        /// </summary>
        [JsonProperty("c")]
        public string ChannelName { get; set; }
        /// <summary>
        /// 设备信息
        /// </summary>
        [JsonProperty("d")]
        public DeviceInfoModel DeviceInfo { get; internal set; }
        /// <summary>
        /// 会话id
        /// </summary>
        [JsonProperty("s")]
        public string SessionID { get; internal set; }
        /// <summary>
        /// 事件名称
        /// </summary>
        [JsonProperty("en")]
        public string EventName { get; internal set; }
        /// <summary>
        /// 事件Unix时间戳
        /// </summary>
        [JsonProperty("et")]
        public long EventTime { get; internal set; }

        /// <summary>
        /// 事件属性
        /// </summary>
        [JsonProperty("ep", TypeNameHandling = TypeNameHandling.Auto)]
        public IEventParamModel EventParam { get; set; }

        /// <summary>
        /// 获得上报用户地理位置的权限
        /// </summary>
        [JsonProperty("g")]
        public GeoInfoModel GeoInfo { get; internal set; }

        /// <summary>
        /// Send overwrites IsVip with PostClient.ChangeVip and Type with "b" before every upload,
        /// so values set here for those two never reach the server. LoginID and VIPDuration have no
        /// setter and the class has no constructor, so they stay null unless set by reflection;
        /// they serialize as null and cannot be filled on reading.
        /// </summary>
        public class UserInfoModel
        {
            /// <summary>
            /// 登陆账号
            /// </summary>
            [JsonProperty("id")]
            public string LoginID { get; }
            /// <summary>
            /// 用户IP
            /// </summary>
            [JsonProperty("ip")]
            public string UserIP { get; set; }

            /// <summary>
            /// 会员时长
            /// </summary>
            [JsonProperty("vd")]
            public string VIPDuration { get; }
            /// <summary>
            /// 当前会员功能列表
            /// </summary>
            [JsonProperty("vf")]
            public string VIPFunctions { get; set; }
            /// <summary>
            /// 是VIP
            /// </summary>
            [JsonProperty("v")]
            public bool IsVip { get; set; }
            /// <summary>
            /// 免费用户d/vip用户b
            /// </summary>
            [JsonProperty("type")]
            public string Type { get; set; }
        }

        /// <summary>
        /// Keys are local to this nested object, so "g" here does not clash with the message-level
        /// "g" of GeoInfo.
        /// </summary>
        public class AppInfoModel
        {
            /// <summary>
            /// 应用程序名称
            /// </summary>
            [JsonProperty("ad")]
            public string AppName { get; set; }
            /// <summary>
            /// 应用程序版本名
            /// </summary>
            [JsonProperty("av")]
            public string AppVersionName { get; set; }

            /// <summary>
            /// 应用程序版本号
            /// </summary>
            [JsonProperty("vc")]
            public string AppVersionCode { get; set; }
            /// <summary>
            /// 安装来源
            /// </summary>
            [JsonProperty("ns")]
            public string InstallSource { get; set; }
            /// <summary>
            /// 首次启动渠道
            /// </summary>
            [JsonProperty("fa")]
            public string FirstActiveChannelName { get; set; }

            /// <summary>
            /// 是否为正版
            /// </summary>
            [JsonProperty("g")]
            public bool IsGenuine { get; set; }

            /// <summary>
            /// 签名
            /// </summary>
            [JsonProperty("sm")]
            public string SignMd5 { get; set; }
        }

        /// <summary>
        /// Setters are internal, so only this assembly, and Newtonsoft.Json through the
        /// JsonProperty keys, can fill these members.
        /// </summary>
        public class DeviceInfoModel
        {
            /// <summary>
            /// 设备ID
            /// </summary>
            [JsonProperty("d")]
            public string DeviceID { get; internal set; }
            /// <summary>
            /// OAID
            /// </summary>
            [JsonProperty("o")]
            public string OAID { get; internal set; }

            /// <summary>
            /// UDID
            /// </summary>
            [JsonProperty("w")]
            public string WMDeviceID { get; internal set; }

            /// <summary>
            /// 设备类别
            /// </summary>
            [JsonProperty("c")]
            public string Category { get; internal set; }
            /// <summary>
            /// 操作系统类别
            /// </summary>
            [JsonProperty("os")]
            public string OS { get; internal set; }
            /// <summary>
            /// 操作系统版本
            /// </summary>
            [JsonProperty("ov")]
            public string OSVersion { get; internal set; }

            /// <summary>
            /// 语言
            /// </summary>
            [JsonProperty("lg")]
            public string Language { get; internal set; }
            /// <summary>
            /// 设备品牌
            /// </summary>
            [JsonProperty("db")]
            public string DeviceBrand { get; internal set; }
            /// <summary>
            /// 设备型号
            /// </summary>
            [JsonProperty("dm")]
            public string DeviceModels { get; internal set; }
            /// <summary>
            /// 物理内存
            /// </summary>
            [JsonProperty("pm")]
            public string PhysicalMemory { get; internal set; }
            /// <summary>
            /// 屏幕高度（像素）
            /// </summary>
            [JsonProperty("sh")]
            public int ScreenHeight { get; internal set; }
            /// <summary>
            /// 屏幕宽度（像素）
            /// </summary>
            [JsonProperty("sw")]
            public int ScreenWidth { get; internal set; }
            /// <summary>
            /// Key "s" is scoped to this nested object, so it does not collide with the
            /// message-level "s" of SessionID.
            /// </summary>
            [JsonProperty("s")]
            public string ScreenResolution { get; internal set; }

            /// <summary>
            /// A long, so an unset value serializes as 0, not null.
            /// </summary>
            [JsonProperty("fi")]
            public long FirstInstall { get; internal set; }

            /// <summary>
            /// Key "lu" also appears in GeoInfoModel for Latitude; the two never meet because they
            /// sit in different nested objects.
            /// </summary>
            [JsonProperty("lu")]
            public long LastUpdate { get; internal set; }
            /// <summary>
            /// BIOS的UUID
            /// </summary>
            [JsonProperty("biosUuid")]
            public string BIOSUUID { get; internal set; }

            /// <summary>
            /// CPU的ID
            /// </summary>
            [JsonProperty("cpuId")]
            public string CpuId { get; internal set; }

            /// <summary>
            /// 系统注册表镜像版本
            /// </summary>
            [JsonProperty("machineGuid")]
            public string MachineGUID { get; internal set; }
        }

        /// <summary>
        /// Every member is a string with an internal setter, so coordinates travel as text and an
        /// unset field serializes as null; Newtonsoft.Json still fills them from stored JSON
        /// through their keys.
        /// </summary>
        public class GeoInfoModel
        {
            /// <summary>
            /// 运营商
            /// </summary>
            [JsonProperty("z")]
            public string Zone { get; internal set; }
            /// <summary>
            /// 国家
            /// </summary>
            [JsonProperty("c")]
            public string Country { get; internal set; }
            /// <summary>
            /// 省份
            /// </summary>
            [JsonProperty("p")]
            public string Provice { get; internal set; }


            /// <summary>
            /// city名称
            /// </summary>
            [JsonProperty("cy")]
            public string City { get; internal set; }

            /// <summary>
            /// 街道
            /// </summary>
            [JsonProperty("s")]
            public string Street { get; internal set; }
            /// <summary>
            /// 经度
            /// </summary>
            [JsonProperty("lt")]
            public string Longitude { get; internal set; }
            /// <summary>
            /// 纬度
            /// </summary>
            [JsonProperty("lu")]
            public string Latitude { get; internal set; }
        }
    }
    /// <summary>
    /// Serializes under full property names. Most members have internal setters without
    /// JsonProperty, so Newtonsoft.Json skips them when reading JSON back. Only UserInfo,
    /// ChannelName and EventParam, which have public setters, survive a round trip.
    /// </summary>
    [JsonObject]
    public class ZenveTorParamByAliModel
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; internal set; }


        /// <summary>
        /// 用户信息
        /// </summary>
        public UserInfoModel UserInfo { get; set; }
        /// <summary>
        /// 本应用信息
        /// </summary>
        public AppInfoModel AppInfo { get; internal set; }
        /// <summary>
        /// 登陆渠道
        /// </summary>
        public string ChannelName { get; set; }
        /// <summary>
        /// 设备信息
        /// </summary>
        public DeviceInfoModel DeviceInfo { get; internal set; }
        /// <summary>
        /// 会话id
        /// </summary>
        public string SessionID { get; internal set; }
        /// <summary>
        /// 事件名称
        /// </summary>
        public string EventName { get; internal set; }
        /// <summary>
        /// 事件Unix时间戳
        /// </summary>
        public long EventTime { get; internal set; }

        /// <summary>
        /// 事件属性
        /// </summary>
        public IEventParamModel EventParam { get; set; }

        /// <summary>
        /// 获得上报用户地理位置的权限
        /// </summary>
        public GeoInfoModel GeoInfo { get; internal set; }

        /// <summary>
        /// Only LoginID and VIPDuration keep short keys; both are get-only with no constructor, so
        /// they stay null, while the other members serialize under names such as UserIP and IsVip.
        /// </summary>
        public class UserInfoModel
        {
            /// <summary>
            /// 登陆账号
            /// </summary>
            [JsonProperty("id")]
            public string LoginID { get; }
            /// <summary>
            /// 用户IP
            /// </summary>
            public string UserIP { get; set; }

            /// <summary>
            /// 会员时长
            /// </summary>
            [JsonProperty("vd")]
            public string VIPDuration { get; }
            /// <summary>
            /// 当前会员功能列表
            /// </summary>
            public string VIPFunctions { get; set; }
            /// <summary>
            /// 是VIP
            /// </summary>
            public bool IsVip { get; set; }
            /// <summary>
            /// 免费用户d/vip用户b
            /// </summary>
            public string Type { get; set; }
        }

        /// <summary>
        /// Same fields as ZenveTorParamModel.AppInfoModel but a separate type, so values must be
        /// copied member by member between the two; keys are the property names.
        /// </summary>
        public class AppInfoModel
        {
            /// <summary>
            /// 应用程序名称
            /// </summary>
            public string AppName { get; set; }
            /// <summary>
            /// 应用程序版本名
            /// </summary>
            public string AppVersionName { get; set; }

            /// <summary>
            /// 应用程序版本号
            /// </summary>
            public string AppVersionCode { get; set; }
            /// <summary>
            /// 安装来源
            /// </summary>
            public string InstallSource { get; set; }
            /// <summary>
            /// 首次启动渠道
            /// </summary>
            public string FirstActiveChannelName { get; set; }

            /// <summary>
            /// 是否为正版
            /// </summary>
            public bool IsGenuine { get; set; }

            /// <summary>
            /// 签名
            /// </summary>
            public string SignMd5 { get; set; }
        }

        /// <summary>
        /// Internal setters and no JsonProperty attributes: code outside this assembly cannot set
        /// these, and Newtonsoft.Json leaves them at their defaults when deserializing.
        /// </summary>
        public class DeviceInfoModel
        {
            /// <summary>
            /// 设备ID
            /// </summary>
            public string DeviceID { get; internal set; }
            /// <summary>
            /// OAID
            /// </summary>
            public string OAID { get; internal set; }

            /// <summary>
            /// UDID
            /// </summary>
            public string WMDeviceID { get; internal set; }

            /// <summary>
            /// 设备类别
            /// </summary>
            public string Category { get; internal set; }
            /// <summary>
            /// 操作系统类别
            /// </summary>
            public string OS { get; internal set; }
            /// <summary>
            /// 操作系统版本
            /// </summary>
            public string OSVersion { get; internal set; }

            /// <summary>
            /// 语言
            /// </summary>
            public string Language { get; internal set; }
            /// <summary>
            /// 设备品牌
            /// </summary>
            public string DeviceBrand { get; internal set; }
            /// <summary>
            /// 设备型号
            /// </summary>
            public string DeviceModels { get; internal set; }
            /// <summary>
            /// 物理内存
            /// </summary>
            public string PhysicalMemory { get; internal set; }
            /// <summary>
            /// 屏幕高度（像素）
            /// </summary>
            public int ScreenHeight { get; internal set; }
            /// <summary>
            /// 屏幕宽度（像素）
            /// </summary>
            public int ScreenWidth { get; internal set; }
            /// <summary>
            /// Written as "ScreenResolution", whereas the ZenveTorParamModel counterpart uses "s".
            /// </summary>
            public string ScreenResolution { get; internal set; }

            /// <summary>
            /// A long, so an unset time serializes as 0 rather than null.
            /// </summary>
            public long FirstInstall { get; internal set; }

            public long LastUpdate { get; internal set; }
            /// <summary>
            /// BIOS的UUID
            /// </summary>
            public string BIOSUUID { get; internal set; }

            /// <summary>
            /// CPU的ID
            /// </summary>
            public string CpuId { get; internal set; }

            /// <summary>
            /// 系统注册表镜像版本
            /// </summary>
            public string MachineGUID { get; internal set; }
        }

        /// <summary>
        /// All strings like its ZenveTorParamModel counterpart, but written under full names such as
        /// Longitude and Latitude, and not restored on deserialization because the setters are
        /// internal and unattributed.
        /// </summary>
        public class GeoInfoModel
        {
            /// <summary>
            /// 运营商
            /// </summary>
            public string Zone { get; internal set; }
            /// <summary>
            /// 国家
            /// </summary>
            public string Country { get; internal set; }
            /// <summary>
            /// 省份
            /// </summary>
            public string Provice { get; internal set; }

            /// <summary>
            /// city名称
            /// </summary>
            public string City { get; internal set; }

            /// <summary>
            /// 街道
            /// </summary>
            public string Street { get; internal set; }
            /// <summary>
            /// 经度
            /// </summary>
            public string Longitude { get; internal set; }
            /// <summary>
            /// 纬度
            /// </summary>
            public string Latitude { get; internal set; }
        }
    }
}
