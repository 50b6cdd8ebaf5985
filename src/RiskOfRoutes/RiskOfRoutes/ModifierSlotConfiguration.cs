/*
 * Holds two tier-to-count maps, one for positive and one for negative modifiers, both starting
 * empty.
 */
using System.Collections.Generic;
using RiskOfRoutes.StageModifiers;

namespace SamplePlugin
{
    //------------------Modifiers---------------------


    public class ModifierSlotConfiguration
    {
      
        public Dictionary<ModifierTier, int> positive = new Dictionary<ModifierTier, int>();
        public Dictionary<ModifierTier, int> negative = new Dictionary<ModifierTier, int>();
    }
}
