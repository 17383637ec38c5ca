/*
 * Holds the add-on's player options and saves them. Each Scribe default equals the field
 * initializer, so a missing key loads the same value a fresh setup starts with.
 */
using Verse;

namespace TurretFriendlyFire
{
    public class ModSettings_TurretFF : ModSettings
    {
        public bool globalToggle = true;
        /// <summary>
        /// Measured in cells as straight-line distance from the target's cell.
        /// </summary>
        public float safeRadius = 3.0f;
        public bool protectOwnFaction = true;
        public bool protectAllied = true;
        public bool protectNeutral = false;
        public bool showSafeRadiusPreview = true;

        public override void ExposeData()
        {
            Scribe_Values.Look(ref globalToggle, "globalToggle", true);
            Scribe_Values.Look(ref safeRadius, "safeRadius", 3.0f);
            Scribe_Values.Look(ref protectOwnFaction, "protectOwnFaction", true);
            Scribe_Values.Look(ref protectAllied, "protectAllied", true);
            Scribe_Values.Look(ref protectNeutral, "protectNeutral", false);
            Scribe_Values.Look(ref showSafeRadiusPreview, "showSafeRadiusPreview", true);
            base.ExposeData();
        }
    }
}
