using System;
using System.IO;

namespace WELLAVIO.Log
{
    /// <summary>
    /// Daily log files under ./Log: error log, inner log and MES communication log
    /// </summary>
    public class ZCLogger
    {
        static object lockFile = new object();

        public static void SaveError(Exception ex)
        {
            SaveLog("Error", ex.ToString());
        }

        public static void SaveInnerLogEx(string msg)
        {
            SaveLog("Inner", msg);
        }

        public static void SaveMESCommLog(string msg)
        {
            SaveLog("MESComm", msg);
        }

        /// <summary>
        /// append a time-stamped line to Log/<logName><yyyy_MM_dd>.log
        /// </summary>
        internal static void SaveLog(string logName, string msg)
        {
            string fileName = Path.Combine("Log", logName + DateTime.Now.ToString("yyyy_MM_dd") + ".log");
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine;
            lock (lockFile)
            {
                Directory.CreateDirectory("Log");
                File.AppendAllText(fileName, line);
            }
        }
    }

    /// <summary>
    /// System message log
    /// </summary>
    public class SystemMessageLogger
    {
        public static void PushMessage(string msg)
        {
            ZCLogger.SaveLog("SystemMessage", msg);
        }
    }
}
