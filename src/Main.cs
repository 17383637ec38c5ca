/*
 * At game startup, applies the attribute-driven Harmony patches in this assembly, then scans
 * loaded assemblies and attaches the target-validity postfix to the IsValidTarget method of each
 * concrete turret type; an exception anywhere in startup is logged, not thrown. The mod class
 * loads the saved settings into a static field that the patches and the map component read, and
 * draws the settings page. The page's bulk buttons write per-turret overrides into each map's
 * component, for colonist turrets judged explosive.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace TurretFriendlyFire
{
    [StaticConstructorOnStartup]
    public static class Main
    {
        static Main()
        {
            try
            {
                var harmony = new Harmony("TurretFriendlyFire.Patch");
                harmony.PatchAll(Assembly.GetExecutingAssembly());
                // Runs after PatchAll because IsValidTargetPatch carries no HarmonyPatch
                // attribute, so this manual pass is the only place its postfix gets attached.
                PatchAllDerivedTurrets(harmony);
                Log.Message("[TFF] All patches applied successfully");
            }
            catch (System.Exception ex)
            {
                // An exception from either step lands here, and any patches applied before it stay
                // in place.
                Log.Error("[TFF] Failed to apply patches: " + ex);
            }
        }

        private static void PatchAllDerivedTurrets(Harmony harmony)
        {
            // Counts distinct methods patched, not turret types found, so several subclasses
            // sharing one inherited method add one.
            int patched = 0;
            // Keyed on full type name, so a second type with the same full name in another
            // assembly is skipped.
            var visited = new System.Collections.Generic.HashSet<string>();
            // Subclasses that do not override IsValidTarget resolve to the same inherited method;
            // without this set the postfix would be attached, and run, once per such subclass.
            var patchedMethods = new System.Collections.Generic.HashSet<MethodBase>();
            var postfix = new HarmonyMethod(
                typeof(IsValidTargetPatch).GetMethod("Postfix"));

            foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    var asmName = asm.FullName;
                    // Framework and Harmony assemblies are skipped by name prefix or substring
                    // only to shorten the scan; none of their types derive from Building_Turret.
                    if (asmName.StartsWith("System") || asmName.StartsWith("Microsoft")
                        || asmName.StartsWith("Unity") || asmName.StartsWith("mscorlib")
                        || asmName.StartsWith("Mono") || asmName.Contains("Harmony"))
                        continue;

                    // GetTypes can throw for an assembly with unloadable types; the outer catch
                    // then skips that whole assembly.
                    foreach (var type in asm.GetTypes())
                    {
                        try
                        {
                            if (!visited.Add(type.FullName)) continue;
                            // Abstract types are skipped, but the method resolved for a concrete
                            // subclass may be declared on an abstract base, which is then patched
                            // through it.
                            if (!typeof(Building_Turret).IsAssignableFrom(type) || type.IsAbstract)
                                continue;

                            // AccessTools.Method also searches base types, so this often returns
                            // an inherited declaration rather than one on this type.
                            var method = AccessTools.Method(type, nameof(Building_Turret.IsValidTarget));
                            if (method != null && !method.IsAbstract && patchedMethods.Add(method))
                            {
                                harmony.Patch(method, postfix: postfix);
                                patched++;
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }

            Log.Message("[TFF] Patched IsValidTarget on " + patched + " turret types");
        }
    }

    public class Mod_TurretFriendlyFire : Mod
    {
        public static ModSettings_TurretFF Settings;

        public Mod_TurretFriendlyFire(ModContentPack content) : base(content)
        {
            // The static field stays null until this constructor runs, which is why every reader
            // checks Settings for null.
            Settings = GetSettings<ModSettings_TurretFF>();
        }

        public override string SettingsCategory() => "TurretFriendlyFire.ModName".Translate();

        public override void DoSettingsWindowContents(UnityEngine.Rect inRect)
        {
            var listing = new Listing_Standard();
            listing.Begin(inRect);

            listing.CheckboxLabeled("TurretFriendlyFire.GlobalToggle".Translate(),
                ref Settings.globalToggle, "TurretFriendlyFire.GlobalToggleDesc".Translate());
            listing.Gap(12f);

            listing.Label("TurretFriendlyFire.SafeRadius".Translate(Settings.safeRadius.ToString("F1")));
            // The range is 0.5 to 30 cells, and the value is stored unrounded while the label
            // shows one decimal.
            Settings.safeRadius = listing.Slider(Settings.safeRadius, 0.5f, 30f);
            listing.Gap(12f);

            listing.CheckboxLabeled("TurretFriendlyFire.ShowPreview".Translate(),
                ref Settings.showSafeRadiusPreview, "TurretFriendlyFire.ShowPreviewDesc".Translate());
            listing.Gap(12f);

            listing.Label("TurretFriendlyFire.FactionHeader".Translate());
            listing.CheckboxLabeled("TurretFriendlyFire.ProtectOwnFaction".Translate(),
                ref Settings.protectOwnFaction);
            listing.CheckboxLabeled("TurretFriendlyFire.ProtectAllied".Translate(),
                ref Settings.protectAllied);
            listing.CheckboxLabeled("TurretFriendlyFire.ProtectNeutral".Translate(),
                ref Settings.protectNeutral);
            listing.Gap(16f);

            listing.Label("TurretFriendlyFire.BatchHeader".Translate());
            if (listing.ButtonText("TurretFriendlyFire.BatchOn".Translate())) ApplyToAllExplosiveTurrets(true);
            if (listing.ButtonText("TurretFriendlyFire.BatchOff".Translate())) ApplyToAllExplosiveTurrets(false);

            listing.End();
        }

        /// <summary>
        /// Only colonist turrets whose projectile counts as explosive get an override, and maps
        /// without the component are skipped. The count is turrets written, for example two maps
        /// holding 3 and 1 explosive turrets report 4.
        /// </summary>
        private static void ApplyToAllExplosiveTurrets(bool enabled)
        {
            int count = 0;
            foreach (var map in Find.Maps)
            {
                var comp = map.GetComponent<MapComp_TurretFriendlyFire>();
                if (comp == null) continue;
                foreach (var turret in map.listerBuildings.AllBuildingsColonistOfClass<Building_Turret>())
                {
                    if (TurretHelper.IsExplosiveTurret(turret))
                    {
                        comp.SetOverride(turret, enabled);
                        count++;
                    }
                }
            }

            Messages.Message("TurretFriendlyFire.AppliedMessage".Translate(count),
                MessageTypeDefOf.NeutralEvent, false);
        }
    }
}
