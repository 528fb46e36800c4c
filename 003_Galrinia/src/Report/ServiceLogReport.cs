/*
 * Writes behaviour and crash log lines to per-day files in isolated storage and uploads them
 * later. CreateFileName builds names of the form type_winphone_version_user_yyyyMMdd_sequence.log
 * and keeps daily sequence counters in application settings. The two Savelog overloads each append
 * one comma-separated line to a file under CrashLogs or UBLogs. GetUploadFlag asks a config
 * endpoint whether uploading is enabled. UploadLog zips each file of a folder and posts it to
 * ReportUrl. It deletes the log once the reply contains a 1, and deletes files more than six days
 * old without sending them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using Galrinia.Utilities;

namespace Galrinia.Report
{
    public class ServiceLogReport
    {
        protected static string ServerDomain = "http://service-log.example/app/index.php?type=";

        public string LogType { get; set; }

        public virtual string ReportUrl
        {
            // LogType holds the enum member's name, so the type query value equals that name.
            get { return ServerDomain + LogType; }
        }

        /// <summary>
        /// 表单
        /// </summary>
        public Dictionary<string, object> Parameters { get; private set; }

        /// <summary>
        /// Stores the enum name, so ReportUrl ends with type=ub for behaviour logs.
        /// </summary>
        public ServiceLogReport(LogType logType)
        {
            LogType = logType.ToString();
        }

        /// <summary>
        /// 生成文件名
        /// eg:fun_winphone_2.0.0.1_2800A398-4434-4BA4-B5ED-1BD0C3DDFDE1_20121225_1.log
        /// </summary>
        /// <param name="logType"></param>
        /// <returns></returns>
        public static string CreateFileName(LogType logType)
        {
            string fileName;
            string sequence = "";
            //序列号
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            if (settings.Contains("sequenceDate"))
            {
                // Both dates are compared as Unix times at midnight, so any stored day earlier
                // than today resets both counters and moves sequenceDate to today.
                double currentDate = DateHelper.DateTimeToUnixTime(DateTime.Now.Date);
                DateTime seqDate = (DateTime)settings["sequenceDate"];
                double date = DateHelper.DateTimeToUnixTime(seqDate);
                //比较，相差小于一天则序列号不变，否则序列号归零
                if (date < currentDate)
                {
                    settings["sequenceDate"] = DateTime.Now.Date;
                    settings["ubSequence"] = 0;
                    settings["crashSequence"] = 0;
                } 
    
            }else
            {
                // On first use only the date is stored here. The counters are created further
                // down.
                settings.Add("sequenceDate", DateTime.Now.Date);
            }

            // Behaviour logs keep the same sequence for the whole day, so every entry of a day
            // appends to one file, for example ub_winphone_<ver>_<id>_20121225_0.log.
            if (logType == Galrinia.Report.LogType.ub)
            {
                if (settings.Contains("ubSequence"))
                {
                    sequence = settings["ubSequence"].ToString();
                    fileName =
                        string.Format("{0}_winphone_{1}_{2}_{3}_{4}.log",
                        logType.ToString(),
                        AppSettings.ApplicationVersion,
                        AppSettings.UserIdentifier,
                        DateTime.Now.Date.ToString("yyyyMMdd"),
                        sequence);
                }
                else
                {
                    // On a first run both counters start at 0, so the first file of either type
                    // ends in _0.
                    settings.Add("ubSequence", 0);
                    settings.Add("crashSequence", 0);
                    sequence = settings["ubSequence"].ToString();
                    fileName =
                      string.Format("{0}_winphone_{1}_{2}_{3}_{4}.log",
                      logType.ToString(),
                      AppSettings.ApplicationVersion,
                      AppSettings.UserIdentifier,
                      DateTime.Now.Date.ToString("yyyyMMdd"),
                      sequence);                               
                }
            }
            else
            {
                if (settings.Contains("crashSequence"))
                {
                    sequence = settings["crashSequence"].ToString();
                    fileName =
                        string.Format("{0}_winphone_{1}_{2}_{3}_{4}.log",
                        logType.ToString(),
                        AppSettings.ApplicationVersion,
                        AppSettings.UserIdentifier,
                        DateTime.Now.Date.ToString("yyyyMMdd"),
                        sequence);
                    // Crash logs take the current number and then advance it, so each crash file
                    // of the day gets its own suffix: _0, then _1, and so on.
                    settings["crashSequence"] = Convert.ToInt32( settings["crashSequence"])+1;
                }
                else
                {
                    settings.Add("crashSequence", 0);
                    settings.Add("ubSequence", 0);
                    sequence = settings["crashSequence"].ToString();
                    fileName =
                        string.Format("{0}_winphone_{1}_{2}_{3}_{4}.log",
                        logType.ToString(),
                        AppSettings.ApplicationVersion,
                        AppSettings.UserIdentifier,
                        DateTime.Now.Date.ToString("yyyyMMdd"),
                        sequence);
                    settings["crashSequence"] = Convert.ToInt32( settings["crashSequence"])+1;
                }
            }
                       
            return fileName;
        }

        //将字典转换成字符串
        public static string DictionaryToString(Dictionary<string, string> dic)
        {
            // Only the values are joined, in the dictionary's enumeration order, followed by a
            // trailing comma; keys are dropped. Example: {a:1, b:2} gives "1,2,".
            return string.Join(",", dic.Select(d => string.Format("{0}", d.Value)).ToArray()) + ",";
        }

        //将字典转换成字符串
        public static string DictionaryToString(string actionid,string unixtime,string ip, Dictionary<string, string> dic)
        {
            // Prefixes the action id, time and ip. Example: ("7", "100", ip, {a:1}) gives
            // "7,100,<ip>,1,". An empty dictionary ends the line with two commas.
            return string.Format("{0},{1},{2},{3},",actionid,unixtime,ip,string.Join(",", dic.Select(d => string.Format("{0}", d.Value)).ToArray()));
        }

        public static void Savelog(Dictionary<string, string> dic,string logFileName)
        {
            FileHelper.CreateDirectory("CrashLogs");
            string filePath = "CrashLogs/" + logFileName;

            Stream writeStream = null;
            try
            {
                // An existing file is appended to, so every line saved under the same name
                // collects in one file.
                writeStream = FileHelper.OpenFile(filePath, FileHelper.IsFileExists(filePath) ? FileMode.Append : FileMode.Create);
                // Disposing the writer at the end of the using block also closes writeStream
                // before the explicit Close runs.
                using (StreamWriter writer = new StreamWriter(writeStream))
                {
                    writer.WriteLine(DictionaryToString(dic));
                }
                writeStream.Close();
            }
            catch (Exception ex)
            {
            }
        }

        public static void Savelog(string actionid, string unixtime, string ip,Dictionary<string, string> dic, string logFileName)
        {
            FileHelper.CreateDirectory("UBLogs");
            string filePath = "UBLogs/" + logFileName;

            Stream writeStream = null;
            try
            {
                writeStream = FileHelper.OpenFile(filePath, FileHelper.IsFileExists(filePath) ? FileMode.Append : FileMode.Create);
                using (StreamWriter writer = new StreamWriter(writeStream))
                {
                    writer.WriteLine(DictionaryToString(actionid,unixtime,ip,dic));
                }
                writeStream.Close();
            }
            catch (Exception ex)
            {
            }
        }

        public void UploadLog(string dir)
        {
            // While offline, nothing is zipped, sent or deleted.
            if (!StatData.IsNetworkAvailable)
            {
                return;
            }

            string[] files = FileHelper.GetFiles(dir);
            if (null == files) return;

            for (var i = files.Length - 1; i >= 0; i--)
            {
                var filename = files[i];
                string filePath = dir + "/" + filename;
                // Assumes each name has at least five underscore-separated parts, as
                // CreateFileName produces, with the yyyyMMdd date in the fifth part.
                string[] nameParts = filename.Split('_');
                int dateSpan = DateHelper.GetDateSpan(nameParts[4], DateTime.Now.Date.ToString("yyyyMMdd"), "yyyyMMdd");

                // A span above 6, as computed by GetDateSpan, deletes the file without sending it.
                if (dateSpan > 6)
                {
                    FileHelper.DeleteFile(filePath);
                    continue;
                }

                //保留当天ublog.
                if (dir == "UBLogs" && dateSpan == 0)
                {
                    continue;
                }

                //zip文件
                string zipFileName = filename + ".zip";
                // The zip is written under the bare file name rather than inside dir, and it is
                // opened from the same path below.
                ZipHelper.Compressing(filePath, zipFileName, 512);

                using (var zipReportFile = FileHelper.OpenFile(zipFileName, FileMode.Open))
                {
                    byte[] buf = new byte[zipReportFile.Length];
                    zipReportFile.Read(buf, 0, buf.Length);
                    // A fresh dictionary is built for each file, so each post carries only one
                    // zip. After the loop, Parameters holds the last file's form.
                    Parameters = new Dictionary<string, object>();
                    Parameters.Add(zipFileName, buf);
                    var httpPostHelper = new HttpPostHelper();
                    // The post completes later. The handler uses this iteration's filePath and
                    // zipFileName, because both are declared inside the loop.
                    httpPostHelper.DownloadStringCompleted += delegate(object sender, DownloadStringCompletedEventArgs e)
                    {
                        if (e.Error == null && !string.IsNullOrEmpty(e.Result))
                        {
                            string result = e.Result;
                            // Any reply containing the character 1 counts as accepted, and both
                            // the log and its zip are deleted. Otherwise only the zip is removed,
                            // so the log is sent again on a later upload.
                            if (result.Contains("1"))
                            {
                                FileHelper.DeleteFile(filePath);
                                FileHelper.DeleteFile(zipFileName);
                            }
                            else
                            {
                                FileHelper.DeleteFile(zipFileName);
                            }
                        }
                        else
                        {
                            FileHelper.DeleteFile(zipFileName);
                        }
                    };
                    httpPostHelper.PostData(ReportUrl, Parameters);
                }
            }
        }

        //获取上传标志位
        public void GetUploadFlag()
        {
            // The sid parameter is sent empty.
            string uploadDetalUrl =
                string.Format("http://update.example/app/config/?client=winphone&ver={0}&sid={1}&mac={2}",
                StatData.AppStat.ApplicationVersion, string.Empty, StatData.AppStat.UserIdentifier);

            var httpGetHelper = new HttpGetHelper();
            httpGetHelper.DownloadStringCompleted += delegate(Object sender, DownloadStringCompletedEventArgs e)
            {
                if (e.Error == null && !string.IsNullOrEmpty(e.Result))
                {
                    string flag = e.Result;
                    // A reply containing 1 starts an upload of the UBLogs folder only.
                    if (flag.Contains("1"))
                    {
                        UploadLog("UBLogs");
                    }
                }
            };
            httpGetHelper.ExecuteGetReuqest(uploadDetalUrl);
        }
    }
}
