/*
 * Adds the map component to any map that has none once initialization finishes, so every finalized
 * map carries one.
 */
using HarmonyLib;
using Verse;

namespace TurretFriendlyFire
{
    [HarmonyPatch(typeof(Map), nameof(Map.FinalizeInit))]
    public static class Patch_Map_FinalizeInit
    {
        [HarmonyPostfix]
        public static void Postfix(Map __instance)
        {
            if (__instance.GetComponent<MapComp_TurretFriendlyFire>() == null)
                __instance.components.Add(new MapComp_TurretFriendlyFire(__instance));
        }
    }
}
