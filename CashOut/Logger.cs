/*
 * Appends timestamped call traces as single lines to a fixed log file, opening it in append mode
 * for each message.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;

namespace CashOut
{
    public static class Logger
    {
        private static void Log(string message)
        {
            // Any failure to open or write the file is swallowed, so logging never throws into the
            // service call that triggered it.
            try
            {
                string path = @"G:\log.log";
                using (FileStream fileStream = new FileStream(path, FileMode.Append))
                using (System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(fileStream))
                {
                    streamWriter.WriteLine(message);
                    streamWriter.Flush();
                    streamWriter.Close();
                }
            }
            catch (Exception exception)
            {
            }
        }

        public static void Log(string className, string methodName, string parameter)
        {
            // Example: ("MyParameterInspector", "AfterCall", "Retirar") writes "Class
            // MyParameterInspector called method AfterCall with parameter Retirar @ " followed by
            // the local time.
            Log(string.Format("Class {0} called method {1} with parameter {2} @ {3}", className, methodName, parameter, DateTime.Now));
        }
    }
}
