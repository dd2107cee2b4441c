/*
 * Mod entry point: applies every Harmony patch in the assembly and registers Multiplayer sync
 * methods when multiplayer is active. Then, by reflection, it turns on the RangedAnimals flag of
 * the Features object on a type named MVCF.MVCF if that type is present.
 */
using HarmonyLib;
using Multiplayer.API;
using System;
using System.Linq;
using Verse;

namespace ScaledWorld
{
    public class ScaledWorldMod : Mod
    {
        public static readonly bool UsingGiddyUp;

        public static Harmony Harmony { get; private set; }

        public ScaledWorldMod(ModContentPack content) : base(content)
        {
            Harmony = new Harmony("ScaledWorld.Abilities.harmony");
            Harmony.PatchAll();

            // multiplayer
            if (MP.enabled)
            {
                MP.RegisterAll();
            }

            // mvcf animals
            var mvcfType = AccessTools.TypeByName("MVCF.MVCF");
            if (mvcfType == null)
            {
                return;
            }
            var featuresField = AccessTools.DeclaredField(mvcfType, "Features");
            if (featuresField == null || !featuresField.IsStatic)
            {
                return;
            }
            var featuresStaticObj = featuresField.GetValue(null);
            if (featuresStaticObj == null)
            {
                return;
            }
            var rangedAnimalsField = AccessTools.DeclaredField(featuresStaticObj.GetType(), "RangedAnimals");
            if (rangedAnimalsField == null || rangedAnimalsField.FieldType != typeof(bool))
            {
                return;
            }

            rangedAnimalsField.SetValue(featuresStaticObj, true);
        }

        static ScaledWorldMod()
        {
            // Set once, before any instance exists, from a case-insensitive match of an active
            // mod's package id; a null id counts as no match.
            UsingGiddyUp = ModsConfig.ActiveModsInLoadOrder.Any(static mod => mod.PackageId?.ToLower() == "exampleauthor.giddyup");
        }
    }
}
