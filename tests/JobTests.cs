using System.IO;
using System.Linq;
using RimWorld;
using TurretFriendlyFire;
using Verse;
using Xunit;
using static Tests.Game;

namespace Tests
{
    public class JobTests
    {
        /// <summary>
        /// Gives the thing's one toggle gizmo, or null when it has none; SingleOrDefault throws if
        /// it offers two.
        /// </summary>
        static Command_Toggle Button(Thing t) => t.GetGizmos().OfType<Command_Toggle>().SingleOrDefault();

        [Fact]
        public void ProtectedTurretRefusesTargetNearProtectedPawn()
        {
            NewGame();
            var mortar = Mortar();
            var enemy = Pawn(15, 15, "enemy");
            Assert.True(mortar.IsValidTarget(enemy));
            // A colonist at (17, 17) stands 2.83 cells from the enemy, inside the default safe
            // radius of 3, so the shot must now be refused.
            Pawn(17, 17, "player");
            Assert.False(mortar.IsValidTarget(enemy));
            Mod_TurretFriendlyFire.Settings.globalToggle = false;
            Assert.True(mortar.IsValidTarget(enemy));
            Comp(mortar).SetOverride(mortar, true);
            Assert.False(mortar.IsValidTarget(enemy));
        }

        [Fact]
        public void ToggleButtonClickWritesOverride()
        {
            NewGame();
            var rifle = Rifle();
            var button = Button(rifle);
            Assert.Equal("Friendly fire guard: off", button.defaultLabel);
            Assert.StartsWith("Non-explosive turret", button.defaultDesc);
            button.toggleAction();
            Assert.True(Comp(rifle).GetOverride(rifle));
            Assert.True(button.isActive());
            // The clicked button keeps the label it was built with; only gizmos fetched anew show
            // the on state.
            Assert.Equal("Friendly fire guard: off", button.defaultLabel);
            Assert.Equal("Friendly fire guard: on", Button(rifle).defaultLabel);

            // A turret that also carries a CompTurretGun must show two toggles, against the single
            // one on the rifle.
            Assert.Equal(2, Host.Spawn("turret 8 8 25 1.9 50 40 comp").GetGizmos().OfType<Command_Toggle>().Count());
        }

        [Fact]
        public void ToggleButtonNeedsATurretOnAMapWithTheComponent()
        {
            var map = NewGame();
            var rifle = Rifle();
            var building = new Building();
            building.comps.Add(new CompTurretGun { parent = building });
            map.Spawn(building, new IntVec3(1, 0, 1));
            Assert.Null(Button(building));
            // The button needs the map component, and it also needs a map: with Map null the
            // turret is not spawned.
            map.components.Clear();
            Assert.Null(Button(rifle));
            rifle.Map = null;
            Assert.Null(Button(rifle));
        }

        [Fact]
        public void MapComponentAddedOnInitAndOverridesSavedWithTheMap()
        {
            var map = NewGame();
            map.FinalizeInit();
            Assert.Single(map.components);
            var rifle = Rifle();
            var mortar = Mortar(7, 7);
            Comp(rifle).SetOverride(rifle, true);
            Comp(mortar).SetOverride(mortar, false);
            var file = Path.GetTempFileName();
            Host.Save(file);
            Host.Load(file);
            var loaded = Find.Maps.Single();
            Assert.Single(loaded.components);
            // Host.Load builds new things under the saved ids, so each override is read for the
            // reloaded turret; loaded.things[0] only leads to the loaded map's component.
            bool? Loaded(Thing t) => Comp(loaded.things[0]).GetOverride((Building_Turret)Host.Things[t.thingIDNumber]);
            Assert.True(Loaded(rifle));
            Assert.False(Loaded(mortar));
        }

