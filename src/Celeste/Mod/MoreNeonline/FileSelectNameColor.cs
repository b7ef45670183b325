/*
 * Recolours four pieces of text on the save-file selection slots: the label outline, the play
 * time, the file name and the chapter name. An IL hook on the slot's render method walks one
 * cursor forward through its instructions. For each piece, the cursor first finds an anchor
 * sequence and then the next load of Color.Black. It injects a Color-to-Color delegate there,
 * which replaces the black already on the stack. Because the cursor never moves backward, the four
 * searches must stay in render order. If a search fails, the injections already made stay in place
 * and the later ones are skipped.
 */
using Monocle;
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using Microsoft.Xna.Framework;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;

namespace Celeste.Mod.MoreNeonline
{
    public static class FileSelectNameColor
    {
        /// <summary>
        /// The hook targets the public instance method orig_Render, resolved once by reflection
        /// when the class initialises.
        /// </summary>
        static readonly MethodInfo m_OuiFileSelectSlot_Render = typeof(OuiFileSelectSlot).GetMethod(nameof(OuiFileSelectSlot.orig_Render), BindingFlags.Instance | BindingFlags.Public);
        const string Name_OuiFileSelectSlot_Render = nameof(OuiFileSelectSlot.orig_Render);
        /// <summary>
        /// Set by Load and released by Unload; it stays null until Load runs.
        /// </summary>
        static ILHook Hook_OuiFileSelectSlot_Render;

        /// <summary>
        /// Tag for every log line below, in the form "MoreNeonlineModule/FileSelectNameColor".
        /// </summary>
        const string LogID = $"{nameof(MoreNeonlineModule)}/{nameof(FileSelectNameColor)}";

        public static void Load()
        {
            
            // Creating the ILHook applies the IL edit right away, so the manipulator below runs
            // during this call.
            Hook_OuiFileSelectSlot_Render= new ILHook(m_OuiFileSelectSlot_Render, OuiFileSelectSlot_Render);
            
        }

        public static void Unload()
        {
            // The null-conditional lets Unload run safely even if Load never created the hook.
            Hook_OuiFileSelectSlot_Render?.Dispose();
        }

