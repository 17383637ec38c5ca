/*
 * Postfix that is attached manually to turret IsValidTarget methods. It can only turn a valid
 * target invalid, never the reverse, and does so when the turret's effective setting is on and a
 * protected pawn stands within the safe radius of the target's position.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace TurretFriendlyFire
{
    public static class IsValidTargetPatch
    {
        public static void Postfix(ref bool __result, Thing t, Building_Turret __instance)
        {
            if (!__result || t == null || __instance == null) return;

            var settings = Mod_TurretFriendlyFire.Settings;
            if (settings == null) return;

            var mapComp = __instance.Map?.GetComponent<MapComp_TurretFriendlyFire>();
            if (mapComp == null) return;

            if (!mapComp.GetEffectiveSetting(__instance)) return;

            if (TurretHelper.HasFriendlyNearTarget(__instance.Map, t.Position, settings.safeRadius))
                __result = false;
        }
    }
}
