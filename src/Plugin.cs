using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace CraftingAndCookingDecluttered;

/// <summary>
/// What BepInEx creates. The ranking needs the game's databases, which come anew with each world,
/// so it starts from their Awake.
/// </summary>
[BepInPlugin(Guid, "CraftingAndCookingDecluttered", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    const string Guid = "craftingandcookingdecluttered";

    internal static ManualLogSource Log;

    /// <summary>
    /// Holds the overrides file and the dump.
    /// </summary>
    internal static string ConfigDir => Paths.ConfigPath;

    void Awake()
    {
        Log = Logger;
        new Harmony(Guid).PatchAll();
    }

    /// <summary>
    /// A new world drops the old ranking; DumpOnce waits by itself until both databases exist.
    /// </summary>
    [HarmonyPatch]
    static class DatabaseAwake
    {
        static IEnumerable<MethodBase> TargetMethods()
            => new[] { AccessTools.Method(typeof(ObjectDB), "Awake"), AccessTools.Method(typeof(ZNetScene), "Awake") };

        static void Postfix()
        {
            Biomes.Reset();
            Biomes.DumpOnce();
        }
    }
}
