// Stand-in for the game itself, not shipped: it loads a mod folder as the game does (its Keyed
// strings, its Assemblies/*.dll, its Mod subclasses, then its [StaticConstructorOnStartup] classes)
// and takes the player's actions as typed commands, one a line, from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public static class Host
    {
        public static readonly List<Mod> Mods = new List<Mod>();
        public static readonly Dictionary<int, Thing> Things = new Dictionary<int, Thing>();
        static readonly Dictionary<string, Faction> factions = new Dictionary<string, Faction>
        {
            ["player"] = Faction.OfPlayer, ["ally"] = new Faction(), ["enemy"] = new Faction { hostile = true }, ["none"] = null,
        };
        static readonly Dictionary<Thing, string> specs = new Dictionary<Thing, string>();
        static int nextId = 1;
        static Mod page;
        static Mod Page => page ?? throw new InvalidOperationException("no settings page is open");

        public static void Main(string[] args)
        {
            Mod.ConfigFolder = args.Length > 1 ? args[1] : "Config";
            LoadMod(args.Length > 0 ? args[0] : ".");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim() == "" || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line.Trim());
                try { Run(line); }
                catch (Exception e) { Console.WriteLine($"Bad command ({e.GetType().Name}: {e.Message})"); }
            }
        }

        public static void LoadMod(string root)
        {
            // Only English Keyed strings are read, one key per child element; the game also loads
            // the mod's Defs and patches.
            foreach (var file in Directory.GetFiles(Path.Combine(root, "Languages", "English", "Keyed"), "*.xml"))
            {
                var doc = new XmlDocument();
                doc.Load(file);
                foreach (var e in doc.DocumentElement.ChildNodes.OfType<XmlElement>()) Translator.keyed[e.Name] = e.InnerText;
            }
            var types = Directory.GetFiles(Path.Combine(root, "Assemblies"), "*.dll").Select(LoadAssembly).SelectMany(a => a.GetTypes()).ToList();
            var content = new ModContentPack(root);
            foreach (var t in types.Where(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract))
                Mods.Add((Mod)Activator.CreateInstance(t, content));
            foreach (var t in types.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        }

        static Assembly LoadAssembly(string file)
        {
            try { return Assembly.Load(AssemblyName.GetAssemblyName(file)); }
            catch (FileNotFoundException) { return Assembly.LoadFrom(file); }
        }

        static int I(string s) => int.Parse(s);
        static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
        static Building_Turret Turret(string id) => (Building_Turret)Things[I(id)];

        public static Thing Spawn(string spec, int id = 0)
        {
            var w = spec.Split(' ');
            Thing thing;
            if (w[0] == "turret")
            {
                var projectile = new ProjectileProperties { explosionRadius = F(w[4]), damageAmountBase = I(w[5]), speed = F(w[6]) };
                thing = new Building_TurretGun { Faction = Faction.OfPlayer, AttackVerb = new Verb { range = F(w[3]), defaultProjectile = new ThingDef { projectile = projectile } } };
                if (w.Length > 7 && w[7] == "comp") thing.comps.Add(new CompTurretGun { parent = thing });
            }
            else if (w[0] == "pawn") thing = new Pawn { Faction = factions[w[3]], Dead = w.Length > 4 && w[4] == "dead" };
            else throw new ArgumentException("unknown command " + w[0]);
            thing.thingIDNumber = id > 0 ? id : nextId;
            nextId = Math.Max(nextId, thing.thingIDNumber + 1);
            Things[thing.thingIDNumber] = thing;
            specs[thing] = spec;
            Find.Maps.Last().Spawn(thing, new IntVec3(I(w[1]), 0, I(w[2])));
            return thing;
        }

        public static Map NewMap(int width, int height)
        {
            var map = new Map(width, height);
            Find.Maps.Add(map);
            return map;
        }

        static void Say(Map map) => Console.WriteLine($"Map {Find.Maps.IndexOf(map) + 1} ({map.Size.x} x {map.Size.z}), components: {string.Join(", ", map.components.Select(c => c.GetType().Name))}");

        /// <summary>
        /// The game redraws the page each frame and reads mouse clicks. Here a command draws it
        /// twice: first muted to apply the pending check, slide or press, then again to print the
        /// result.
        /// </summary>
        static void Draw(string check = null, float? slide = null, string press = null)
        {
            var mod = Page;
            var rect = new Rect { width = 900, height = 700 };
            (Listing_Standard.check, Listing_Standard.slide, Listing_Standard.press, Listing_Standard.quiet) = (check, slide, press, true);
            if (check != null || slide != null || press != null) mod.DoSettingsWindowContents(rect);
            (Listing_Standard.check, Listing_Standard.slide, Listing_Standard.press, Listing_Standard.quiet) = (null, null, null, false);
            Console.WriteLine("== " + mod.SettingsCategory() + " ==");
            mod.DoSettingsWindowContents(rect);
        }

        public static void Run(string line)
        {
            var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string rest = string.Join(" ", w.Skip(1));
            switch (w[0])
            {
                case "map":
                    var map = NewMap(I(w[1]), I(w[2]));
                    map.FinalizeInit();
                    Say(map);
                    break;
                case "turret":
                case "pawn":
                    var thing = Spawn(string.Join(" ", w));
                    Console.WriteLine($"#{thing.thingIDNumber} {w[0]} at {thing.Position}");
                    break;
                case "valid":
                    Console.WriteLine(Turret(w[1]).IsValidTarget(Things[I(w[2])]) ? "valid target" : "not a valid target");
                    break;
                case "gizmos":
                    var gizmos = Things[I(w[1])].GetGizmos().OfType<Command_Toggle>().ToList();
                    foreach (var g in gizmos) Console.WriteLine($"[{(g.isActive() ? "on" : "off")}] {g.defaultLabel}: {g.defaultDesc}");
                    if (gizmos.Count == 0) Console.WriteLine("no gizmos");
                    break;
                case "click":
                    var toggle = Things[I(w[1])].GetGizmos().OfType<Command_Toggle>().First();
                    toggle.toggleAction();
                    Console.WriteLine($"clicked {toggle.defaultLabel}: now {(toggle.isActive() ? "on" : "off")}");
                    break;
                case "select":
                    UI.mouseCell = new IntVec3(I(w[2]), 0, I(w[3]));
                    Console.WriteLine($"selected #{w[1]}, mouse at {UI.mouseCell}");
                    Things[I(w[1])].DrawExtraSelectionOverlays();
                    break;
                case "settings": page = Mods.First(); Draw(); break;
                case "check": Draw(check: rest); break;
                case "slide": Draw(slide: F(w[1])); break;
                case "press": Draw(press: rest); break;
                case "close":
                    Page.WriteSettings();
                    page = null;
                    Console.WriteLine("settings written");
                    break;
                case "save": Save(rest); break;
                case "load": Load(rest); Find.Maps.ForEach(Say); break;
                default: throw new ArgumentException("unknown command " + w[0]);
            }
        }

        /// <summary>
        /// Writes only each map's size, each thing's spawn command under its id, and the
        /// components' scribed fields, far less than a game save holds.
        /// </summary>
        public static void Save(string file)
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("savegame"));
            XmlElement Add(XmlNode parent, string name, string attribute, string value)
            {
                var e = (XmlElement)parent.AppendChild(doc.CreateElement(name));
                e.SetAttribute(attribute, value);
                return e;
            }
            foreach (var map in Find.Maps)
            {
                var m = Add(root, "map", "size", $"{map.Size.x} {map.Size.z}");
                foreach (var t in map.things) Add(m, "thing", "id", t.thingIDNumber.ToString()).InnerText = specs[t];
                foreach (var c in map.components) Scribe.Look(Add(m, "component", "Class", c.GetType().FullName), true, c.ExposeData);
            }
            doc.Save(file);
        }

        /// <summary>
        /// Unlike the game's loader, this replays the saved spawn commands with their ids, then
        /// creates each component by class name and reads its fields, and only after that calls
        /// FinalizeInit.
        /// </summary>
        public static void Load(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            Find.Maps.Clear();
            Things.Clear();
            specs.Clear();
            foreach (XmlElement m in doc.DocumentElement.ChildNodes)
            {
                var size = m.GetAttribute("size").Split(' ');
                var map = NewMap(I(size[0]), I(size[1]));
                foreach (XmlElement e in m.GetElementsByTagName("thing")) Spawn(e.InnerText, I(e.GetAttribute("id")));
                foreach (XmlElement e in m.GetElementsByTagName("component"))
                {
                    var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(e.GetAttribute("Class"))).First(t => t != null);
                    var comp = (MapComponent)Activator.CreateInstance(type, map);
                    Scribe.Look(e, false, comp.ExposeData);
                    map.components.Add(comp);
                }
                map.FinalizeInit();
            }
        }
    }
}
