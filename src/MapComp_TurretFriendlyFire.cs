/*
 * Stores per-turret overrides for one map, keyed by thingIDNumber, and saves them with the map.
 * The effective setting is the override when one exists; otherwise it is the global toggle for
 * explosive turrets and off for all others.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace TurretFriendlyFire
{
    public class MapComp_TurretFriendlyFire : MapComponent
    {
        /// <summary>
        /// Entries are removed only by SetOverride with a null value; nothing here drops them when
        /// a turret leaves the map.
        /// </summary>
        private Dictionary<int, bool> turretOverrides = new Dictionary<int, bool>();

        public MapComp_TurretFriendlyFire(Map map) : base(map) { }

        public bool? GetOverride(Building_Turret turret)
        {
            if (turretOverrides.TryGetValue(turret.thingIDNumber, out bool value))
                return value;
            return null;
        }

        public void SetOverride(Building_Turret turret, bool? value)
        {
            int id = turret.thingIDNumber;
            if (value.HasValue)
                turretOverrides[id] = value.Value;
            else
                turretOverrides.Remove(id);
        }

        public bool GetEffectiveSetting(Building_Turret turret)
        {
            bool? local = GetOverride(turret);
            if (local.HasValue) return local.Value;

            var settings = Mod_TurretFriendlyFire.Settings;
            if (settings == null) return false;

            // For example, an explosive turret with no override and the global toggle off yields
            // false, and a non-explosive one yields false either way.
            if (TurretHelper.IsExplosiveTurret(turret))
                return settings.globalToggle;

            return false;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Collections.Look(ref turretOverrides, "turretOverrides",
                LookMode.Value, LookMode.Value);
        }
    }
}
