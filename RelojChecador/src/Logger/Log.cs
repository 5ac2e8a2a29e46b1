/*
 * Appends timestamped lines to LogFile.txt in the application's base directory. One overload takes
 * an exception, the other plain text. Both swallow any failure.
 */
using System;
using System.IO;

namespace RelojChecador.Logger
{
    public static class Log
    {
        /// <summary>
        /// Grabar error en archivo
        /// </summary>
        /// <param name="ex"></param>
        public static void WriteErrorLog(Exception ex)
        {
            StreamWriter sw = null;
            try
            {

                // Appends (true) rather than overwrites, so entries accumulate across runs.
                sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "\\" + "LogFile.txt", true);
                // Each entry is local time, then the exception source, then its full text, all on
                // one WriteLine.
                sw.WriteLine(DateTime.Now.ToString() + ": " + ex.Source?.Trim() + ": " + ex.ToString().Trim());
                sw.Flush();
                sw.Close();

            }
            catch
            {

            }
        }

        /// <summary>
        /// Grabar un texto en archivo
        /// </summary>
        /// <param name="message"></param>
        public static void WriteErrorLog(string message)
        {
            // Same file and append mode as the exception overload, but the message is written as
            // given after the timestamp.
            try
            {

                StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "\\" + "LogFile.txt", true);
                sw.WriteLine(DateTime.Now.ToString() + ": " + message);
                sw.Flush();
                sw.Close();

            }
            catch
            {

            }
        }
    }
}
