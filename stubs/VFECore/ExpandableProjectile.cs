// Stand-in for VFECore's expandable projectile: a beam that grows from its start towards its target and hits the cells of its line.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace VFECore
{
    public class ExpandableProjectileDef : ThingDef
    {
        public int lifeTimeDuration = 100, tickDamageRate = 5, tickFrameRate = 1;
        public List<string> stopWhenHitAt = new();
        public bool reachMaxRangeAlways;
        public float totalSizeScale = 1f;
        public ExpandableGraphicData graphicData = new();
    }

    public class ExpandableGraphicData
    {
        public List<string> texPathFadeOut = new();
        /// <summary>
        /// Gives one blank Material per listed path; VFECore loads each path's texture instead.
        /// </summary>
        public Material[] MaterialsFadeOut => texPathFadeOut.Select(_ => new Material()).ToArray();
    }

    public class ExpandableProjectile : Projectile
    {
        public bool customImpact, doFinalAnimations;
        public float maxRange;
        public int curDuration;
        public Vector3 StartingPosition, CurPosition;
        bool stopped;
        IntVec3 launcherCell;

        public new ExpandableProjectileDef def => (ExpandableProjectileDef)base.def;
        public bool pawnMoved => launcher is Pawn p && p.Position != launcherCell;
        public int TickFrameRate => def.tickFrameRate;
        public Material ProjectileMat { get; } = new();

        public override void Launch(Thing launcher, Vector3 origin, LocalTargetInfo usedTarget, LocalTargetInfo intendedTarget, ProjectileHitFlags hitFlags, Thing equipment = null)
        {
            base.Launch(launcher, origin, usedTarget, intendedTarget, hitFlags, equipment);
            StartingPosition = CurPosition = origin;
            launcherCell = launcher.Position;
        }

        public override void Tick()
        {
            if (!stopped)
            {
                var direction = destination - StartingPosition;
                float length = direction.magnitude;
                float reach = maxRange > 0 && (def.reachMaxRangeAlways || maxRange < length) ? maxRange : length;
                CurPosition = Vector3.MoveTowards(CurPosition, StartingPosition + direction * (reach / length), def.projectile.SpeedTilesPerTick);
                if (Find.TickManager.TicksGame % def.tickDamageRate == 0)
                    foreach (var cell in MakeProjectileLine(StartingPosition, CurPosition, Map))
                        DoDamage(cell);
            }
            if (Find.TickManager.TicksGame % TickFrameRate == 0 && ++curDuration > def.lifeTimeDuration) Destroy();
        }

        public virtual void DoDamage(IntVec3 pos) { }
        public bool IsDamagable(Thing t) => t != this && t.def.useHitPoints;
        public void StopMotion() => stopped = true;

        public HashSet<IntVec3> MakeProjectileLine(Vector3 start, Vector3 end, Map map)
        {
            var line = new HashSet<IntVec3> { start.ToIntVec3(), end.ToIntVec3() };
            line.UnionWith(GenSight.PointsOnLineOfSight(start.ToIntVec3(), end.ToIntVec3()));
            if (map != null) line.RemoveWhere(c => !c.InBounds(map));
            return line;
        }

        protected override void Impact(Thing hitThing, bool blockedByShield = false)
        {
            if (customImpact) hitThing?.TakeDamage(new DamageInfo(base.def.projectile.damageDef, DamageAmount, ArmorPenetration, -1f, launcher));
        }
    }
}
