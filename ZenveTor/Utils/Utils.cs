/*
 * Events given to Post or FunctionSendPost are queued with a kind under lockObj, and autoReset is
 * signaled. The constructor's background thread drains the queue and runs each message on a pool
 * task that calls Send up to three times. Send stamps the VIP flag and flattens the model into a
 * dictionary merged with extra user entries. It then overwrites the local report file and posts
 * the gzipped JSON. Messages restored from storage at construction are queued as ReSend ahead of
 * new ones. The static Utils and the WMIReader class supply folder, file, access-rule and
 * hardware-query helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Security.AccessControl;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using LiteDB;
using ZenveTor.MsgModels;
using RestSharp;
using Newtonsoft.Json;

using Method = RestSharp.Method;
using System.Net;
using System.Collections;

namespace ZenveTor.Utils
{

    public class PostClient
    {
        /// <summary>
        /// Guards msgQueue: every Enqueue and the single Dequeue in PostJsonString run inside it,
        /// because Queue&lt;T&gt; is not synchronized and is touched by caller threads and the
        /// worker.
        /// </summary>
        private object lockObj = new object();
        public Action<string, string, long> SendMsgReport;
        public const string currentReports = @"ReportLocation.json";
        public const string currentReportsFoderName = "ReportLocation";

        /// <summary>
        /// Starts signaled, so the worker's first wait returns at once; extra Sets while nobody
        /// waits collapse into one, which is harmless because the worker re-checks the queue on
        /// every pass and only waits once it is empty.
        /// </summary>
        private AutoResetEvent autoReset = new AutoResetEvent(true);

        private Queue<Tuple<MsgKind, ZenveTorParamModel>> msgQueue = new Queue<Tuple<MsgKind, ZenveTorParamModel>>();


        private const string url = @"https://warehouse.example";
        private const string url1 = @"http://203.0.113.37";
        private const string api = @"/api/log/gzip/receive";

        /// <summary>
        /// Created lazily by Instance; the constructor is public too, and every PostClient starts
        /// its own worker thread and queue.
        /// </summary>
        private static PostClient instance;

        /// <summary>
        /// Send copies this into UserInfo.IsVip of every message it posts, replacing the model's
        /// own value; ChangeUserInfoVip sets it from the "TrackVip" messenger token.
        /// </summary>
        public bool ChangeVip { get; set; }

        public static PostClient Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PostClient();
                }
                return instance;
            }
        }

        private System.Threading.Thread postThread;

        /// <summary>
        /// Chooses the bookkeeping after the attempts: a failed FirstSend is stored, a successful
        /// ReSend is handed for deletion, and Health is neither stored nor deleted, so a failing
        /// health message is dropped.
        /// </summary>
        public enum MsgKind
        {
            ReSend,
            FirstSend,
            Health,
        }

        /// <summary>
        /// Runs forever on postThread, taking one message per pass under lockObj. With a message it
        /// starts a pool task and loops straight back without waiting, so several uploads can run
        /// at once and finish out of order; with an empty queue it blocks on autoReset.
        /// </summary>
        private void PostJsonString()
        {
            while (true)
            {


                ZenveTorParamModel sendMsg = null;
                MsgKind msgKind = MsgKind.FirstSend;
                lock (lockObj)
                {
                    if (msgQueue.Count > 0)
                    {
                        var q = msgQueue.Dequeue();
                        sendMsg = q.Item2;
                        msgKind = q.Item1;
                    }
                }
                if (sendMsg != null)
                {
                    // sendMsg and msgKind are declared inside the loop body, so each task captures
                    // its own pair, not values overwritten by the next pass.
                    Task.Run(() =>
                    {
                        var success = false;
                        // At most three attempts, back to back with no delay; Send returns false
                        // instead of throwing, so this ends on the first success or the third
                        // failure.
                        for (var i = 0; i < 3; i++)
                        {
                            success = Send(sendMsg);
                            if (success)
                            {
                                break;
                            }
                        }
                        if (success && msgKind == MsgKind.ReSend)
                        {
                            DBHelper.DeleteUploadFailString(JsonConvert.SerializeObject(sendMsg));
                        }
                        // Only first sends are stored on failure; a resend that fails again is
                        // left as it was.
                        if (!success && msgKind == MsgKind.FirstSend)
                        {
                            //发送失败，记录
                            DBHelper.SetUploadFailString(JsonConvert.SerializeObject(sendMsg));
                        }

                    });
                }
                else
                {
                    autoReset.WaitOne();
                }


            }
        }


        /// <summary>
        /// Returns true only when the request completes with HTTP 200, RestSharp marks it
        /// successful and no error message is set; any other outcome, including a thrown exception,
        /// goes to ZenveTorManager.ExceptionAction and yields false.
        /// </summary>
        private bool Send(ZenveTorParamModel msg)
        {
            var result = false;
            try
            {
                // A message without UserInfo is never posted but counts as a failure, so the
                // worker still makes three attempts and stores it if it was a first send.
                if (msg.UserInfo == null)
                {
                    return false;
                }
                // Writes onto the queued model itself, so every retry and the later serialization
                // for storage carry these values; Type is always "b" here.
                msg.UserInfo.IsVip = ChangeVip;
                msg.UserInfo.Type = "b";
                // ZENVETOR_URL（环境变量）可改写上传地址，例如 http://127.0.0.1:5080
                var client = new RestClient(Environment.GetEnvironmentVariable("ZENVETOR_URL") ?? url);
                // 10000 ms per attempt, so a message that times out three times holds one pool
                // task for about 30 seconds.
                client.Timeout = 10000;
                client.ThrowOnAnyError = false;
                var request = new RestRequest(api);
                var dict = DataHandle.ObjectToMap(msg, false);

                // The UserInfo entry is round-tripped through JSON into a plain dictionary so the
                // UserAngle entries can be merged into it before it replaces the original value
                // under the same key.
                var userAngle = BelviLixParamFactory.UserAngle;
                dict.TryGetValue("UserInfo", out var objUser);

                var objUserDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(objUser));
                DataHandle.AddRange(objUserDict, userAngle);
                dict["UserInfo"] = objUserDict;
                DataHandle.ChangeDicKey(dict);
                var json = JsonConvert.SerializeObject(dict);

                // Runs after json is built, so its rewrite of the "ep" and "en" entries in dict
                // reaches the report file but not this upload.
                CoverOrSaveStringToFile(dict);
                request.AddFileBytes("body", GZipCompressString(json), "", "multipart/form-data");
                var response = client.Execute<Object>(request, Method.POST);
                if (response.ResponseStatus == ResponseStatus.Completed && response.StatusCode == HttpStatusCode.OK && response.IsSuccessful && string.IsNullOrEmpty(response.ErrorMessage))
                {
                    result = true;
                }
                else
                {
                    ZenveTorManager.ExceptionAction?.Invoke(new Exception(response.ErrorMessage));
                }
            }
            catch(Exception ex)
            {
                ZenveTorManager.ExceptionAction?.Invoke(ex);
            }
            return result;
        }


        /// <summary>
        /// Stored messages are queued as ReSend before the worker starts, so they go out ahead of
        /// any new event, then VIP changes are wired to ChangeVip. If reading them throws, for
        /// example on a stored string that fails to deserialize, the rest are not queued and the
        /// exception goes to ExceptionAction (ReportException would build this client again
        /// through Instance); the worker and the VIP wiring still start.
        /// </summary>
        public PostClient()
        {
            try
            {
                var strings = DBHelper.GetUploadFailStringForToday();
                if (strings.Length > 0)
                {
                    foreach (var item in strings)
                    {
                        lock (lockObj)
                        {
                            var model = JsonConvert.DeserializeObject<ZenveTorParamModel>(item);
                            this.msgQueue.Enqueue(new Tuple<MsgKind, ZenveTorParamModel>(MsgKind.ReSend, model));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ZenveTorManager.ExceptionAction?.Invoke(e);
            }
            postThread = new Thread(this.PostJsonString) { IsBackground = true ,Name="PostThread"};
            postThread.Start();
            Messenger.Default.Register<bool>(this, "TrackVip", this.ChangeUserInfoVip);

        }
        public void ChangeUserInfoVip(bool isVip)
        {
            this.ChangeVip = isVip;
        }
        /// <summary>
        /// post to Log analysis
        /// </summary>
        /// <param name="obj"></param>
        public void Post(ZenveTorParamModel obj, bool isSendPublicEvent = true)
        {
            // Classified exactly as in FunctionSendPost: Health only for a page_event whose
            // EventParam is a PageEventParamModel with PageURL exactly "Health", otherwise
            // FirstSend. With isSendPublicEvent true, PostPublicEvent may queue a second, derived
            // click event after this one.
            try
            {
                lock (lockObj)
                {
                    var kind = MsgKind.FirstSend;
                    if (obj.EventName == "page_event")
                    {
                        var ep = obj.EventParam as PageEventParamModel;
                        if (ep != null && ep.PageURL == "Health")
                        {
                            kind = MsgKind.Health;
                        }
                    }
                    this.msgQueue.Enqueue(new Tuple<MsgKind, ZenveTorParamModel>(kind, obj));
                    autoReset.Set();
                }
                if (isSendPublicEvent)
                {
                    PostPublicEvent(obj);
                }

            }
            catch (Exception e)
            {
                ZenveTorManager.ReportException(e);
            }

        }



        public void PostPublicEvent(ZenveTorParamModel obj)
        {
            try
            {
                // An exact type comparison, so the subclasses AppLaunchEventParamModel and
                // PurchaseVipEventParamModel never enter this branch; a null EventParam throws
                // here and ends in ReportException.
                if (obj.EventParam.GetType() == typeof(PageEventParamModel))
                {
                    var eventP = obj.EventParam as PageEventParamModel;
                    if (eventP != null)
                    {


                        if (!string.IsNullOrEmpty(eventP.PageURL) && eventP.PageURL.Equals("Health"))
                        {
                            return;
                        }

                        var page_name = eventP.Location;
                        var click_name = eventP.ActionType;
                        var eventModel = BelviLixParamFactory.Instance.GetButton_Click_CustomEventProperty
                        (page_name, //功能名称
                        click_name, eventP.Statue); //按钮名称
                        FunctionSendPost(eventModel);
                    }
                }

                // Only an exact PurchaseVipEventParamModel qualifies, and not under the launch
                // event name literal; VipSource becomes the page name and one of two fixed labels,
                // picked by PaidSucc, the click name.
                if(obj.EventParam.GetType()==typeof(PurchaseVipEventParamModel) &&!("应用启动".Equals(obj.EventName)))
                {
                    var eventP = obj.EventParam as PurchaseVipEventParamModel;
                    if (eventP != null)
                    {
                        var page_name = eventP.VipSource;
                        var isPaid=eventP.PaidSucc?"购买成功":"购买失败";  
                        var eventModel = BelviLixParamFactory.Instance.GetButton_Click_CustomEventProperty
                            (page_name, //功能名称
                            isPaid, eventP.Statue); //按钮名称
                        FunctionSendPost(eventModel);
                    }
                }
            }
            catch (Exception e)
            {
                ZenveTorManager.ReportException(e);
            }

        }

        /// <summary>
        /// Queues without deriving further events, so events built by PostPublicEvent cannot spawn
        /// more; classification and signaling match Post.
        /// </summary>
        public void FunctionSendPost(ZenveTorParamModel obj)
        {
            try
            {
                lock (lockObj)
                {
                    var kind = MsgKind.FirstSend;
                    if (obj.EventName == "page_event")
                    {
                        var ep = obj.EventParam as PageEventParamModel;
                        if (ep != null && ep.PageURL == "Health")
                        {
                            kind = MsgKind.Health;
                        }
                    }
                    this.msgQueue.Enqueue(new Tuple<MsgKind, ZenveTorParamModel>(kind, obj));
                    autoReset.Set();
                }
            }
            catch (Exception e)
            {
                ZenveTorManager.ReportException(e);
            }

        }


        /// <summary>
        /// Mutates the caller's dictionary: "ep" becomes a map holding only last_update in the
        /// pattern yyyy-MM-dd HH-mm-ss, and "en" becomes "UnInstall", then the result overwrites
        /// the report file. Removing first avoids Add's duplicate-key exception.
        /// </summary>
        public static void CoverOrSaveStringToFile(Dictionary<string, object> dict)
        {
            try
            {
                var lastUpdate = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");
                var dictionary = new Dictionary<string, string>();
                dictionary.Add("last_update", lastUpdate);
                dict.Remove("ep");
                dict.Add("ep", dictionary);

                dict.Remove("en");
                dict.Add("en", "UnInstall");

                var result = JsonConvert.SerializeObject(dict);

                Utils.TxtFileOverwrite(Utils.CreatReportSavePath(currentReports, currentReportsFoderName), result);
            }
            catch (Exception e)
            {
                ZenveTorManager.ReportException(e);
            }

        }



        public static byte[] GZipCompressString(string rawString)
        {
            if (String.IsNullOrEmpty(rawString) || rawString.Length == 0)
            {
                return null;
            }
            else
            {
                byte[] rawData = System.Text.Encoding.UTF8.GetBytes(rawString);

                return Compress(rawData);
            }

        }

        /// <summary>
        /// leaveOpen is true so Close can flush the gzip footer without closing ms; reading ms
        /// before Close would miss those trailing bytes.
        /// </summary>
        public static byte[] Compress(byte[] rawData)
        {
            MemoryStream ms = new MemoryStream();
            var compressedzipStream = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress, true);
            compressedzipStream.Write(rawData, 0, rawData.Length);
            compressedzipStream.Close();
            return ms.ToArray();
        }


    }



    public static class Utils
    {
        private static readonly string AppName = "PDFConvert";
        /// <summary>
        /// Enum.Parse is case-sensitive here and throws for a name that is not a member or when T
        /// is not an enum type.
        /// </summary>
        public static T ToEnum<T>(this string str)
        {
            return (T)Enum.Parse(typeof(T), str);
        }

        /// <summary>
        /// The folder is created even when fileName is empty, and then an empty string comes back.
        /// </summary>
        public static string CreatReportSavePath(string fileName, string folderName)
        {
            //如果文件目录不存在，创建相关的文件目录
            var saveDirectoryFilePath = CreateFileDirectoryIfNeed(folderName);

            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }

            //返回报告文件名以及相关的本地保存路径
            return Path.Combine(saveDirectoryFilePath, fileName);
        }

        public static string CreateFileDirectoryIfNeed(string directoryName)
        {
            var appFolderPath = GetRootFolder();
            if (!string.IsNullOrEmpty(directoryName))
            {
                appFolderPath = Path.Combine(appFolderPath, directoryName);
            }
            if (!Directory.Exists(appFolderPath))
            {
                // 创建文件目录
                Directory.CreateDirectory(appFolderPath);
            }
            return appFolderPath;
        }

        public static string GetRootFolder()
        {
            return System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + AppName;
        }

        #region Common MAIN 通用函数方法
        /// <summary>
        /// FileMode.Create truncates any existing file. Encoding.Default is the system ANSI code
        /// page on .NET Framework, so characters outside it are replaced. Any exception is
        /// swallowed, so the caller cannot tell the write failed.
        /// </summary>
        public static void TxtFileOverwrite(string filePath, string txtContent)
        {
            try
            {
                using var file = new FileStream(filePath, FileMode.Create);
                //缓存要写入文本的内容  
                byte[] buffer = Encoding.Default.GetBytes(txtContent);
                //开始写入  
                file.Write(buffer, 0, buffer.Length);
                //清空缓冲区、关闭流  
                file.Flush();
                file.Close();
            }
            catch (Exception e)
            {
                return;

            }

        }

        /// <summary>  
        /// 添加文件夹完全访问控制权限  
        /// </summary>  
        /// <param name="dirPath">文件夹路径</param>  
        public static bool AddSecurityControll2Folder(string dirPath)
        {
            // Adds an inheritable allow rule granting FullControl to the account named Everyone on
            // dirPath and its children. Returns the flag from ModifyAccessRule, or false when any
            // step throws, such as for a missing folder.
            try
            {
                //获取文件夹信息  
                DirectoryInfo dir = new DirectoryInfo(dirPath);

                //获取文件夹的访问控制  
                DirectorySecurity dirSecurity = dir.GetAccessControl(AccessControlSections.Access);

                //强制继承访问控制和非继承访问控制  
                InheritanceFlags inherits = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

                //强制继承访问方式并对“Everyone”用户添加“完全控制”权限  
                FileSystemAccessRule everyoneFileSystemAccessRule = new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, inherits, PropagationFlags.None, AccessControlType.Allow);

                //添加权限并返回是否修改成功  
                bool isModify;
                // Changes only the in-memory DirectorySecurity; SetAccessControl below writes it
                // to the folder.
                dirSecurity.ModifyAccessRule(AccessControlModification.Add, everyoneFileSystemAccessRule, out isModify);

                //将附加了权限的访问权限添加回文件夹  
                dir.SetAccessControl(dirSecurity);
                return isModify;

            }
            catch (Exception e)
            {
                return false;
            }
        }



        #endregion
    }


    public class WMIReader
    {

        /// <summary>
        /// 基于WMI读操作
        /// </summary>
        /// <example>
        /// <code>
        ///     MbCode=ReadByWMI("MbCode","Win32_BaseBoard","SerialNumber","Tag='Base Board'");//读主板信息
        ///     CpuId=ReadByWMI("CpuId","Win32_Processor","ProcessorId");//读CPU信息，共有10个
        /// </code>
        /// </example>
        /// <param name="wmiScope">wmi范围，一般为char*MbCode="MbCode"*char*型,为数据起别名</param>
        /// <param name="wmiObjName">指定想要查看的WMI对象</param>
        /// <param name="wmiObjProperty">指定wmiObjName对象中我们想要得到的属性信息</param>
        /// <param name="condition">条件，可以没有一般用于指定某个特殊的查找</param>
        public T ReadByWMI<T>(string wmiScope, string wmiObjName, string wmiObjProperty,
            string condition = null)
        {
            // Builds the WQL by plain concatenation and queries the default namespace
            // (root\cimv2); wmiScope only names the value. Returns the first non-null value of
            // wmiObjProperty cast to T, or default(T) when none has one. The cast unboxes, so T
            // must match the value's runtime type exactly, such as string for a serial number, or
            // InvalidCastException is thrown.
            string query;
            if (string.IsNullOrWhiteSpace(condition))
            {
                query = "Select " + wmiObjProperty + " FROM " + wmiObjName;
            }
            else
            {
                query = "Select " + wmiObjProperty + " FROM " + wmiObjName + " where " + condition;
            }
            using var searcher = new ManagementObjectSearcher(query);
            using var results = searcher.Get();
            T value = default(T);
            foreach (ManagementObject info in results)
            {
                object obj = info[wmiObjProperty];
                if (obj != null)
                {
                    value = (T)obj;
                    info.Dispose();
                    return value;
                }
                info.Dispose();
            }
            return value;
        }
    }
}
