// Stand-in for MonoMod.Cil and MonoMod.RuntimeDetour (not served here). No runtime IL rewriter is served here: an ILCursor
// edits the Mono.Cecil instruction list of the ILContext it is given, and nothing ever hands one a live method (the IL.*
// manipulators are stored, never run). A Hook is handed on to Lib.Harmony, which detours the method.
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;

namespace MonoMod.Cil
{
    public enum MoveType { Before, After, AfterLabel }

    public class ILLabel
    {
        public Instruction Target;
    }

    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public ILContext(MethodDefinition method) => Method = method;
        public MethodDefinition Method { get; }
        public Collection<Instruction> Instrs => Method.Body.Instructions;
        public ModuleDefinition Module => Method.Module;
    }

    public class ILCursor
    {
        public ILCursor(ILContext context) => Context = context;
        public ILContext Context { get; }
        public int Index { get; set; }
        public Collection<Instruction> Instrs => Context.Instrs;
        public Instruction Next => Index < Instrs.Count ? Instrs[Index] : null;

        public bool TryGotoNext(params Func<Instruction, bool>[] predicates) => TryGotoNext(MoveType.Before, predicates);
        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            for (var i = Index; i + predicates.Length <= Instrs.Count; i++)
                if (MatchesAt(i, predicates)) return Goto(i, predicates.Length, moveType);
            return false;
        }

        public bool TryGotoPrev(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            for (var i = Math.Min(Index - 1, Instrs.Count - predicates.Length); i >= 0; i--)
                if (MatchesAt(i, predicates)) return Goto(i, predicates.Length, moveType);
            return false;
        }

        private bool MatchesAt(int i, Func<Instruction, bool>[] predicates) => predicates.Select((p, k) => p(Instrs[i + k])).All(ok => ok);
        /// <summary>
        /// AfterLabel lands on the same index as Before and no branch is retargeted; MonoMod's
        /// AfterLabel also moves the labels that point at the matched instruction onto whatever is
        /// emitted next.
        /// </summary>
        private bool Goto(int i, int length, MoveType moveType) { Index = moveType == MoveType.After ? i + length : i; return true; }

        public ILLabel MarkLabel() => new() { Target = Next };
        public void Remove() => Instrs.RemoveAt(Index);
        public void RemoveRange(int count) { for (var i = 0; i < count; i++) Remove(); }

        public ILCursor Emit(OpCode opcode) => Insert(Instruction.Create(opcode));
        public ILCursor Emit(OpCode opcode, int value) => Insert(Instruction.Create(opcode, value));
        public ILCursor Emit(OpCode opcode, string value) => Insert(Instruction.Create(opcode, value));
        public ILCursor Emit(OpCode opcode, ILLabel label) => Insert(Instruction.Create(opcode, label.Target));
        public ILCursor Emit(OpCode opcode, MethodBase method) => Insert(Instruction.Create(opcode, Context.Module.ImportReference(method)));

        // MonoMod keeps the delegate and emits a call through it; here its method is called directly.
        public int EmitDelegate<T>(T callback) where T : Delegate
        {
            Emit(OpCodes.Call, callback.Method);
            return Index - 1;
        }

        private ILCursor Insert(Instruction instruction)
        {
            Instrs.Insert(Index++, instruction);
            return this;
        }
    }

    public static class ILPatternMatchingExt
    {
        private static bool Is(this Instruction i, OpCode a, OpCode b) => i.OpCode == a || i.OpCode == b;
        private static bool Branch(Instruction i, OpCode a, OpCode b, out ILLabel label)
        {
            label = i.Is(a, b) ? new ILLabel { Target = i.Operand as Instruction } : null;
            return label != null;
        }
        private static bool Member<T>(Instruction i, OpCode op, string name) =>
            i.OpCode == op && i.Operand is MemberReference m && m.Name == name && m.DeclaringType.FullName == typeof(T).FullName;
        private static int? Int(Instruction i) => i.OpCode.Code switch
        {
            Code.Ldc_I4_M1 => -1, Code.Ldc_I4_0 => 0, Code.Ldc_I4_1 => 1, Code.Ldc_I4_2 => 2, Code.Ldc_I4_3 => 3, Code.Ldc_I4_4 => 4,
            Code.Ldc_I4_5 => 5, Code.Ldc_I4_6 => 6, Code.Ldc_I4_7 => 7, Code.Ldc_I4_8 => 8,
            Code.Ldc_I4 => (int)i.Operand, Code.Ldc_I4_S => (sbyte)i.Operand, _ => null,
        };
        private static int? Index(Instruction i, Code short0, int count, Code s, Code l) =>
            i.OpCode.Code >= short0 && i.OpCode.Code < short0 + count ? i.OpCode.Code - short0
            : i.OpCode.Code == s || i.OpCode.Code == l ? i.Operand switch { ParameterDefinition p => p.Index, VariableDefinition v => v.Index, byte b => b, int n => n, _ => null } : null;

        public static bool MatchLdarg(this Instruction i, int index) => Index(i, Code.Ldarg_0, 4, Code.Ldarg_S, Code.Ldarg) == index;
        public static bool MatchLdloc(this Instruction i, int index) => Index(i, Code.Ldloc_0, 4, Code.Ldloc_S, Code.Ldloc) == index;
        public static bool MatchLdcI4(this Instruction i, int value) => Int(i) == value;
        public static bool MatchLdcR4(this Instruction i, float value) => i.OpCode == OpCodes.Ldc_R4 && (float)i.Operand == value;
        public static bool MatchLdstr(this Instruction i, string value) => i.OpCode == OpCodes.Ldstr && (string)i.Operand == value;
        public static bool MatchDup(this Instruction i) => i.OpCode == OpCodes.Dup;
        public static bool MatchRet(this Instruction i) => i.OpCode == OpCodes.Ret;
        public static bool MatchStelemRef(this Instruction i) => i.OpCode == OpCodes.Stelem_Ref;
        public static bool MatchLdelemRef(this Instruction i) => i.OpCode == OpCodes.Ldelem_Ref;
        public static bool MatchLdfld<T>(this Instruction i, string name) => Member<T>(i, OpCodes.Ldfld, name);
        public static bool MatchStfld<T>(this Instruction i, string name) => Member<T>(i, OpCodes.Stfld, name);
        public static bool MatchCall<T>(this Instruction i, string name) => Member<T>(i, OpCodes.Call, name);
        public static bool MatchCallvirt<T>(this Instruction i, string name) => Member<T>(i, OpCodes.Callvirt, name);
        public static bool MatchCall(this Instruction i, out MethodReference method) => (method = i.OpCode == OpCodes.Call ? i.Operand as MethodReference : null) != null;
        public static bool MatchBrfalse(this Instruction i, out ILLabel label) => Branch(i, OpCodes.Brfalse, OpCodes.Brfalse_S, out label);
        public static bool MatchBrtrue(this Instruction i, out ILLabel label) => Branch(i, OpCodes.Brtrue, OpCodes.Brtrue_S, out label);
        public static bool MatchBeq(this Instruction i, out ILLabel label) => Branch(i, OpCodes.Beq, OpCodes.Beq_S, out label);
        public static bool MatchBge(this Instruction i, out ILLabel label) => Branch(i, OpCodes.Bge, OpCodes.Bge_S, out label);
        public static bool MatchBle(this Instruction i, out ILLabel label) => Branch(i, OpCodes.Ble, OpCodes.Ble_S, out label);
        public static bool MatchBleUn(this Instruction i, out ILLabel label) => Branch(i, OpCodes.Ble_Un, OpCodes.Ble_Un_S, out label);
        public static bool MatchBlt(this Instruction i, out ILLabel label) => Branch(i, OpCodes.Blt, OpCodes.Blt_S, out label);
    }
}

