/*
 * Registers a "Mystery" artifact and hooks pickup and shop code so that, while the artifact is
 * enabled, pickups hide what they are. InitializeArtifact fills in the ArtifactDef, registers it
 * through R2API and installs five On hooks; calling it twice would add every hook twice. With the
 * artifact on, shop terminals and pickup displays are marked hidden before the original code runs.
 * Pickup names read "???", inspect info is withheld, and hidden display models are raised after
 * each frame's update.
 */
using System;
using System.Linq;
using BepInEx;
using RoR2;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection.Emit;


namespace RiskOfRoutes
{
    public class MysteryArtifact
    {
        public static RoR2.ArtifactDef Mystery = ScriptableObject.CreateInstance<ArtifactDef>();
        public static void InitializeArtifact()
        {
            MysteryArtifact.Mystery.nameToken = "ARTIFACT_MYSTERY_NAME";
            MysteryArtifact.Mystery.descriptionToken = "ARTIFACT_MYSTERY_DESCRIPTION";
            MysteryArtifact.Mystery.smallIconDeselectedSprite = AssetManager.mysteryDisabled;
            MysteryArtifact.Mystery.smallIconSelectedSprite = AssetManager.mysteryEnabled;
            MysteryArtifact.Mystery.cachedName = "Mystery";
            R2API.ContentAddition.AddArtifactDef(MysteryArtifact.Mystery);

            On.RoR2.PickupDisplay.RebuildModel += PickupDisplay_RebuildModel;

            On.RoR2.GenericPickupController.GetDisplayName += GenericPickupController_GetDisplayName;

            On.RoR2.GenericPickupController.GetInspectInfoProvider += GenericPickupController_GetInspectInfoProvider;

            On.RoR2.ShopTerminalBehavior.Start += ShopTerminalBehavior_Start;

            On.RoR2.PickupDisplay.Update += PickupDisplay_Update;
        }

        private static void PickupDisplay_Update(On.RoR2.PickupDisplay.orig_Update orig, PickupDisplay self)
        {
            orig(self);
            // The other hooks call RunArtifactManager.instance without this check, so they rely on
            // a run being in progress.
            if (RunArtifactManager.instance && RunArtifactManager.instance.IsArtifactEnabled(MysteryArtifact.Mystery))
                if (self.hidden && self.modelObject) {
                    var terminal = self.GetComponentInParent<ShopTerminalBehavior>();
                    if (terminal && terminal.name.Contains("Duplicator")) {
                        // Duplicator terminals raise the hidden model by one unit, and everything
                        // else by 0.1. The offset is applied after the original update has run.
                        self.modelObject.transform.localPosition += Vector3.up * 1f;
                    } else {
                        self.modelObject.transform.localPosition += Vector3.up * 0.1f;
                    }
                }
        }

        private static void ShopTerminalBehavior_Start(On.RoR2.ShopTerminalBehavior.orig_Start orig, ShopTerminalBehavior self)
        {
            if (RunArtifactManager.instance.IsArtifactEnabled(MysteryArtifact.Mystery))
            {
                // Set before the original Start so that Start already sees the terminal as hidden.
                self.hidden = true;
            }
            orig(self);
        }

        private static IInspectInfoProvider GenericPickupController_GetInspectInfoProvider(On.RoR2.GenericPickupController.orig_GetInspectInfoProvider orig, GenericPickupController self)
        {
            // Returning null gives the pickup no inspect panel.
            if (RunArtifactManager.instance.IsArtifactEnabled(MysteryArtifact.Mystery)) return null;
            return orig(self);
        }

        private static string GenericPickupController_GetDisplayName(On.RoR2.GenericPickupController.orig_GetDisplayName orig, GenericPickupController self)
        {
            if (RunArtifactManager.instance.IsArtifactEnabled(MysteryArtifact.Mystery)) return "???";
            return orig(self);
        }

        private static void PickupDisplay_RebuildModel(On.RoR2.PickupDisplay.orig_RebuildModel orig, PickupDisplay self, GameObject modelObjectOverride)
        {
            if (RunArtifactManager.instance.IsArtifactEnabled(MysteryArtifact.Mystery))
            {
                    // Set before the original rebuild so the model is built in its hidden form.
                    self.hidden = true;
            }
            orig(self, modelObjectOverride);
        }
    }
}
