/*
 * Appends text lines to a monthly log file in the web application's physical root folder. Any
 * error while writing is swallowed, so a failed write does not reach the caller.
 */
using System;
using System.IO;
using System.Web.Hosting;

namespace CashOut.Business
{
	public static class Logger
	{
		public static void LogObject(string objectString, string fileName)
		{
            Log(objectString, fileName);
		}

        private static void Log(string message, string fileName = "")
        {
            try
            {
                DateTime now = DateTime.Now;

                // The month is not zero-padded, so the third month of a year writes to a name
                // ending in _3.log.
                fileName = string.Format("Log_{0}_{1}.log", now.Year, now.Month);

                using (StreamWriter logger = new StreamWriter(Path.Combine(HostingEnvironment.ApplicationPhysicalPath, fileName), true))
                {
                    logger.WriteLine(message);
                    logger.Flush();
                    logger.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds one line holding the class, the method, the message and the local timestamp, then
        /// writes it through the private Log.
        /// </summary>
        public static void Log(string className, string methodName, string parameter)
        {


            Log(string.Format("Error on class: {0} called method {1}: Error message: {2} @ {3}",
                className, methodName, parameter, DateTime.Now));
        }


    }
    }
