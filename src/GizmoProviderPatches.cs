/*
 * Appends a per-turret toggle button to the gizmos of turret buildings, and to the gizmos of a
 * CompTurretGun whose parent is a turret building. GizmoMaker builds the button from the map
 * component. The label and description are fixed when the button is made, while isActive and
 * toggleAction look the component up again on each call. A click writes an explicit override,
 * which from then on takes precedence over the explosive-based default.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using Verse;

namespace TurretFriendlyFire
{
    [HarmonyPatch(typeof(Building), nameof(Building.GetGizmos))]
    public static class Patch_Building_GetGizmos
    {
        [HarmonyPostfix]
        public static IEnumerable<Gizmo> Postfix(IEnumerable<Gizmo> __result, Building __instance)
        {
            // The original gizmos pass through first, so the toggle is yielded after them.
            foreach (var g in __result) yield return g;

            if (__instance is Building_Turret turret)
            {
                var cmd = GizmoMaker.Make(turret);
                if (cmd != null) yield return cmd;
            }
        }
    }

    [HarmonyPatch(typeof(CompTurretGun), nameof(CompTurretGun.CompGetGizmosExtra))]
    public static class Patch_CompTurretGun_Gizmos
    {
        [HarmonyPostfix]
        public static IEnumerable<Gizmo> Postfix(IEnumerable<Gizmo> __result, CompTurretGun __instance)
        {
            foreach (var g in __result) yield return g;

            var turret = __instance.parent as Building_Turret;
            if (turret != null)
            {
                var cmd = GizmoMaker.Make(turret);
                if (cmd != null) yield return cmd;
            }
        }
    }

    public static class GizmoMaker
    {
        public static Command_Toggle Make(Building_Turret turret)
        {
            var mapComp = turret.Map?.GetComponent<MapComp_TurretFriendlyFire>();
            // A turret with no map or no component gets no button, and both callers then yield
            // nothing.
            if (mapComp == null) return null;

            bool explosive = TurretHelper.IsExplosiveTurret(turret);
            // The label text is chosen from this value, so it reflects the state when the gizmo
            // list was built, not later clicks.
            bool current = mapComp.GetEffectiveSetting(turret);

            return new Command_Toggle
            {
                defaultLabel = ("TurretFriendlyFire.PerTurret" + (current ? "On" : "Off")).Translate(),
                defaultDesc = (explosive
                    ? "TurretFriendlyFire.PerTurretDescExplosive"
                    : "TurretFriendlyFire.PerTurretDescNormal").Translate(),
                icon = explosive ? TexCommand.Attack : TexCommand.ForbidOff,
                isActive = () =>
                {
                    var comp = turret.Map?.GetComponent<MapComp_TurretFriendlyFire>();
                    return comp != null && comp.GetEffectiveSetting(turret);
                },
                toggleAction = () =>
                {
                    var comp = turret.Map?.GetComponent<MapComp_TurretFriendlyFire>();
                    if (comp != null)
                        comp.SetOverride(turret, !comp.GetEffectiveSetting(turret));
                },
                groupKey = 89762341
            };
        }
    }
}
