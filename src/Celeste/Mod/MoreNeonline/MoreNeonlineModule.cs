/*
 * Entry point of the mod. It keeps a static instance so the file-select hook can read settings,
 * and it forwards Load and Unload to that hook.
 */
using System;
using Monocle;

namespace Celeste.Mod.MoreNeonline
{
    public class MoreNeonlineModule : EverestModule
    {
        public static MoreNeonlineModule Instance { get; private set; }
        public override Type SettingsType => typeof(MoreNeonlineModuleSettings);
        /// <summary>
        /// Casts the instance's settings object; it works only after the constructor has set
        /// Instance.
        /// </summary>
        public static MoreNeonlineModuleSettings Settings => (MoreNeonlineModuleSettings)Instance._Settings;

        public MoreNeonlineModule()
        {
            Instance = this;
            Logger.SetLogLevel(nameof(MoreNeonlineModule), LogLevel.Verbose);
        }

        public override void Load()
        {
            FileSelectNameColor.Load();
        }

        public override void Unload()
        {
            FileSelectNameColor.Unload();
        }
    }
}