namespace MonoMod.RuntimeDetour
{
    using HarmonyLib;

    // A detour from `from` to `to` (to's first parameter is the orig delegate, then the instance), for an instance method that
    // returns nothing: a Harmony prefix on `from` calls `to` and skips the original; orig runs the original body.
    public class Hook
    {
        private static readonly Dictionary<MethodBase, Hook> Detoured = new();
        private readonly MethodBase _from;
        private readonly Delegate _to;
        private readonly Delegate _orig;
        private bool _inOrig;

        public Hook(MethodBase from, Delegate to)
        {
            (_from, _to) = (from, to);
            _orig = Delegate.CreateDelegate(to.Method.GetParameters()[0].ParameterType, this, typeof(Hook).GetMethod(nameof(Orig), BindingFlags.NonPublic | BindingFlags.Instance)!);
            // A second Hook on the same method replaces the first in this map, so the first hook's
            // `to` is never called again; MonoMod chains several hooks on one method so each runs.
            Detoured[from] = this;
            new Harmony("MonoMod.RuntimeDetour.Hook").Patch(from, prefix: new HarmonyMethod(typeof(Hook), nameof(Prefix)));
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance)
        {
            var hook = Detoured[__originalMethod];
            // While orig runs, any call of the hooked method, a nested one or one from another
            // thread, runs the original body with no detour; under MonoMod only the call made
            // through orig bypasses the hook.
            if (hook._inOrig)
                return true;
            // An exception thrown by `to` reaches the caller wrapped in TargetInvocationException,
            // since DynamicInvoke wraps it; under MonoMod it propagates unwrapped.
            hook._to.DynamicInvoke(hook._orig, __instance);
            return false;
        }

        private void Orig(object self)
        {
            _inOrig = true;
            // The original is invoked with no arguments and its return value is dropped, so orig
            // fits only a method without parameters; MonoMod's orig passes the arguments it is
            // given.
            try { _from.Invoke(self, BindingFlags.DoNotWrapExceptions, null, null, null); }
            finally { _inOrig = false; }
        }
    }

    // An IL manipulation of a method: the project only keeps a list of them, and makes none.
    public class ILHook { }
}
