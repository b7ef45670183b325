/*
 * Tests the module's IL hook on the file-select slot's render. Each test captures console output
 * while a slot renders between Load and Unload, then reads the outline colour printed after "
 * outline " on each drawn text's line. Start does the module setup, RenderHooked always unloads
 * even if rendering throws, and Outline and AssertOutlines pick each text's colour out of the
 * captured lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.MoreNeonline;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using Xunit;

// The hook is global state, so every test that hooks stays in this one class, where tests run one at a time.
public class FileSelectNameColorTests
{
    const string Tag = "[MoreNeonlineModule/FileSelectNameColor]";
    static readonly OuiFileSelectSlot Slot = new() { Name = "Madeline", Time = "1:23.456", FurthestArea = 3 };

    static string[] Capture(Action action)
    {
        StringWriter output = new();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        // The finally restores Console.Out, so a throwing action cannot leave later tests writing
        // into this buffer.
        try { action(); }
        finally { Console.SetOut(console); }
        // RemoveEmptyEntries drops the empty string left after the final newline, so every entry
        // is a real logged or drawn line.
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>Does Everest's part as the example does: the module, its settings from SettingsType, the scene's time.</summary>
    static MoreNeonlineModule Start()
    {
        MoreNeonlineModule module = new();
        module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType);
        // A fixed active time makes the phase colour the same on every run; with 6 the tests
        // expect labels outlined in HsvToColor(.5, 1, .5).
        Engine.Scene.TimeActive = 6f;
        return module;
    }

    static string[] RenderHooked(MoreNeonlineModule module, Action render) => Capture(() =>
    {
        module.Load();
        try { render(); }
        finally { module.Unload(); }
    });

    /// <summary>
    /// Single throws unless exactly one line starts with text + " color", so each text must be
    /// drawn once; "Madeline color W outline X" yields "X".
    /// </summary>
    static string Outline(string[] lines, string text) => lines.Single(line => line.StartsWith(text + " color")).Split(" outline ")[1];

    static void AssertOutlines(string[] lines, Color label, Color time, Color name, Color chapter)
    {
        Assert.All(Slot.Buttons, button => Assert.Equal(label.ToString(), Outline(lines, button.Label)));
        Assert.Equal(time.ToString(), Outline(lines, Slot.Time));
        Assert.Equal(name.ToString(), Outline(lines, Slot.Name));
        Assert.Equal(chapter.ToString(), Outline(lines, "Chapter 3"));
    }

    [Fact]
    public void Load_hooks_the_slots_original_render()
    {
        MoreNeonlineModule module = Start();
        Assert.Same(module, MoreNeonlineModule.Instance);
        // orig_Render itself is hooked, so calling it directly still gives the time its Goldenrod
        // outline.
        string[] lines = RenderHooked(module, Slot.orig_Render);
        Assert.Equal(Color.Goldenrod.ToString(), Outline(lines, Slot.Time));
    }

    [Fact]
    public void Hooked_slot_draws_neon_outlines_and_keeps_text_colours()
    {
        string[] hooked = RenderHooked(Start(), Slot.Render).Where(line => line.Contains(" outline ")).ToArray();
        AssertOutlines(hooked, Calc.HsvToColor(.5f, 1, .5f), Color.Goldenrod, Player.NormalHairColor, Player.UsedHairColor);
        string[] plain = Capture(Slot.Render);
        // Comparing only the parts before " outline " shows the hook leaves every text colour as
        // the plain render draws it.
        Assert.Equal(plain.Select(line => line.Split(" outline ")[0]), hooked.Select(line => line.Split(" outline ")[0]));
    }

    [Fact]
    public void Label_phase_setting_starts_on_and_off_keeps_labels_black()
    {
        MoreNeonlineModule module = Start();
        Assert.True(MoreNeonlineModule.Settings.EnableLabelPhaseEffect);
        MoreNeonlineModule.Settings.EnableLabelPhaseEffect = false;
        AssertOutlines(RenderHooked(module, Slot.Render), Color.Black, Color.Goldenrod, Player.NormalHairColor, Player.UsedHairColor);
    }

    [Fact]
    public void Unload_restores_black_outlines_and_is_harmless_without_Load()
    {
        RenderHooked(Start(), Slot.Render);
        AssertOutlines(Capture(Slot.Render), Color.Black, Color.Black, Color.Black, Color.Black);
        // Nulling the private hook field puts the class back in its never-loaded state, so the
        // Unload below must cope with no hook.
        typeof(FileSelectNameColor).GetField("Hook_OuiFileSelectSlot_Render", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Start().Unload();
    }

    [Fact]
    public void Hooking_logs_the_body_at_Verbose_and_each_step_at_Debug_under_the_mods_tag_only()
    {
        // The render logs a Verbose line under another tag, which must not reach the output, while
        // the mod's own tag gives 12 Debug lines.
        string[] lines = RenderHooked(Start(), () => Logger.Log(LogLevel.Verbose, "Other", "hidden"));
        Assert.Contains($"(Verbose) {Tag} Dumping orig_Render's body:", lines);
        Assert.Contains("ldloc.s Celeste.OuiFileSelectSlot+Button (5)", lines);
        Assert.Contains($"(Debug) {Tag} Found label border render CIL @ ldloc.s Celeste.OuiFileSelectSlot+Button (5)", lines);
        Assert.Equal(12, lines.Count(line => line.StartsWith($"(Debug) {Tag}")));
        Assert.DoesNotContain(lines, line => line.Contains("hidden"));
    }

    /// <summary>Has the slot's label shape, with the Button in local 5, and none of the later places.</summary>
    static void LabelOnly(OuiFileSelectSlot.Button first)
    {
        // Five locals declared before button put it in local 5, the slot matched by "ldloc.s ...
        // (5)" in the label pattern.
        Vector2 position = Vector2.Zero, justify = position, scale = Vector2.One, size = scale;
        Color color = Color.White;
        OuiFileSelectSlot.Button button = first;
        ActiveFont.DrawOutline(button.Label, position, justify, scale, color, 2f, Color.Black);
    }

    [Fact]
    public void A_missing_place_logs_errors_and_keeps_the_recolours_already_injected()
    {
        Start();
        MethodInfo manipulator = typeof(FileSelectNameColor).GetMethod("OuiFileSelectSlot_Render", BindingFlags.NonPublic | BindingFlags.Static);
        string[] lines = Capture(() =>
        {
            using ILHook hook = new(new Action<OuiFileSelectSlot.Button>(LabelOnly).Method, manipulator.CreateDelegate<ILContext.Manipulator>());
            LabelOnly(Slot.Buttons[0]);
        });
        Assert.Contains($"(Error) {Tag} Could not find file time render CIL!", lines);
        Assert.Contains($"(Error) {Tag} [ldarg.0, ldfld string Celeste.OuiFileSelectSlot::Time]", lines);
        // The label outline is still recoloured even though the later time search failed, so
        // injections already made survive an error.
        Assert.Equal(Calc.HsvToColor(.5f, 1, .5f).ToString(), Outline(lines, "Begin"));
    }
}
