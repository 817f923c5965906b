/*
 * Local LiteDB store in a fixed folder under roaming AppData that keeps failed upload messages and
 * the first-launch timestamp. Every method opens and disposes its own LiteDatabase on the same
 * file. Writes to the failure collection take DBLocker with a two-second wait and swallow all
 * errors, so a timed-out or failed write is silently lost. Reads do not take the lock.
 */
using LiteDB;
using System;
using System.Linq;
using System.Threading;

namespace ZenveTor.Utils
{
    public class DBHelper
    {
        private static string AppName;
        private static string DBName;
        private static string savePath;
        private static object DBLocker;

        /// <summary>
        /// Id is the LiteDB document key, auto-assigned on insert and used by
        /// DeleteUploadFailString; GUID and CreateTime are filled by SetUploadFailString.
        /// </summary>
        private class UploadFailMsg
        {
            public int Id { get; set; }
            public string GUID { get; set; }
            public string Msg { get; set; }
            public DateTime CreateTime { get; set; }
        }

        private class Config
        {
            public int id { get; set; }
            public string Name { get; set; }//配置名称
            public string Value { get; set; }//配置值
        }

        private class IncreaseNo
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int Value { get; set; }
            public DateTime RecordDate { get; set; }
        }

        /// <summary>
        /// Runs once before first use and creates the app folder, so LiteDatabase can create the
        /// file inside it.
        /// </summary>
        static DBHelper()
        {
            AppName = "PDFConvert";
            DBName = "TorlavexAnalysis.db";
            // SpecialFolderOption.Create makes the ApplicationData folder if it is missing.
            savePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            DBLocker = new object();
            if (!System.IO.Directory.Exists(savePath + "/" + AppName))
            {
                System.IO.Directory.CreateDirectory(savePath + "/" + AppName);
            }
        }

        /// <summary>
        /// 获取今日上传失败内容
        /// </summary>
        /// <returns></returns>
        public static string[] GetUploadFailStringForToday()
        {
            using (var DB = new LiteDatabase(savePath + "/" + AppName + "/" + DBName))
            {
                // CreateTime is stored from GetBeijingTimeNow, so both sides of the comparison use
                // the same UTC+8 day; an empty array is returned when nothing matches.
                var ret = DB.GetCollection<UploadFailMsg>("UploadFailMsg").Find(x => x.CreateTime.Date == EnvironmentHelper.GetBeijingTimeNow.Date);
                if (ret.Count() > 0)
                {
                    return ret.Select(v => v.Msg).ToArray();
                }
                else
                {
                    return new string[] { };
                }
            }
        }

        /// <summary>
        /// 记录首次安装或首次打开时间
        /// </summary>
        public static long GetFirstLauchTime()
        {
            long ret;
            using (var DB = new LiteDatabase(savePath + "/" + AppName + "/" + DBName))
            {
                var DBConfig = DB.GetCollection<Config>("Config");

                // The first call stores the current Unix seconds under "FirstInstall", and later
                // calls return that stored value, so it stays fixed while the database file
                // persists.
                Config item = DBConfig.FindOne(v => v.Name == "FirstInstall");
                if (item == null)
                {
                    item = new Config
                    {
                        Name = "FirstInstall",
                        Value = new DateTimeOffset(DateTime.Now.ToUniversalTime()).ToUnixTimeSeconds().ToString()
                    };
                    DBConfig.Insert(item);
                }
                ret = Int64.Parse(item.Value);
            }
           
            return ret;
        }

        /// <summary>
        /// 设置上次上传失败内容
        /// </summary>
        /// <param name="msg">上传失败内容</param>
        public static void SetUploadFailString(string msg)
        {
            var lockTaken = false;
            try
            {
                // Waits up to two seconds; on timeout the message is not stored and nothing is
                // reported. Through lockTaken, finally only releases a lock this call holds.
                if (Monitor.TryEnter(DBLocker, TimeSpan.FromSeconds(2)))
                {
                    lockTaken = true;
                    using (var DB = new LiteDatabase(savePath + "/" + AppName + "/" + DBName))
                    {
                        var DBMsg = DB.GetCollection<UploadFailMsg>("UploadFailMsg");
                        var item = new UploadFailMsg
                        {
                            GUID = Guid.NewGuid().ToString(),
                            Msg = msg,
                            CreateTime = EnvironmentHelper.GetBeijingTimeNow
                        };
                        DBMsg.Insert(item);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(DBLocker);
                }
            }
        }

        /// <summary>
        /// 删除成功上传内容
        /// </summary>
        /// <param name="msg">上传成功内容</param>
        public static void DeleteUploadFailString(string msg)
        {
            var lockTaken = false;
            try
            {
                if (Monitor.TryEnter(DBLocker, TimeSpan.FromSeconds(2)))
                {
                    lockTaken = true;
                    using (var DB = new LiteDatabase(savePath + "/" + AppName + "/" + DBName))
                    {
                        var DBMsg = DB.GetCollection<UploadFailMsg>("UploadFailMsg");
                        // Deletes only the first record whose Msg matches exactly; the same
                        // message stored several times needs one call per copy.
                        var item = DBMsg.FindOne(v => v.Msg == msg);
                        if (item != null)
                        {
                            DBMsg.Delete(item.Id);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(DBLocker);
                }
            }
        }


        /// <summary>
        /// 文件名称和对应的序号
        /// </summary>
        /// <param name="name">升级文件的名称</param>
        /// <returns>获取该升级文件对应的升级序号</returns>
        public static int GetUpdateSerialNo(string name)
        {
            return 0;
        }



        public DBHelper()
        {
        }
    }
}
