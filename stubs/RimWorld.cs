// Stand-in for the game's RimWorld types, not shipped: only the members that the add-on calls,
// doing their small work.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public class Faction
    {
        public static readonly Faction OfPlayer = new Faction();
        public bool hostile;
        /// <summary>
        /// Unlike the game's relation-based check, two distinct factions are hostile here if either
        /// is flagged hostile; null never is.
        /// </summary>
        public bool HostileTo(Faction other) => other != null && other != this && (hostile || other.hostile);
    }

    public abstract class Building_Turret : Building
    {
        public Verb AttackVerb { get; set; }
        public Verb CurrentEffectiveVerb => AttackVerb;
        public abstract bool IsValidTarget(Thing t);
    }

    public class Building_TurretGun : Building_Turret
    {
        public override bool IsValidTarget(Thing t) => t.Spawned && !(t is Pawn p && p.Dead) && AttackVerb.CanHitTargetFrom(Position, t);
    }

    public class CompTurretGun : ThingComp
    {
        public override IEnumerable<Gizmo> CompGetGizmosExtra() => Enumerable.Empty<Gizmo>();
    }

    public static class MessageTypeDefOf { public static readonly MessageTypeDef NeutralEvent = new MessageTypeDef { defName = "NeutralEvent" }; }

    [StaticConstructorOnStartup]
    public static class TexCommand
    {
        public static readonly Texture2D Attack = new Texture2D { name = "Attack" }, ForbidOff = new Texture2D { name = "ForbidOff" };
    }
}
