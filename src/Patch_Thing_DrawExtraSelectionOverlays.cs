/*
 * When a turret is selected and the preview option is on, draws a translucent green ring of the
 * safe radius around the hostile pawn under the mouse. The ring appears only if that turret's
 * protection is in effect and its current verb can hit the pawn from the turret's cell.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace TurretFriendlyFire
{
    [HarmonyPatch(typeof(Thing), nameof(Thing.DrawExtraSelectionOverlays))]
    public static class Patch_Thing_DrawExtraSelectionOverlays
    {
        [HarmonyPostfix]
        public static void Postfix(Thing __instance)
        {
            // The patch is on Thing, so it runs for every selected thing and non-turrets leave
            // here.
            var turret = __instance as Building_Turret;
            if (turret == null) return;

            var settings = Mod_TurretFriendlyFire.Settings;
            if (settings == null || !settings.showSafeRadiusPreview)
                return;

            var mapComp = turret.Map?.GetComponent<MapComp_TurretFriendlyFire>();
            if (mapComp == null || !mapComp.GetEffectiveSetting(turret))
                return;

            var mouseCell = UI.MouseCell();
            if (!mouseCell.IsValid || !mouseCell.InBounds(turret.Map))
                return;

            var pawn = mouseCell.GetFirstPawn(turret.Map);
            if (pawn == null || pawn.Faction == null || !pawn.Faction.HostileTo(Faction.OfPlayer) || pawn.Dead)
                return;

            if (!turret.CurrentEffectiveVerb.CanHitTargetFrom(turret.Position, pawn))
                return;

            // The ring is centred on the pawn's position, the same centre the targeting postfix
            // passes to HasFriendlyNearTarget.
            GenDraw.DrawRadiusRing(pawn.Position, settings.safeRadius,
                new Color(0.2f, 1.0f, 0.2f, 0.35f), c => true);
        }
    }
}
