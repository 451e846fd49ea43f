/*
 * Appends timestamped debug messages to a text file under App_Data, named from
 * PluginLog.SystemName, and can delete that file or return its path. The path is fixed once in the
 * constructor. LogMessage writes only when the instance was built with debug output on, and every
 * file error is swallowed so callers never see an exception.
 */
using System.IO;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Logger
{
    public class ZENDATRALogger
    {
        private readonly bool _showDebugInfo;
        private string _systemName;
        private string _logFilePath;

        public ZENDATRALogger(bool showDebugInfo = false)
        {
            _showDebugInfo = showDebugInfo;
            // Spaces are stripped, so "Mano Connector" gives ManoConnector.txt; if the name ends
            // up empty, NoNameLog.txt is used instead.
            _systemName = PluginLog.SystemName;
            _systemName = _systemName.Replace(" ", "");
            if (_systemName.Length == 0)
                _systemName = "NoNameLog";
            var fileProvider = EngineContext.Current.Resolve<Nop.Core.Infrastructure.INopFileProvider>();
            _logFilePath = fileProvider.MapPath("~/App_Data/" + _systemName + ".txt");
        }

        public void LogMessage(string message)
        {
            try
            {
                // With debug output off, the method returns before touching the file.
                if (!_showDebugInfo)
                    return;
                message = $"{System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}:{System.Environment.NewLine}{message}";
                try
                {
                    if (File.Exists(_logFilePath))
                    {
                        var fileInfo = new FileInfo(_logFilePath);
                        // A file over 10 MB (10,485,760 bytes) is deleted before the append, so
                        // the log starts again instead of growing; if this check fails, the append
                        // still runs.
                        if (fileInfo.Length > 10 * 1024 * 1024)
                            fileInfo.Delete();
                    }
                }
                catch
                {
                }

                // Append mode creates a missing file, and FileShare.Read lets others read the file
                // while it is being written.
                using (FileStream fileStream = new FileStream(_logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read))
                using (StreamWriter writer = new StreamWriter(fileStream))
                {
                    writer.WriteLine(message);
                }
            }
            catch
            {

            }
        }

        public void ClearLogFile()
        {
            try
            {
                if (File.Exists(_logFilePath))
                    File.Delete(_logFilePath);
            }
            catch
            {

            }
        }

        public string GetLogFilePath()
        {
            return _logFilePath;
        }
    }
}
