// Adds HarmonyX's Harmony.CreateAndPatchAll, which Lib.Harmony (the real package used here) lacks,
// and hands it on to Lib.Harmony.
using System;
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyCreateAndPatchAll
    {
        extension(Harmony)
        {
            /// <summary>Makes a Harmony with the id, or a generated one, and applies the assembly's patches.</summary>
            public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId = null)
            {
                var harmony = new Harmony(harmonyInstanceId ?? "harmony-auto-" + Guid.NewGuid());
                harmony.PatchAll(assembly);
                return harmony;
            }
        }
    }
}