        [Fact]
        public void SettingsPageInputIsSavedAndLoaded()
        {
            NewGame();
            // The check flips the Pawns of no faction box, the slide sets the safe radius to 4.5,
            // and close writes the settings file.
            var page = Output(() => { Host.Run("settings"); Host.Run("check Pawns of no faction"); Host.Run("slide 4.5"); Host.Run("close"); });
            Assert.Contains("== Turret Friendly Fire ==", page);
            Assert.Contains("[x] Pawns of no faction", page);
            Assert.Contains("Safe radius: 4.5 cells", page);
            var played = Mod_TurretFriendlyFire.Settings;
            try
            {
                // A new mod instance is expected to load that file into the static Settings, so
                // finally puts the played object back.
                new Mod_TurretFriendlyFire(new ModContentPack(Root));
                Assert.True(Mod_TurretFriendlyFire.Settings.protectNeutral);
                Assert.Equal(4.5f, Mod_TurretFriendlyFire.Settings.safeRadius);
                Assert.True(Mod_TurretFriendlyFire.Settings.globalToggle);
            }
            finally { Mod_TurretFriendlyFire.Settings = played; }
        }

        [Fact]
        public void MissingSettingsKeyLoadsTheDefault()
        {
            NewGame();
            var played = Mod_TurretFriendlyFire.Settings;
            // The file name follows the stub's rule of Mod_ plus the class name. Only
            // protectAllied is written, so every other field must take its default.
            File.WriteAllText(Path.Combine(Mod.ConfigFolder, "Mod_Mod_TurretFriendlyFire.xml"), "<SettingsBlock><protectAllied>False</protectAllied></SettingsBlock>");
            try
            {
                var settings = new Mod_TurretFriendlyFire(new ModContentPack(Root)).GetSettings<ModSettings_TurretFF>();
                Assert.False(settings.protectAllied);
                Assert.Equal(3f, settings.safeRadius);
                Assert.True(settings.protectOwnFaction);
            }
            finally { Mod_TurretFriendlyFire.Settings = played; }
        }

        [Fact]
        public void BatchButtonsSetColonistExplosiveTurretsOnAllMaps()
        {
            NewGame();
            var first = Mortar();
            var rifle = Rifle(6, 6);
            var raider = Mortar(7, 7);
            raider.Faction = new Faction { hostile = true };
            var second = Host.NewMap(10, 10);
            second.FinalizeInit();
            var other = Mortar();
            // This third map never gets FinalizeInit. So the count of 2 means only first and
            // other; the hostile raider and the non-explosive rifle stay at null.
            Host.NewMap(10, 10);
            Mortar();
            var text = Output(() => { Host.Run("settings"); Host.Run("press Turn protection off"); });
            Assert.Contains("Protection set on 2 explosive turrets.", text);
            Assert.False(Comp(first).GetOverride(first));
            Assert.False(Comp(other).GetOverride(other));
            Assert.Null(Comp(rifle).GetOverride(rifle));
            Assert.Null(Comp(raider).GetOverride(raider));
            Output(() => Host.Run("press Turn protection on"));
            Assert.True(Comp(first).GetOverride(first));
        }

        [Fact]
        public void PreviewRingAroundHostilePawnUnderTheMouse()
        {
            NewGame();
            var mortar = Mortar();
            Pawn(15, 15, "enemy");
            string Draw(int x, int z) { UI.mouseCell = new IntVec3(x, 0, z); return Output(mortar.DrawExtraSelectionOverlays); }
            Assert.StartsWith("Ring at (15, 15) radius 3.0", Draw(15, 15));
            Pawn(4, 4, "player");
            Host.Spawn("pawn 6 6 enemy dead");
            Pawn(29, 29, "enemy");
            // No ring is drawn over a colonist, a dead enemy, an enemy 33.9 cells off and out of
            // range 25, or the off-map cell (30, 15), and none is drawn from a rifle.
            Assert.Equal("", Draw(4, 4));
            Assert.Equal("", Draw(6, 6));
            Assert.Equal("", Draw(29, 29));
            Assert.Equal("", Draw(30, 15));
            Assert.Equal("", Output(Rifle(8, 8).DrawExtraSelectionOverlays));
            Mod_TurretFriendlyFire.Settings.globalToggle = false;
            // With the global switch off, only the mortar's own override brings the ring back, and
            // the preview setting can still hide it.
            Assert.Equal("", Draw(15, 15));
            Comp(mortar).SetOverride(mortar, true);
            Assert.StartsWith("Ring at (15, 15)", Draw(15, 15));
            Mod_TurretFriendlyFire.Settings.showSafeRadiusPreview = false;
            Assert.Equal("", Draw(15, 15));
        }
    }

