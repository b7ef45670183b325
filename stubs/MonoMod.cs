// Stand-in for MonoMod's IL hooks: a small replacement that hands the IL patching on to Harmony,
// with Harmony's CodeInstruction as the instruction type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace MonoMod.Cil
{
    public enum MoveType { AfterLabel, After }

    /// <summary>The body of the method being hooked, one instruction an entry.</summary>
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public List<CodeInstruction> Instrs { get; }

        public ILContext(IEnumerable<CodeInstruction> instrs) => Instrs = instrs.ToList();

        public override string ToString() => string.Join(Environment.NewLine, Instrs);
    }

    public class ILCursor
    {
        public ILCursor(ILContext context) => Instrs = context.Instrs;

        public int Index { get; set; }
        public List<CodeInstruction> Instrs { get; }
        public CodeInstruction Next => Index < Instrs.Count ? Instrs[Index] : null;

        /// <summary>
        /// Finds from the cursor the first run of consecutive instructions that match the predicates in order and
        /// moves the cursor to its first instruction (AfterLabel) or after it (After); where none is found the
        /// cursor stays and false is returned.
        /// </summary>
        public bool TryGotoNext(MoveType moveType, params Func<CodeInstruction, bool>[] predicates)
        {
            for (int start = Index; start + predicates.Length <= Instrs.Count; start++)
                if (predicates.Select((match, i) => match(Instrs[start + i])).All(matched => matched))
                {
                    Index = moveType == MoveType.After ? start + predicates.Length : start;
                    return true;
                }
            return false;
        }

        /// <summary>Inserts a call to the delegate at the cursor and moves past it.</summary>
        public void EmitDelegate<T>(T cb) where T : Delegate => Instrs.Insert(Index++, CodeInstruction.CallClosure(cb));
    }

    public static class ILPatternMatchingExt
    {
        static bool Match(CodeInstruction instr, OpCode opcode, Type type, string name)
            => instr.opcode == opcode && instr.operand is MemberInfo member && member.DeclaringType == type && member.Name == name;

        public static bool MatchLdloc(this CodeInstruction instr, int index) => instr.IsLdloc() && instr.LocalIndex() == index;
        public static bool MatchLdfld<T>(this CodeInstruction instr, string name) => Match(instr, OpCodes.Ldfld, typeof(T), name);
        public static bool MatchCall<T>(this CodeInstruction instr, string name) => Match(instr, OpCodes.Call, typeof(T), name);
        public static bool MatchNewobj<T>(this CodeInstruction instr) => Match(instr, OpCodes.Newobj, typeof(T), ".ctor");
        public static bool MatchLdarg0(this CodeInstruction instr) => instr.IsLdarg(0);
        public static bool MatchLdcR4(this CodeInstruction instr, float value) => instr.Is(OpCodes.Ldc_R4, value);
    }
}

namespace MonoMod.RuntimeDetour
{
    using MonoMod.Cil;

    /// <summary>
    /// Edits a method's body at once through a Harmony transpiler; disposing it restores the original body.
    /// One hook a method: Harmony's transpilers are static, so the manipulator is kept by method.
    /// </summary>
    public class ILHook : IDisposable
    {
        static readonly Dictionary<MethodBase, ILContext.Manipulator> manipulators = new();
        readonly Harmony harmony = new($"MonoMod.ILHook.{Guid.NewGuid()}");
        readonly MethodBase method;

        public ILHook(MethodBase method, ILContext.Manipulator manipulator)
        {
            this.method = method;
            manipulators[method] = manipulator;
            harmony.Patch(method, transpiler: new HarmonyMethod(typeof(ILHook), nameof(Transpiler)));
        }

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instrs, MethodBase original)
        {
            ILContext il = new(instrs);
            manipulators[original](il);
            return il.Instrs;
        }

        public void Dispose()
        {
            harmony.UnpatchAll(harmony.Id);
            manipulators.Remove(method);
        }
    }
}
