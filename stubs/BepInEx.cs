// Stand-in for the BepInEx mod loader, which can't run here: the plugin's base class and attribute,
// and the console log listener, which writes the plugin's log lines out.
namespace BepInEx
{
    using System;
    using UnityEngine;

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
        }
    }
}

namespace BepInEx.Logging
{
    using System;

    public enum LogLevel
    {
        Error
    }

    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }
    }

    public class LogEventArgs : EventArgs
    {
        public object Data { get; }
        public LogLevel Level { get; }
        public ManualLogSource Source { get; }

        public LogEventArgs(object data, LogLevel level, ManualLogSource source)
        {
            Data = data;
            Level = level;
            Source = source;
        }
    }

    public class ConsoleLogListener
    {
        /// <summary>
        /// Writes the log line out as "[Level:Source] message".
        /// </summary>
        public void LogEvent(object sender, LogEventArgs eventArgs)
        {
            System.Console.WriteLine($"[{eventArgs.Level,-7}:{eventArgs.Source.SourceName}] {eventArgs.Data}");
        }
    }
}
