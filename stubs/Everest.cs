// Stand-in for the Everest mod loader: the module base class, its settings base and its logger.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod
{
    public abstract class EverestModule
    {
        public virtual Type SettingsType => null;
        /// <summary>Filled by the host with an instance of SettingsType.</summary>
        public EverestModuleSettings _Settings { get; set; }
        public abstract void Load();
        public abstract void Unload();
    }

    public class EverestModuleSettings
    {
    }

    public enum LogLevel { Verbose, Debug, Info, Warn, Error }

    public static class Logger
    {
        static readonly Dictionary<string, LogLevel> levels = new();

        public static void SetLogLevel(string tagPrefix, LogLevel level) => levels[tagPrefix] = level;

        /// <summary>
        /// Writes the message when its level reaches the level set for the longest prefix of the tag, else Info.
        /// </summary>
        public static void Log(LogLevel level, string tag, string message)
        {
            string prefix = levels.Keys.Where(tag.StartsWith).MaxBy(p => p.Length);
            if (level >= (prefix == null ? LogLevel.Info : levels[prefix]))
                Console.WriteLine($"({level}) [{tag}] {message}");
        }
    }
}
