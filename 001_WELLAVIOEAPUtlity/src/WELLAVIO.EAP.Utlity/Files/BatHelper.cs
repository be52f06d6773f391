/*
 * Launches a program or batch file in the given working directory with a hidden window and returns
 * without waiting for it.
 */
using System.Diagnostics;

namespace WELLAVIO.EAP.Utlity
{
    public class Bat
    {
        /// <summary>
        /// 启动Bat文件
        /// </summary>
        public static void StartBat(string folder,string name)
        {
            Process process = new Process()
            {
                StartInfo = { WorkingDirectory = folder, FileName = name, WindowStyle = ProcessWindowStyle.Hidden }
            };
            process.Start();
        }
    }
}
