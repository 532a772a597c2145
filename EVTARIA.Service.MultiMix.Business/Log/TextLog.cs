/*
 * Appends each entry as one timestamped line to a UTF-8 file named for the current day, in a Log
 * folder beside the program. The folder is created when it is missing.
 */
using System;
using System.IO;
using System.Text;

namespace EVTARIA.Service.MultiMix.Business.Log
{
    /// <summary>
    /// 文本日志：按日期追加到程序目录下 Log 文件夹
    /// </summary>
    public class TextLog
    {
        /// <summary>
        /// Static, so every instance and thread in the process takes turns. Other processes writing
        /// the same file are not covered.
        /// </summary>
        private static readonly object _lockObj = new object();

        /// <summary>
        /// 写入一条日志
        /// </summary>
        /// <param name="content">日志内容</param>
        public void CreatLog(string content)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            lock (_lockObj)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + content + Environment.NewLine, Encoding.UTF8);
            }
        }
    }
}
