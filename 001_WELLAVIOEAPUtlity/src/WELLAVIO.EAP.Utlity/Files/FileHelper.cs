/*
 * Deletes the subfolders of a folder that were created at least saveDay days ago, along with all
 * their contents.
 */
using System;
using System.IO;

namespace WELLAVIO.EAP.Utlity
{
    public class FileHelper
    {
        public static void DeleteFile(string fileDirect, int saveDay)
        {
            DateTime nowTime = DateTime.Now;
            DirectoryInfo dir = new DirectoryInfo(fileDirect);
            // Runs before the attribute check, so a missing folder throws here and is not caught.
            DirectoryInfo[] fileDirecArr = dir.GetDirectories();
            // Exact equality, so a folder that also carries another flag, such as ReadOnly, fails
            // this test and nothing is deleted.
            if (File.GetAttributes(fileDirect) == FileAttributes.Directory)
            {
                foreach (DirectoryInfo d in fileDirecArr)
                {
                    // For example, with saveDay 7 a folder created 7.5 days ago is deleted and one
                    // created 6.9 days ago is kept. A saveDay of 0 removes every subfolder.
                    if ((nowTime - d.CreationTime).TotalDays >= saveDay)
                    {
                        try
                        {
                            Directory.Delete(d.FullName, true);
                        }
                        catch (System.Exception ex)
                        {
                            // A failed delete is logged and the loop moves on to the next folder.
                            WELLAVIO.Log.ZCLogger.SaveError(ex);
                        }
                    }
                }
            }
        }
    }
}
