// Stand-in for the game's Verse and UnityEngine types, not shipped: only the members that the
// add-on calls, plus what the stand-in game (Game.cs) needs to build a map, doing their small work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using RimWorld;
using UnityEngine;

namespace UnityEngine
{
    public struct Rect { public float x, y, width, height; }
    public struct Color { public float r, g, b, a; public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; } }
    public class Texture2D { public string name; }
}

namespace Verse
{
    public class StaticConstructorOnStartup : Attribute { }

    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);
        public bool IsValid => y >= 0;
        public float DistanceTo(IntVec3 o) => (float)Math.Sqrt((x - o.x) * (x - o.x) + (z - o.z) * (z - o.z));
        public override string ToString() => $"({x}, {z})";
    }

    public class Thing
    {
        public int thingIDNumber;
        public IntVec3 Position;
        public Map Map;
        public Faction Faction;
        public List<ThingComp> comps = new List<ThingComp>();
        public bool Spawned => Map != null;
        public virtual IEnumerable<Gizmo> GetGizmos() => comps.SelectMany(c => c.CompGetGizmosExtra());
        public virtual void DrawExtraSelectionOverlays() { }
    }

    public class Building : Thing
    {
        public override IEnumerable<Gizmo> GetGizmos() => base.GetGizmos();
    }

    public class Pawn : Thing { public bool Dead; }

    public class ThingComp
    {
        public Thing parent;
        public virtual IEnumerable<Gizmo> CompGetGizmosExtra() => Enumerable.Empty<Gizmo>();
    }

    public class ThingDef { public ProjectileProperties projectile; }

    public class ProjectileProperties
    {
        public float explosionRadius, speed;
        public int damageAmountBase;
        /// <summary>
        /// Ignores the weapon and the explanation and returns the base amount, while the game's
        /// version scales it by the weapon's damage multiplier.
        /// </summary>
        public int GetDamageAmount(Thing weapon, System.Text.StringBuilder explanation) => damageAmountBase;
    }

    public class Verb
    {
        public float range;
        public ThingDef defaultProjectile;
        /// <summary>
        /// Only straight distance against range counts here; the game's check also tests line of
        /// sight and minimum range.
        /// </summary>
        public bool CanHitTargetFrom(IntVec3 root, Thing target) => root.DistanceTo(target.Position) <= range;
    }

    public static class VerbUtility { public static ThingDef GetProjectile(this Verb verb) => verb.defaultProjectile; }

    public class Map
    {
        public IntVec3 Size;
        public List<Thing> things = new List<Thing>();
        public List<MapComponent> components = new List<MapComponent>();
        public MapPawns mapPawns;
        public ListerBuildings listerBuildings;
        public Map(int width, int height) { Size = new IntVec3(width, 1, height); mapPawns = new MapPawns(this); listerBuildings = new ListerBuildings(this); }
        public T GetComponent<T>() where T : MapComponent => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Empty body, while the game's version does the map's final setup.
        /// </summary>
        public virtual void FinalizeInit() { }
        public void Spawn(Thing thing, IntVec3 cell) { thing.Position = cell; thing.Map = this; things.Add(thing); }
    }

    public class MapPawns
    {
        readonly Map map;
        public MapPawns(Map map) => this.map = map;
        public IEnumerable<Pawn> AllPawnsSpawned => map.things.OfType<Pawn>().Where(p => p.Spawned);
    }

    public class ListerBuildings
    {
        readonly Map map;
        public ListerBuildings(Map map) => this.map = map;
        public IEnumerable<T> AllBuildingsColonistOfClass<T>() where T : Building => map.things.OfType<T>().Where(b => b.Faction == Faction.OfPlayer);
    }

    public class MapComponent
    {
        public Map map;
        public MapComponent(Map map) => this.map = map;
        public virtual void ExposeData() { }
    }

    public static class GenGrid
    {
        public static bool InBounds(this IntVec3 c, Map map) => c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;
    }

    public static class GridsUtility
    {
        public static Pawn GetFirstPawn(this IntVec3 c, Map map) => map.mapPawns.AllPawnsSpawned.FirstOrDefault(p => p.Position.x == c.x && p.Position.z == c.z);
    }

    public static class Find { public static List<Map> Maps = new List<Map>(); }

    public static class UI
    {
        public static IntVec3 mouseCell = IntVec3.Invalid;
        /// <summary>
        /// Returns a settable field instead of the cell under the real mouse, so a test or command
        /// can place the cursor.
        /// </summary>
        public static IntVec3 MouseCell() => mouseCell;
    }

    public class Gizmo { }

    public class Command_Toggle : Gizmo
    {
        public string defaultLabel, defaultDesc;
        public Texture2D icon;
        public Func<bool> isActive;
        public Action toggleAction;
        public int groupKey;
    }

    public static class Log
    {
        public static void Message(string text) => Console.WriteLine(text);
        public static void Error(string text) => Console.WriteLine("ERROR " + text);
    }

    public class MessageTypeDef { public string defName; }

    public static class Messages
    {
        public static void Message(string text, MessageTypeDef type, bool historical) => Console.WriteLine($"Message ({type.defName}): {text}");
    }

    public static class GenDraw
    {
        /// <summary>
        /// Prints one line instead of drawing, and never calls the validator, which the game uses
        /// to pick the ring's cells.
        /// </summary>
        public static void DrawRadiusRing(IntVec3 center, float radius, Color color, Func<IntVec3, bool> validator) =>
            Console.WriteLine($"Ring at {center} radius {radius:F1}, color {color.r:F2} {color.g:F2} {color.b:F2} {color.a:F2}");
    }

    public static class Translator
    {
        public static Dictionary<string, string> keyed = new Dictionary<string, string>();
        public static string Translate(this string key, params object[] args) => keyed.TryGetValue(key, out var text) ? string.Format(text, args) : key;
    }

    public class ModContentPack
    {
        public string RootDir;
        public ModContentPack(string rootDir) => RootDir = rootDir;
    }

    public class ModSettings { public virtual void ExposeData() { } }

    public abstract class Mod
    {
        public static string ConfigFolder = ".";
        ModSettings settings;
        /// <summary>
        /// The content pack is ignored, whereas the game's Mod keeps it as Content.
        /// </summary>
        protected Mod(ModContentPack content) { }
        /// <summary>
        /// The game's file name also carries the mod's identifier. Here it is Mod_ plus the class
        /// name only, so Mod_TurretFriendlyFire writes Mod_Mod_TurretFriendlyFire.xml.
        /// </summary>
        string SettingsFile => Path.Combine(ConfigFolder, "Mod_" + GetType().Name + ".xml");

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (settings != null) return (T)settings;
            settings = new T();
            if (File.Exists(SettingsFile))
            {
                var doc = new XmlDocument();
                doc.Load(SettingsFile);
                Scribe.Look(doc.DocumentElement, false, settings.ExposeData);
            }
            return (T)settings;
        }

        public virtual void WriteSettings()
        {
            if (settings == null) return;
            var doc = new XmlDocument();
            Scribe.Look((XmlElement)doc.AppendChild(doc.CreateElement("SettingsBlock")), true, settings.ExposeData);
            Directory.CreateDirectory(ConfigFolder);
            doc.Save(SettingsFile);
        }

        public virtual string SettingsCategory() => "";
        public virtual void DoSettingsWindowContents(Rect inRect) { }
    }

    public enum LookMode { Value }

    public static class Scribe
    {
        public static XmlElement node;
        public static bool saving;

        public static void Look(XmlElement at, bool save, Action expose)
        {
            var (oldNode, oldSaving) = (node, saving);
            (node, saving) = (at, save);
            try { expose(); }
            finally { (node, saving) = (oldNode, oldSaving); }
        }

        public static XmlElement Child(string label) => saving ? (XmlElement)node.AppendChild(node.OwnerDocument.CreateElement(label)) : node[label];
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            var n = Scribe.Child(label);
            if (Scribe.saving) n.InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
            else value = n == null ? defaultValue : (T)Convert.ChangeType(n.InnerText, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public static class Scribe_Collections
    {
        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyMode, LookMode valueMode)
        {
            var n = Scribe.Child(label);
            if (n == null) return;
            var loaded = new Dictionary<K, V>();
            var entries = Scribe.saving ? dict.Select(e => ((XmlElement)n.AppendChild(n.OwnerDocument.CreateElement("li")), e)).ToList()
                : n.ChildNodes.OfType<XmlElement>().Select(li => (li, default(KeyValuePair<K, V>))).ToList();
            foreach (var (li, e) in entries)
            {
                K key = e.Key;
                V value = e.Value;
                Scribe.Look(li, Scribe.saving, () => { Scribe_Values.Look(ref key, "key"); Scribe_Values.Look(ref value, "value"); });
                loaded[key] = value;
            }
            dict = loaded;
        }
    }

    // Draws the settings page as text rows. The stand-in game sets the player's pending input
    // (a checkbox label, a slider value or a button label) before a draw, as the rows take it.
    public class Listing_Standard
    {
        public static string check, press;
        public static float? slide;
        public static bool quiet;

        static void Row(string text) { if (!quiet) Console.WriteLine(text); }
        public void Begin(Rect rect) { }
        public void End() { }
        public void Gap(float height) { }
        public void Label(string text) => Row(text);

        public void CheckboxLabeled(string label, ref bool value, string tooltip = null)
        {
            if (label == check) value = !value;
            Row($"[{(value ? "x" : " ")}] {label}" + (tooltip == null ? "" : $" ({tooltip})"));
        }

        public float Slider(float value, float min, float max)
        {
            if (slide.HasValue) value = Math.Max(min, Math.Min(max, slide.Value));
            Row($"<{min} .. {value.ToString(CultureInfo.InvariantCulture)} .. {max}>");
            return value;
        }

        public bool ButtonText(string label)
        {
            Row($"[ {label} ]");
            return label == press;
        }
    }
}
