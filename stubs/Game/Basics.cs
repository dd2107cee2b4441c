// Stand-in for the game's (RimWorld's) basic types: cells, ranges, random numbers, the log, targets and text helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RimWorld.Planet;
using UnityEngine;

namespace Verse
{
    public struct IntVec3 : IEquatable<IntVec3>
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public static IntVec3 Invalid => new(-1000, -1000, -1000);
        public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
        public bool Equals(IntVec3 other) => this == other;
        public override bool Equals(object obj) => obj is IntVec3 other && this == other;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public float DistanceTo(IntVec3 other) => MathF.Sqrt((x - other.x) * (x - other.x) + (z - other.z) * (z - other.z));
        public Vector3 ToVector3Shifted() => new(x + 0.5f, y, z + 0.5f);
        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class Vector3Utility
    {
        public static IntVec3 ToIntVec3(this Vector3 v) => new((int)MathF.Floor(v.x), 0, (int)MathF.Floor(v.z));
        public static float AngleToFlat(this Vector3 from, Vector3 to) => MathF.Atan2(to.z - from.z, to.x - from.x) * 180f / MathF.PI;
    }

    public struct IntRange
    {
        public int min, max;
        public IntRange(int min, int max) { this.min = min; this.max = max; }
        public static IntRange one => new(1, 1);
        public int RandomInRange => Rand.RangeInclusive(min, max);
        public override string ToString() => $"{min}~{max}";
    }

    public struct FloatRange
    {
        public float min, max;
        public FloatRange(float min, float max) { this.min = min; this.max = max; }
    }

    public static class Rand
    {
        static Random random = new();
        public static int Seed { set => random = new Random(value); }
        public static float Value => (float)random.NextDouble();
        public static bool Chance(float chance) => chance >= 1f || (chance > 0f && Value < chance);
        /// <summary>
        /// A max one below min gives min, and a max further below min makes Random.Next throw here;
        /// the game's Rand returns min whenever max is not above min.
        /// </summary>
        public static int RangeInclusive(int min, int max) => random.Next(min, max + 1);

        public static Vector3 InsideUnitCircleVec3
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Value * 2 - 1, 0, Value * 2 - 1);
                    if (v.magnitude <= 1) return v;
                }
            }
        }
    }

    /// <summary>
    /// Entries are only kept in memory for the caller to read and clear; nothing is shown or
    /// written to a log file as the game does.
    /// </summary>
    public static class Log
    {
        public static readonly List<(string kind, string text)> Entries = new();
        static readonly HashSet<int> usedKeys = new();
        public static IEnumerable<string> Errors => Entries.Where(e => e.kind == "Error").Select(e => e.text);
        public static void Message(string text) => Entries.Add(("Message", text));
        public static void Warning(string text) => Entries.Add(("Warning", text));
        public static void Error(string text) => Entries.Add(("Error", text));

        public static void ErrorOnce(string text, int key)
        {
            if (usedKeys.Add(key)) Error(text);
        }

        public static void Clear() => Entries.Clear();
    }

    public struct LocalTargetInfo
    {
        public Thing Thing;
        IntVec3 cell;
        public LocalTargetInfo(IntVec3 cell) { Thing = null; this.cell = cell; }
        public LocalTargetInfo(Thing thing) { Thing = thing; cell = IntVec3.Invalid; }
        public bool HasThing => Thing != null;
        public IntVec3 Cell => Thing?.Position ?? cell;
        public static implicit operator LocalTargetInfo(Thing t) => new(t);
        public static implicit operator LocalTargetInfo(IntVec3 c) => new(c);
        public static explicit operator LocalTargetInfo(GlobalTargetInfo t) => t.HasThing ? new(t.Thing) : new(t.Cell);
    }

    public struct TargetInfo
    {
        public Thing Thing;
        IntVec3 cell;
        Map map;
        public TargetInfo(IntVec3 cell, Map map, bool allowNullMap = false) { Thing = null; this.cell = cell; this.map = map; }
        public TargetInfo(Thing thing) { Thing = thing; cell = IntVec3.Invalid; map = null; }
        public IntVec3 Cell => Thing?.Position ?? cell;
        public Map Map => Thing?.MapHeld ?? map;
        public static implicit operator TargetInfo(Thing t) => new(t);
    }

    public class LookTargets
    {
        public readonly TargetInfo target;
        public LookTargets(IntVec3 cell, Map map) => target = new TargetInfo(cell, map);
    }

    public static class GenCollection
    {
        public static bool NullOrEmpty<T>(this ICollection<T> items) => items == null || items.Count == 0;

        public static T RandomElementByWeight<T>(this IEnumerable<T> items, Func<T, float> weight)
        {
            var list = items.ToList();
            float roll = Rand.Value * list.Sum(weight);
            foreach (var item in list)
            {
                roll -= weight(item);
                if (roll < 0) return item;
            }
            return list.Last();
        }
    }

    public static class GenText
    {
        public static string CapitalizeFirst(this string s) => string.IsNullOrEmpty(s) ? s : char.ToUpper(s[0]) + s.Substring(1);

        public static void AppendInNewLine(this StringBuilder sb, string text)
        {
            if (sb.Length > 0) sb.AppendLine();
            sb.Append(text);
        }

        /// <summary>
        /// Units are fixed English words, where the game translates them; with 60 ticks a second,
        /// 2500 an hour and 60000 a day, 5000 ticks gives "2 hours".
        /// </summary>
        public static string ToStringTicksToPeriod(this int ticks) =>
            ticks >= 60000 ? $"{ticks / 60000f:0.#} days" : ticks >= 2500 ? $"{ticks / 2500f:0.#} hours" : $"{ticks / 60f:0.#} seconds";

        public static string ToStringMassOffset(this float mass) => mass.ToString("+0.##;-0.##;0") + " kg";
    }
}

namespace RimWorld.Planet
{
    using Verse;

    public struct GlobalTargetInfo
    {
        public Thing Thing;
        IntVec3 cell;
        Map map;
        public GlobalTargetInfo(Thing thing) { Thing = thing; cell = IntVec3.Invalid; map = null; }
        public GlobalTargetInfo(IntVec3 cell, Map map) { Thing = null; this.cell = cell; this.map = map; }
        public bool HasThing => Thing != null;
        public IntVec3 Cell => Thing?.Position ?? cell;
        public Map Map => Thing?.MapHeld ?? map;
    }
}
