/*
 * ModifierDef holds the data for one stage modifier: its name, tier, selection weight,
 * availability check, icon, text tokens, conflict names and stacking flags. Its two constructors
 * set the same fields, and only the second also replaces the availability predicate. ModifierInfo
 * is a smaller record of a name, an integer tier, a sign and a default flag.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace RiskOfRoutes.StageModifiers
{
    public class ModifierDef
    {
        public string name;

        public ModifierTier tier;

        /// <summary>
        /// No constructor sets cost, so it stays 0 unless assigned afterwards.
        /// </summary>
        public int cost;

        public float weight;

        /// <summary>
        /// The default predicate always returns true, and only the second constructor overwrites
        /// it, even with null if null is passed.
        /// </summary>
        public Func<bool> isAvailable = () => true;

        public Sprite spriteIcon;

        public string nameToken;

        public string descriptionToken;

        /// <summary>
        /// Starts empty, so a null conflicts argument leaves an empty list rather than null; the
        /// constructors append each given name in order, duplicates included.
        /// </summary>
        public List<string> conflictList = new();

        /// <summary>
        /// -1 is the default both here and in the constructor parameters.
        /// </summary>
        public int maxStack = -1;

        public bool isNegative = false;

        public bool isArtifact = false;

        public bool isStackable = false;

        /// <summary>
        /// Based on the assumption that the modifier's cost will implicitly change depending on the difficulty selected
        /// </summary>
        public ModifierDef(string name, ModifierTier tier, float weight = 1f, bool isStackable = false, bool isNegative = false, string[] conflicts = null, int maxStack = -1)
        {
            this.name = name;
            this.tier = tier;
            this.weight = weight;
            this.isNegative = isNegative;
            this.isStackable = isStackable;
            this.maxStack = maxStack;

            if (conflicts != null)
            {
                foreach (var conflict in conflicts)
                {
                    conflictList.Add(conflict);
                }
            }
        }

        /// <summary>
        /// Based on the assumption that the modifier's cost will implicitly change depending on the difficulty selected
        /// </summary>
        public ModifierDef(string name, ModifierTier tier, float weight, Func<bool> isAvailable, bool isStackable = false, bool isNegative = false, string[] conflicts = null, int maxStack = -1)
        {
            // Matches the first constructor except that isAvailable is taken from the caller.
            this.name = name;
            this.tier = tier;
            this.weight = weight;
            this.isNegative = isNegative;
            this.isAvailable = isAvailable;
            this.isStackable = isStackable;
            this.maxStack = maxStack;

            if (conflicts != null)
            {
                foreach (var conflict in conflicts)
                {
                    conflictList.Add(conflict);
                }
            }
        }
    }

    public class ModifierInfo
    {
        public string name;
        public int tier;
        public bool isNegative;
        public bool isDefault;

        /// <summary>
        /// Unlike ModifierDef, isNegative defaults to true here, and tier is a plain int rather
        /// than a ModifierTier.
        /// </summary>
        public ModifierInfo(string name, int tier, bool isNegative = true, bool isDefault = false)
        {
            this.name = name;
            this.tier = tier;
            this.isNegative = isNegative;
            this.isDefault = isDefault;
        }
    }
}
