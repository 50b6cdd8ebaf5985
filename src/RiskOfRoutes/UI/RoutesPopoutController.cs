/*
 * RoutesPopoutController runs a popout of clickable choices for the definitions in defList, in one
 * of two ways depending on cycleOption. In Default mode a choice only toggles its name in banList,
 * and that set is written back to configString. In every other mode a choice cycles through signed
 * tiers kept as DefInfo entries in moddedList, which UpdateModded serializes into moddedConfig.
 * Populate creates one choice per definition and wires its click cycle. The default, all and none
 * buttons wired in Start rewrite the lists and config in bulk, then call UpdateContainer to
 * refresh every choice. The lists and config entries are used without null checks, so they must be
 * assigned before Start or Populate runs.
 */
using System.Collections.Generic;
using System.Linq;
using HG;
using RiskOfRoutes.StageModifiers;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RiskOfRoutes.UI
{
    public class RoutesPopoutController : MonoBehaviour
    {
        public GameObject defaultButton;

        public GameObject allButton;

        public GameObject noneButton;

        public RectTransform container;

        public PopoutCycleOption cycleOption;

        public LanguageTextMeshController title;

        public LanguageTextMeshController subtitle;

        /// <summary>
        /// The definitions on show; each becomes one choice in Populate, and the three bulk buttons
        /// act only on these names.
        /// </summary>
        public HashSet<DefInfo> defList;

        /// <summary>
        /// Names turned off in Default mode; every Default-mode change rewrites configString from
        /// this set.
        /// </summary>
        public HashSet<string> banList;

        /// <summary>
        /// Optional; when it is null, the default button simply re-enables every listed definition.
        /// </summary>
        public HashSet<string> defaultBanList;

        /// <summary>
        /// Chosen tier and sign per name for non-Default modes; a name is absent while its choice
        /// is DefaultDisabled.
        /// </summary>
        public HashSet<DefInfo> moddedList;

        public BepInEx.Configuration.ConfigEntry<string> moddedConfig;

        public BepInEx.Configuration.ConfigEntry<string> configString;

        /// <summary>
        /// When true, the enabled state comes from each choice's GetEnabledState instead of plain
        /// DefaultEnabled.
        /// </summary>
        public bool checkboxShowInfo;

        public void Start()
        {
            var defaultButton = this.defaultButton.GetComponent<HGButton>();
            defaultButton.onClick.AddListener(() =>
            {
                Log.Info("CLicked on default button");

                if (cycleOption == PopoutCycleOption.Default)
                {
                    // Only this popout's names are reset, so bans on names outside defList
                    // survive; the names that defaultBanList lists are then banned again.
                    banList.ExceptWith(defList.Select(info => info.name));
                    if (defaultBanList != null)
                    {
                        foreach (DefInfo info in defList)
                        {
                            if (defaultBanList.Contains(info.name)) banList.Add(info.name);
                        }
                    }
                    configString.Value = string.Join(", ", banList);
                }
                else
                {
                    // Outside Default mode, "default" means no modded entries, so every choice
                    // falls back to DefaultDisabled.
                    moddedList.Clear();
                    moddedConfig.Value = UpdateModded();
                }
                UpdateContainer();
            });

            var allButton = this.allButton.GetComponent<HGButton>();
            allButton.onClick.AddListener(() =>
            {
                Log.Info("CLicked on all button");
                if (cycleOption == PopoutCycleOption.Default)
                {
                    foreach (DefInfo info in defList)
                    {
                        banList.Remove(info.name);
                    }
                    configString.Value = string.Join(", ", banList);
                }
                else
                {
                    moddedList.Clear();
                    foreach (DefInfo info in defList)
                    {
                        // Every definition is added at Tier1, negative only in Negative mode; in
                        // the Positive and All modes it is positive.
                        moddedList.Add(new DefInfo
                        {
                            name = info.name,
                            tier = ModifierTier.Tier1,
                            isNegative = cycleOption == PopoutCycleOption.Negative
                        });
                        banList.Remove(info.name);
                    }
                    moddedConfig.Value = UpdateModded();
                }

                UpdateContainer();
            });

            var noneButton = this.noneButton.GetComponent<HGButton>();
            noneButton.onClick.AddListener(() =>
            {
                Log.Info("Clicked on none button");
                if (cycleOption == PopoutCycleOption.Default)
                {
                    // Removing and then adding leaves every listed name in banList, so every
                    // Default-mode choice ends up disabled.
                    foreach (DefInfo info in defList)
                    {
                        banList.Remove(info.name);
                    }

                    foreach (DefInfo info in defList)
                    {
                        banList.Add(info.name);
                    }
                    configString.Value = string.Join(", ", banList);
                }
                else
                {
                    // Same as the default button outside Default mode: the modded list is emptied.
                    moddedList.Clear();
                    moddedConfig.Value = UpdateModded();
                }

                UpdateContainer();
            });
        }

        /// <summary>
        /// Re-derives each child's state from the lists without touching click handlers; children
        /// without a PopoutChoiceController are skipped.
        /// </summary>
        public void UpdateContainer()
        {
            Log.Info("Updating container");

            foreach (Transform tr in this.container.transform)
            {
                var rc = tr.gameObject.GetComponent<PopoutChoiceController>();

                if (rc == null)
                {
                    continue;
                }

                else if (this.cycleOption == PopoutCycleOption.Default)
                {
                    if (checkboxShowInfo)
                        rc.currentIndex = banList.Contains(rc.defName) ? CheckboxState.DefaultDisabled : rc.GetEnabledState();
                    else
                        rc.currentIndex = banList.Contains(rc.defName) ? CheckboxState.DefaultDisabled : CheckboxState.DefaultEnabled;
                }
                else
                {
                    // Matches by name; if the set holds several entries with this name, the first
                    // one found decides the state.
                    var info = moddedList.FirstOrDefault(info => info.name == rc.defName);
                    if (info != null)
                    {
                        rc.currentIndex = PopoutChoiceController.GetState((int)info.tier, info.isNegative);
                    }
                    else
                    {
                        rc.currentIndex = CheckboxState.DefaultDisabled;
                    }
                }
            }
        }

        /// <summary>
        /// Each entry becomes name=sign=tier, so a negative entry named X gives "X=-=" followed by
        /// the integer value of its tier; the entries are joined with commas.
        /// </summary>
        public string UpdateModded()
        {
            List<string> configList = new();
            foreach (DefInfo info in moddedList)
            {
                string sign = info.isNegative ? "-" : "+";
                configList.Add($"{info.name}={sign}={(int)info.tier}");
            }
            return string.Join(",", configList);
        }

        /// <summary>
        /// The cycle array is picked from cycleOption here and captured by each click handler, so
        /// lists and mode must be set before this runs.
        /// </summary>
        public void Populate()
        {
            foreach (DefInfo def in defList)
            {
                if (def == null)
                {
                    continue;
                }

                GameObject go = UnityEngine.Object.Instantiate(AssetManager.CreatePopoutChoicePrefab(), container, false);
                go.SetActive(true);

                var rc = go.GetComponent<PopoutChoiceController>();
                // A choice without a controller or an image ends the whole method, so definitions
                // after it get no choice.
                if (rc == null || rc.image == null) return;

                rc.defName = def.name;
                rc.tier = def.tier;
                rc.isNegative = def.isNegative;

                CheckboxState enabled = this.checkboxShowInfo ? rc.GetEnabledState() : CheckboxState.DefaultEnabled;

                // Each array gives the order a click steps through, and each starts with
                // DefaultDisabled so a full cycle comes back to off.
                CheckboxState[] defaultArray = new CheckboxState[]
                {
                    CheckboxState.DefaultDisabled,
                    enabled
                };

                CheckboxState[] allArray = new CheckboxState[]
                {
                    CheckboxState.DefaultDisabled,
                    CheckboxState.Positive_Tier1,
                    CheckboxState.Positive_Tier2,
                    CheckboxState.Positive_Tier3,
                    CheckboxState.Negative_Tier1,
                    CheckboxState.Negative_Tier2,
                    CheckboxState.Negative_Tier3,
                };

                CheckboxState[] negativeArray = new CheckboxState[]
                {
                    CheckboxState.DefaultDisabled,
                    CheckboxState.Negative_Tier1,
                    CheckboxState.Negative_Tier2,
                    CheckboxState.Negative_Tier3,
                };

                CheckboxState[] positiveArray = new CheckboxState[]
                {
                    CheckboxState.DefaultDisabled,
                    CheckboxState.Positive_Tier1,
                    CheckboxState.Positive_Tier2,
                    CheckboxState.Positive_Tier3,
                };

                if (def.sprite != null)
                    rc.image.sprite = def.sprite;
                else
                    rc.image.sprite = AssetManager.placeholderIcon;

                if (rc.tooltipProvider != null)
                {
                    rc.tooltipProvider.titleToken = def.nameToken;
                    rc.tooltipProvider.bodyToken = def.descriptionToken;
                    rc.tooltipProvider.titleColor = def.tooltipColor;
                }

                if (rc.hgButton != null)
                {
                    // Clears handlers already on the button so that one click advances exactly one
                    // step.
                    rc.hgButton.onClick.RemoveAllListeners();

                    CheckboxState[] currentArray = new CheckboxState[0];
                    // Any option not matched below falls back to the two-state Default cycle.
                    if (this.cycleOption == PopoutCycleOption.Default)
                        currentArray = defaultArray;
                    else if (this.cycleOption == PopoutCycleOption.Negative)
                        currentArray = negativeArray;
                    else if (this.cycleOption == PopoutCycleOption.Positive)
                        currentArray = positiveArray;
                    else if (this.cycleOption == PopoutCycleOption.All)
                        currentArray = allArray;
                    else
                        currentArray = defaultArray;

                    // Same rules as UpdateContainer, so the first click finds the starting state
                    // in the array.
                    if (cycleOption == PopoutCycleOption.Default)
                    {
                        rc.currentIndex = banList.Contains(def.name) ? CheckboxState.DefaultDisabled : enabled;
                    }
                    else
                    {
                        DefInfo info = moddedList.FirstOrDefault(info => info.name == def.name);
                        if (info != null)
                        {
                            rc.currentIndex = PopoutChoiceController.GetState((int)info.tier, info.isNegative);
                        }
                        else
                        {
                            rc.currentIndex = CheckboxState.DefaultDisabled;
                        }
                    }

                    CheckboxState option = rc.currentIndex;
                    // If the starting state is not in this mode's array, for example a negative
                    // modded entry in Positive mode, no handler is attached and the choice does
                    // nothing when clicked.
                    int index = System.Array.IndexOf(currentArray, option);
                    if (index == -1)
                    {
                        Log.Error($"option {option} is not present in array with values:");
                        foreach (var val in currentArray)
                        {
                            Log.Info($"\t{val}");
                        }
                        continue;
                    }

                    rc.hgButton.onClick.AddListener(() =>
                    {
                        int length = currentArray.Length;
                        Log.Info($"Array length: {currentArray.Length}");
                        if (length == 0) return;

                        int configIndex = System.Array.IndexOf(currentArray, rc.currentIndex);
                        if (configIndex == -1)
                        {
                            Log.Error("fwck");
                            return;
                        }

                        // Wraps around: in Negative mode, Negative_Tier3 sits at index 3, so
                        // (3+1)%4 = 0 gives DefaultDisabled.
                        int newIndex = (configIndex + 1) % length;
                        var newOption = currentArray[newIndex];

                        rc.currentIndex = newOption;
                        if (cycleOption == PopoutCycleOption.Default)
                        {
                            if (rc.currentIndex == CheckboxState.DefaultDisabled)
                                banList.Add(rc.defName);
                            else
                                banList.Remove(rc.defName);

                            configString.Value = string.Join(",", banList);
                            Log.Info($"Config got {configString.Value}");
                        }
                        else
                        {
                            // Any entry for this name is removed first, so the set keeps at most
                            // one per name; it is added again unless the new state is off.
                            moddedList.RemoveWhere(info =>
                            {
                                return info.name == rc.defName;
                            });

                            if (rc.currentIndex != CheckboxState.DefaultDisabled)
                            {
                                // Tier and sign come from rc's fields, set from the definition in
                                // Populate, not from the newly chosen state.
                                moddedList.Add(new DefInfo()
                                {
                                    name = rc.defName,
                                    isNegative = rc.isNegative,
                                    tier = rc.tier
                                });
                            }

                            moddedConfig.Value = UpdateModded();
                            Log.Info($"Config got {moddedConfig.Value}");
                        }
                    });
                }
            }
        }
    }
}
