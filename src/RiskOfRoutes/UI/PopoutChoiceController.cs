/*
 * Keeps one option's checkbox visuals in step with its CheckboxState: at most one object in
 * checkboxStates is active, the icon is greyed while DefaultDisabled, and tier and isNegative
 * follow the tiered states. GetState maps a tier number and sign back to a CheckboxState, so
 * GetEnabledState recovers a tiered state from the stored fields even after the checkbox has moved
 * to a non-tiered state.
 */
using RiskOfRoutes.StageModifiers;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace RiskOfRoutes.UI
{
    public class PopoutChoiceController : MonoBehaviour
    {
        public HGButton hgButton;
        public Image image;
        public TooltipProvider tooltipProvider;

        public GameObject[] checkboxStates;

        /// <summary>
        /// Written only by UpdateState, so every assignment to currentIndex goes through the visual
        /// update.
        /// </summary>
        private CheckboxState _currentIndex;
        public GameObject[] usedStates; 

        public CheckboxState currentIndex
        {
            get => _currentIndex;
            set
            {
                UpdateState(value);
            }
        }
       
        public PopoutCycleOption cycleOption;

        public ModifierTier tier;
        public bool isNegative;

        public string defName;

        /// <summary>
        /// Deactivates the old state's object before activating the new one, indexed by the enum
        /// value, so checkboxStates must be ordered to match CheckboxState. States other than the
        /// six tiered ones, such as DefaultEnabled, leave tier and isNegative unchanged.
        /// </summary>
        public void UpdateState(CheckboxState newState)
        {
            //disable currently enabled object if not the default state
            if (_currentIndex != CheckboxState.DefaultDisabled)
            {
                var current = checkboxStates[(int)_currentIndex];
                if (current != null)
                {
                    current.SetActive(false);
                }
                
            }
            

            _currentIndex = newState;
            
            if (newState != CheckboxState.DefaultDisabled)
            {
                var next = checkboxStates[(int)_currentIndex];
                next.SetActive(true);
            }

            if (image != null) image.color = _currentIndex == CheckboxState.DefaultDisabled ? new Color(0.3f, 0.3f, 0.3f) : Color.white; 

            switch (newState)
            {
                case CheckboxState.Positive_Tier1:
                    tier = ModifierTier.Tier1;
                    isNegative = false;
                    break;
                case CheckboxState.Positive_Tier2:
                    tier = ModifierTier.Tier2;
                    isNegative = false;
                    break;
                case CheckboxState.Positive_Tier3:
                    tier = ModifierTier.Tier3;
                    isNegative = false;
                    break;
                case CheckboxState.Negative_Tier1:
                    tier = ModifierTier.Tier1;
                    isNegative = true;
                    break;
                case CheckboxState.Negative_Tier2:
                    tier = ModifierTier.Tier2;
                    isNegative = true;
                    break;
                case CheckboxState.Negative_Tier3:
                    tier = ModifierTier.Tier3;
                    isNegative = true;
                    break;

            }
        }

        public CheckboxState GetEnabledState() //get current state that is active
        {
            return GetState((int)tier, isNegative);
        }

        /// <summary>
        /// For example, GetState(2, true) gives Negative_Tier2; any tier outside 1 to 3 falls
        /// through to DefaultEnabled.
        /// </summary>
        public static CheckboxState GetState(int tier, bool isNegative)
        {
            if (isNegative)
            {
                if (tier == 1) return CheckboxState.Negative_Tier1;
                if (tier == 2) return CheckboxState.Negative_Tier2;
                if (tier == 3) return CheckboxState.Negative_Tier3;
            }
            else
            {
                if (tier == 1) return CheckboxState.Positive_Tier1;
                if (tier == 2) return CheckboxState.Positive_Tier2;
                if (tier == 3) return CheckboxState.Positive_Tier3;
            }

            return CheckboxState.DefaultEnabled;
        }
    }


}