    public class RuleTests
    {
        [Theory]
        [InlineData("0.51 0 0", true)]
        [InlineData("0.5 151 501", true)]
        [InlineData("0.5 150 501", false)]
        [InlineData("0.5 151 500", false)]
        public void ExplosiveByRadiusOrByDamageAndSpeed(string projectile, bool explosive)
        {
            NewGame();
            // The spec appends explosion radius, damage and speed. At radius 0.5 both damage 151
            // and speed 501 are needed; 150 or 500 is not enough.
            Assert.Equal(explosive, TurretHelper.IsExplosiveTurret((Building_Turret)Host.Spawn("turret 5 5 25 " + projectile)));
        }

        [Fact]
        public void OverrideWinsElseExplosiveFollowsGlobalToggle()
        {
            NewGame();
            var mortar = Mortar();
            var rifle = Rifle(6, 6);
            var comp = Comp(mortar);
            Assert.True(comp.GetEffectiveSetting(mortar));
            Assert.False(comp.GetEffectiveSetting(rifle));
            Mod_TurretFriendlyFire.Settings.globalToggle = false;
            Assert.False(comp.GetEffectiveSetting(mortar));
            comp.SetOverride(mortar, true);
            comp.SetOverride(rifle, true);
            Assert.True(comp.GetEffectiveSetting(mortar) && comp.GetEffectiveSetting(rifle));
            Mod_TurretFriendlyFire.Settings.globalToggle = true;
            comp.SetOverride(mortar, false);
            Assert.False(comp.GetEffectiveSetting(mortar));
            comp.SetOverride(mortar, null);
            Assert.True(comp.GetEffectiveSetting(mortar));
        }

        [Fact]
        public void GuardLeavesTargetsAloneWhenNotInEffect()
        {
            var map = NewGame();
            var mortar = Mortar();
            var enemy = Pawn(15, 15, "enemy");
            Pawn(16, 16, "player");
            // An enemy at (29, 29) is 33.9 cells away, beyond the range of 25, so it is invalid
            // whatever the guard does.
            Assert.False(mortar.IsValidTarget(Pawn(29, 29, "enemy")));
            // The rifle is not explosive, so a colonist 1.41 cells from the enemy does not stop
            // it.
            Assert.True(Rifle(6, 6).IsValidTarget(enemy));
            map.components.Clear();
            Assert.True(mortar.IsValidTarget(enemy));
        }

        [Theory]
        [InlineData("pawn 17 17 player", null, true)]
        [InlineData("pawn 18 16 player", null, false)]
        [InlineData("pawn 15 16 player dead", null, false)]
        [InlineData("pawn 15 16 player", "protectOwnFaction", false)]
        [InlineData("pawn 15 16 ally", null, true)]
        [InlineData("pawn 15 16 ally", "protectAllied", false)]
        [InlineData("pawn 15 16 none", null, false)]
        [InlineData("pawn 15 16 none", "protectNeutral", true)]
        [InlineData("pawn 15 16 enemy", "protectNeutral", false)]
        public void GuardRefusesForProtectedBystandersOnly(string bystander, string switchedOption, bool refused)
        {
            NewGame();
            // Flips the named option from its default before the bystander spawns. By default, own
            // and allied pawns are protected and pawns of no faction are not. (18, 16) is 3.16
            // cells from the enemy, outside the radius of 3, while (15, 16) is 1 cell away.
            var field = switchedOption == null ? null : typeof(ModSettings_TurretFF).GetField(switchedOption);
            field?.SetValue(Mod_TurretFriendlyFire.Settings, !(bool)field.GetValue(Mod_TurretFriendlyFire.Settings));
            var mortar = Mortar();
            var enemy = Pawn(15, 15, "enemy");
            Host.Spawn(bystander);
            Assert.Equal(!refused, mortar.IsValidTarget(enemy));
        }
    }
}
