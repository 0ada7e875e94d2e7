/*
 * Appends caller-supplied text to a log file whose path is set beforehand. SetFileName stores the
 * path and creates any missing directory; WriteLog opens the file in append mode with Big5
 * encoding, writes, and closes it on each call. Both methods return 0 on success and 1 on any
 * exception. Calling WriteLog before SetFileName leaves the path null, so the open throws and it
 * returns 1.
 */
using System;
using System.IO;
using System.Text;
namespace LoggerCSharp
{
    public class Logger
    {
        private string _FilePathName;
        private StreamWriter _Logger;
        /// <summary>
        /// Static, so writes from every Logger instance are serialized, even when they target
        /// different files.
        /// </summary>
        private static object _MyCriticalSection = new object();
        // Sets the file name for logging
        public UInt32 SetFileName(string CompleteFilePath)
        {
            try
            {
                //---取得目錄名稱---//------------------//
                string DirectoryName = Path.GetDirectoryName(CompleteFilePath);
                // A bare name such as "log.txt" yields an empty directory name, so nothing is
                // created and the file resolves against the current directory.
                if (!string.IsNullOrEmpty(DirectoryName) && Directory.Exists(DirectoryName) == false)
                    Directory.CreateDirectory(DirectoryName);

                // Reached only when the directory step succeeds; on failure the previous path is
                // kept.
                _FilePathName = CompleteFilePath;
            }
            catch
            {
                //---其他未知錯誤---//------------------//
                return 1;
            }

            return 0;
        }
        //提供給外部的Log寫入 參數：LogMSG格式：(layer方法名稱：寫入訊息)
        public UInt32 WriteLog(string LogMSG)
        {
            lock (_MyCriticalSection)
            {
                try
                {
                    //---建立串流物件---//------------------//
                    // using closes the file even when the write fails.
                    using (_Logger = new StreamWriter(_FilePathName, true, System.Text.Encoding.GetEncoding("big5")))
                    {
                     // No newline is added, so callers must include their own line breaks.
                     _Logger.Write(LogMSG);
                     _Logger.Close();
                    }
                }
                catch
                {
                    //---其他未知錯誤---//------------------//
                    return 1;
                }
            }
            
            return 0;
        }

    }
}