        static void OuiFileSelectSlot_Render(ILContext il)
        {
            ILCursor c = new(il);
            // Verbose dump of the whole method body, so the anchor indices and offsets can be
            // checked against the real IL.
            Logger.Log(LogLevel.Verbose, LogID, $"Dumping {Name_OuiFileSelectSlot_Render}'s body:");
            Logger.Log(LogLevel.Verbose, LogID, il.ToString());
            //Label Outline
            if (!c.TryGotoNext(MoveType.After,
                instr => instr.MatchLdloc(5),
                instr => instr.MatchLdfld<OuiFileSelectSlot.Button>(nameof(OuiFileSelectSlot.Button.Label))
                
                ))
            {
                Logger.Log(LogLevel.Error, LogID, "Could not find label border render CIL!");
                Logger.Log(LogLevel.Error, LogID, "[ldloc.s 5, ldfld string Celeste.OuiFileSelectSlot/Button::Label]");
                return;
            }
            // MoveType.After leaves the cursor just past the matched pair, so Index-2 points at
            // its first instruction, ldloc.s 5.
            Logger.Log(LogLevel.Debug, LogID, $"Found label border render CIL @ {c.Instrs[c.Index-2]}");
            // This search starts after the label anchor, so it takes the first black used for the
            // outline rather than any earlier one.
            if (!c.TryGotoNext(MoveType.After, instr => instr.MatchCall<Color>($"get_{nameof(Color.Black)}")) )
            {
                Logger.Log(LogLevel.Error, LogID, $"Could not find {nameof(Color)}.{nameof(Color.Black)} when rendering label border!");
                Logger.Log(LogLevel.Error, LogID, "[call valuetype Microsoft.Xna.Framework.Color Microsoft.Xna.Framework.Color::get_Black()]");
                return;
            }
            Logger.Log(LogLevel.Debug, LogID, $"Found {nameof(Color)}.{nameof(Color.Black)} when rendering label border @ {c.Instrs[c.Index-1]}");
            Logger.Log(LogLevel.Debug, LogID, $"Injecting {nameof(OverrideLabelBorderColor)} delegate @ {c.Next}");
            // The delegate consumes the Color pushed by get_Black and pushes its own result, so
            // the draw call still gets exactly one Color argument.
            c.EmitDelegate<Func<Color, Color>>(OverrideLabelBorderColor);

            //File time
            if (!c.TryGotoNext(MoveType.After,
                instr => instr.MatchLdarg0(),
                instr => instr.MatchLdfld<OuiFileSelectSlot>(nameof(OuiFileSelectSlot.Time))

                ))
            {
                Logger.Log(LogLevel.Error, LogID, "Could not find file time render CIL!");
                Logger.Log(LogLevel.Error, LogID, "[ldarg.0, ldfld string Celeste.OuiFileSelectSlot::Time]");
                return;
            }
            // As above, Index-2 points at the ldarg.0 of the matched pair.
            Logger.Log(LogLevel.Debug, LogID, $"Found file time render CIL @ {c.Instrs[c.Index-2]}");
            if (!c.TryGotoNext(MoveType.After, instr => instr.MatchCall<Color>($"get_{nameof(Color.Black)}")))
            {
                Logger.Log(LogLevel.Error, LogID, $"Could not find {nameof(Color)}.{nameof(Color.Black)} when rendering file time!");
                Logger.Log(LogLevel.Error, LogID, "[call valuetype Microsoft.Xna.Framework.Color Microsoft.Xna.Framework.Color::get_Black()]");
                return;
            }
            Logger.Log(LogLevel.Debug, LogID, $"Found {nameof(Color)}.{nameof(Color.Black)} when rendering file time @ {c.Instrs[c.Index-1]}");
            Logger.Log(LogLevel.Debug, LogID, $"Injecting {nameof(OverrideTimeColor)} delegate @ {c.Next}");
            c.EmitDelegate<Func<Color, Color>>(OverrideTimeColor);
            
            //Filename
            if (!c.TryGotoNext(MoveType.After,
                instr => instr.MatchLdloc(24),
                instr => instr.MatchLdloc(25),
                instr => instr.MatchLdcR4(.5f),
                instr => instr.MatchLdcR4(1f),
                instr => instr.MatchNewobj<Vector2>()

                ))
            {
                Logger.Log(LogLevel.Error, LogID, "Could not find filename render CIL!");
                Logger.Log(LogLevel.Error, LogID, "[ldloc.s 24, ldloc.s 25, ldc.r4 0.5f, ldc.r4 1.0f, newobj instance void Microsoft.Xna.Framework.Vector2::.ctor(float32, float32)]");
                return;
            }
            // The anchor has five instructions, so Index-5 points at ldloc.s 24.
            Logger.Log(LogLevel.Debug, LogID, $"Found filename render CIL @ {c.Instrs[c.Index - 5]}");
            if (!c.TryGotoNext(MoveType.After, instr => instr.MatchCall<Color>($"get_{nameof(Color.Black)}")))
            {
                Logger.Log(LogLevel.Error, LogID, $"Could not find {nameof(Color)}.{nameof(Color.Black)} when rendering filename!");
                Logger.Log(LogLevel.Error, LogID, "[call valuetype Microsoft.Xna.Framework.Color Microsoft.Xna.Framework.Color::get_Black()]");
                return;
            }
            Logger.Log(LogLevel.Debug, LogID, $"Found {nameof(Color)}.{nameof(Color.Black)} when rendering filename @ {c.Instrs[c.Index-1]}");
            Logger.Log(LogLevel.Debug, LogID, $"Injecting {nameof(OverrideNameColor)} delegate @ {c.Next}");
            c.EmitDelegate<Func<Color, Color>>(OverrideNameColor);
            
            //Chapter name
            if (!c.TryGotoNext(MoveType.After,
                instr => instr.MatchLdarg0(),
                instr => instr.MatchLdfld<OuiFileSelectSlot>(nameof(OuiFileSelectSlot.FurthestArea))

                ))
            {
                Logger.Log(LogLevel.Error, LogID, "Could not find chapter name render CIL!");
                Logger.Log(LogLevel.Error, LogID, "[ldarg.0, ldfld int32 Celeste.OuiFileSelectSlot::FurthestArea]");
                return;
            }
            Logger.Log(LogLevel.Debug, LogID, $"Found chapter name render CIL @ {c.Instrs[c.Index - 2]}");
            if (!c.TryGotoNext(MoveType.After, instr => instr.MatchCall<Color>($"get_{nameof(Color.Black)}")))
            {
                Logger.Log(LogLevel.Error, LogID, $"Could not find {nameof(Color)}.{nameof(Color.Black)} when rendering chapter name!");
                Logger.Log(LogLevel.Error, LogID, "[call valuetype Microsoft.Xna.Framework.Color Microsoft.Xna.Framework.Color::get_Black()]");
                return;
            }
            Logger.Log(LogLevel.Debug, LogID, $"Found {nameof(Color)}.{nameof(Color.Black)} when rendering chapter name @ {c.Instrs[c.Index - 1]}");
            Logger.Log(LogLevel.Debug, LogID, $"Injecting {nameof(OverrideChapterNameColor)} delegate @ {c.Next}");
            c.EmitDelegate<Func<Color, Color>>(OverrideChapterNameColor);
        }

        /// <summary>
        /// The black default is ignored and the time is always drawn goldenrod.
        /// </summary>
        static Color OverrideTimeColor(Color @default) => Color.Goldenrod;
        /// <summary>
        /// The name takes the player's normal hair colour, whatever the default.
        /// </summary>
        static Color OverrideNameColor(Color @default) => Player.NormalHairColor;
        /// <summary>
        /// The chapter name takes the player's used-dash hair colour.
        /// </summary>
        static Color OverrideChapterNameColor(Color @default) => Player.UsedHairColor;
        /// <summary>
        /// Hue is TimeActive/4 mod 1, which cycles every 4 seconds; for example, at 10 s the hue is
        /// 2.5 mod 1 = 0.5, drawn at full saturation and half value. When the setting is off, the
        /// original black passes through.
        /// </summary>
        static Color OverrideLabelBorderColor(Color @default)
            => MoreNeonlineModule.Settings.EnableLabelPhaseEffect ? Calc.HsvToColor(Engine.Scene.TimeActive / 4 % 1f, 1, .5f) : @default;
    }
}
