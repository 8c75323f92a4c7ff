using System;
using System.Configuration;
using System.IO;

namespace GARRAVIA.Log
{
    public static class CLoggerHandler
    {
        // The logger for the file that App.config's appSettings name under szName, beside the
        // program; null where none is named.
        public static CLogger GetLogger(string szName)
        {
            string szFile = ConfigurationManager.AppSettings[szName];

            if (string.IsNullOrEmpty(szFile))
                return null;

            return new CLogger(Path.Combine(AppContext.BaseDirectory, szFile));
        }
    }
}
