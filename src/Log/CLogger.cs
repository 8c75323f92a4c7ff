using System;
using System.IO;

namespace GARRAVIA.Log
{
    public class CLogger
    {
        private string szFile;

        public CLogger(string szFile)
        {
            this.szFile = szFile;
        }

        // Appends one entry: the time, the level and the exception's text.
        public void Log(Exception ex, ELogLevel eLevel)
        {
            File.AppendAllText(szFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + eLevel + "] " + ex + Environment.NewLine);
        }
    }
}
