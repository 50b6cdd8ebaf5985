using System;
using System.Collections.Generic;
using HG;
using UnityEngine;

namespace RiskOfRoutes.StageModifiers
{
    public class ModifierDef
    {
        public ModifierDef(string name, ModifierTier tier, float weight, Func<bool> scenarioCheckIsAvailable, bool isItem = false, bool isNegative = false, string[] conflicts = null, int stackNumber = -1)
        {
            this.name = name;

            this.tier = tier;

            this.weight = weight;

            isStackable = false;

            isDefault = true;

            this.isNegative = isNegative;

            this.isItem = isItem;

            conflictList = new List<string>();

            this.stackNumber = stackNumber;
            if (conflicts != null)
                foreach (var conflict in conflicts) conflictList.Add(conflict);

            if (scenarioCheckIsAvailable != null)
            {
                isAvailable = scenarioCheckIsAvailable; // Means functions exist and bind to the method

                if (scenarioCheckIsAvailable() == false) StageModifierCatalog.lunarDefaultBanList.Add(name);
            }

        }
        public ModifierDef(string name, ModifierTier tier = ModifierTier.Tier3, float weight = 1f, bool scenarioCheckIsAvailable = false, bool isNegative = false, string[] conflicts = null, int stackNumber = -1)
        {
            this.name = name;

            this.tier = tier;

            this.weight = weight;

            isStackable = false;

            isDefault = true;

            this.isNegative = isNegative;

            conflictList = new List<string>();

            this.stackNumber = stackNumber;
            if (conflicts != null)
                foreach (var conflict in conflicts) conflictList.Add(conflict);


            if (scenarioCheckIsAvailable == false) StageModifierCatalog.lunarDefaultBanList.Add(name);


        }

        public ModifierDef()
        {

        }

        public Func<bool> isAvailable = () => true; // this is assigned and arrow is done inside constructor
        public string name;

        public ModifierTier tier;

        public float weight;

        public bool isStackable;

        public bool isDefault;

        public bool isNegative;

        public bool isArtifact;

        public bool isItem;

        public List<string> conflictList;

        public int stackNumber;

        public Sprite spriteIcon;

        public string nameToken;
        public string descriptionToken;
    }
}
