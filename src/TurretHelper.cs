/*
 * Decides which turrets count as explosive from their attack verb's projectile, and scans a map's
 * spawned pawns for one near a cell whose faction standing the settings protect.
 */
using RimWorld;
using Verse;

namespace TurretFriendlyFire
{
    public static class TurretHelper
    {
        public static bool IsExplosiveProjectile(ThingDef projDef)
        {
            if (projDef?.projectile == null) return false;
            var props = projDef.projectile;

            // Explosion radius above half a cell is enough; otherwise damage above 150 and speed
            // above 500 are both needed, for example damage 200 at speed 600.
            if (props.explosionRadius > 0.5f) return true;

            int damage = props.GetDamageAmount(null, null);
            if (damage > 150 && props.speed > 500f) return true;

            return false;
        }

        public static bool IsExplosiveTurret(Building_Turret turret)
        {
            if (turret == null) return false;
            Verb verb = turret.AttackVerb;
            if (verb == null) return false;
            ThingDef projDef = verb.GetProjectile();
            return projDef != null && IsExplosiveProjectile(projDef);
        }

        /// <summary>
        /// Returns true if there is a faction-protected pawn within 'radius' of 'cell'.
        /// </summary>
        public static bool HasFriendlyNearTarget(Map map, IntVec3 cell, float radius)
        {
            if (map == null) return false;
            var settings = Mod_TurretFriendlyFire.Settings;
            if (settings == null) return false;

            // Checks every spawned pawn on each call and stops at the first match; with radius 3,
            // a pawn offset (2,2) at about 2.83 counts but one at (3,1) at about 3.16 does not.
            foreach (var p in map.mapPawns.AllPawnsSpawned)
            {
                if (p == null || p.Dead || !p.Spawned) continue;
                if (p.Position.DistanceTo(cell) > radius) continue;
                if (!IsFriendly(p, settings)) continue;
                return true;
            }
            return false;
        }

        private static bool IsFriendly(Pawn pawn, ModSettings_TurretFF settings)
        {
            // Order matters here: factionless pawns follow the neutral option, and any other
            // non-hostile faction falls under the allied option.
            if (pawn.Faction == null) return settings.protectNeutral;
            if (pawn.Faction == Faction.OfPlayer) return settings.protectOwnFaction;
            if (!pawn.Faction.HostileTo(Faction.OfPlayer)) return settings.protectAllied;
            return false;
        }
    }
}
