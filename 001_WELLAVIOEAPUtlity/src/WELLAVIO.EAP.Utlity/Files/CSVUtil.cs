/*
 * Appends one line of text to a daily CSV file inside a folder, creating the folder first if
 * needed. There are two kinds of file, Result and Processing. The date in the name starts a new
 * file each day.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace WELLAVIO.EAP.Utlity
{
    public class CSVUtil
    {
        #region write in csv
        /// <summary>
        /// write in csv
        /// </summary>
        /// <param name="path">folder path</param>
        /// <param name="msg">writing message</param>
        public static void SaveResultCSV(string path, string msg)
        {
            // The name has no separator before the date, following the pattern
            // Resultyyyy_MM_dd.csv.
            string fileName = string.Format("{0}.csv", "Result" + DateTime.Now.ToString("yyyy_MM_dd"));
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            fileName = Path.Combine(path, fileName);
            //save file
            using (FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    sw.WriteLine(msg);
                }
            }
        }
        /// <summary>
        /// write in csv
        /// </summary>
        /// <param name="path">folder path</param>
        /// <param name="msg">writing message</param>
        public static void SaveProcessingCSV(string path, string msg)
        {
            // Same naming scheme as the result file, with the prefix Processing.
            string fileName = string.Format("{0}.csv", "Processing" + DateTime.Now.ToString("yyyy_MM_dd"));
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            fileName = Path.Combine(path, fileName);
            //save file
            using (FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write))
            {
                using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    sw.WriteLine(msg);
                }
            }
        }
        #endregion

    }
}
