// The start: does Everest's part for the mod, then renders one file-select slot hooked and unhooked.
// Usage: dotnet run --project example -- NAME TIME FURTHEST_CHAPTER SCENE_SECONDS [off]
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.MoreNeonline;
using Monocle;

MoreNeonlineModule module = new();
module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
if (args.Length > 4 && args[4] == "off")
    MoreNeonlineModule.Settings.EnableLabelPhaseEffect = false;
Engine.Scene.TimeActive = float.Parse(args[3]);
OuiFileSelectSlot slot = new() { Name = args[0], Time = args[1], FurthestArea = int.Parse(args[2]) };
module.Load();
slot.Render();
module.Unload();
slot.Render();
