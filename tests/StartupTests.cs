/*
 * Loads the add-on once per test run, keeps what its startup printed, and gives the tests helpers
 * to capture console output, start a fresh map and spawn a standard mortar, rifle or pawn.
 * Parallel runs are off because the host, the map list, the settings and Console.Out are shared
 * statics.
 */
using System;
using System.IO;
using System.Linq;
using RimWorld;
using TurretFriendlyFire;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Loads the add-on once for the run, from the mod folder, as the stand-in game does.
    public static class Game
    {
        public static readonly string Root, StartupLog;

        static Game()
        {
            // Walks up from the test binary's folder to the first folder with an Assemblies
            // subfolder. TrimEnd keeps a trailing slash from making GetDirectoryName return the
            // same folder.
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(Root, "Assemblies"))) Root = Path.GetDirectoryName(Root.TrimEnd('/'));
            Mod.ConfigFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tff-tests-" + Guid.NewGuid())).FullName;
            StartupLog = Output(() => Host.LoadMod(Root));
        }

        public static string Output(Action action)
        {
            var old = Console.Out;
            var text = new StringWriter();
            Console.SetOut(text);
            try { action(); }
            finally { Console.SetOut(old); }
            return text.ToString();
        }

        public static Map NewGame()
        {
            _ = StartupLog;
            Find.Maps.Clear();
            // Reading settings from an empty element gives every field its default, which undoes
            // what earlier tests set.
            Scribe.Look(new System.Xml.XmlDocument().CreateElement("empty"), false, Mod_TurretFriendlyFire.Settings.ExposeData);
            var map = Host.NewMap(30, 30);
            map.FinalizeInit();
            return map;
        }

        /// <summary>
        /// An explosion radius of 1.9 makes this turret explosive; the rifle's radius 0, damage 10
        /// and speed 70 do not.
        /// </summary>
        public static Building_Turret Mortar(int x = 5, int z = 5) => (Building_Turret)Host.Spawn($"turret {x} {z} 25 1.9 50 40");
        public static Building_Turret Rifle(int x = 5, int z = 5) => (Building_Turret)Host.Spawn($"turret {x} {z} 25 0 10 70");
        public static Pawn Pawn(int x, int z, string faction) => (Pawn)Host.Spawn($"pawn {x} {z} {faction}");
        public static MapComp_TurretFriendlyFire Comp(Thing t) => t.Map.GetComponent<MapComp_TurretFriendlyFire>();
    }

    public class StartupTests
    {
        [Fact]
        public void StartupAppliesThePatchesAndLogs()
        {
            Assert.Contains("[TFF] Patched IsValidTarget on 1 turret types", Game.StartupLog);
            Assert.Contains("[TFF] All patches applied successfully", Game.StartupLog);
            Assert.DoesNotContain("Failed", Game.StartupLog);
            Assert.NotNull(Mod_TurretFriendlyFire.Settings);
        }
    }
}
