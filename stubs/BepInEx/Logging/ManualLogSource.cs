// Stand-in for BepInEx's ManualLogSource (the BepInEx assembly, not available here); writes to the console and keeps every line in Lines for hosts.
using System.Collections.Generic;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public static readonly List<string> Lines = new List<string>();

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            string line = string.Format("[{0,-7}:{1,10}] {2}", level, SourceName, data);
            lock (Lines)
            {
                Lines.Add(line);
            }
            System.Console.WriteLine(line);
        }

        public void LogError(object data) => Log(LogLevel.Error, data);

        public void LogWarning(object data) => Log(LogLevel.Warning, data);

        public void LogInfo(object data) => Log(LogLevel.Info, data);

        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}
