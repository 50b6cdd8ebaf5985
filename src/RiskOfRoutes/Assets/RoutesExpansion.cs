/*
 * Registers a custom expansion and, while a run has it enabled, hooks game events so that stage
 * exits carry route data held by a RoutePortalManager. When a teleporter finishes charging, one
 * route portal is spawned near it for each available route node, each aimed at a weighted random
 * next stage. Portals spawned by the director, the bazaar's shop and arena portals and seer
 * stations, and the arena's exit portal are each set up with a destination, a route node and a
 * choice of whether stage modifiers apply. InitializeExpansion must run first: it adds
 * RoutePortalManager to the prefabs, and the handlers look that component up on fresh instances
 * and log an error or return when it is absent. State is shared through the static expansion def
 * and the StageModifierDirector singleton's route map and current node.
 */
using System;
using System.Collections.Generic;
using RoR2;
using BepInEx;
using UnityEngine;
using UnityEngine.AddressableAssets;
using R2API;
using global::RiskOfRoutes.Helpers;
using System.Linq;
using static RoR2.ExpansionManagement.ExpansionDef;
using static RiskOfRoutes.Log;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using RoR2.ExpansionManagement;
using static RouteMap;
using UnityEngine.UI;
using static RoR2.RoR2Content.Artifacts;

namespace RiskOfRoutes
{
    public class RoutesExpansion
    {
        /// <summary>
        /// Created once, when the class is first used, so the instance registered with
        /// ContentAddition is the same one every IsExpansionEnabled check below tests against.
        /// </summary>
        public static ExpansionDef routesExpansion = ScriptableObject.CreateInstance<ExpansionDef>();


        /// <summary>
        /// Must be called only once. Every handler is attached with +=, and
        /// AddHologramControllerToTeleporter calls AddComponent without checking for an existing
        /// one, so a second call would run each hook twice and stack duplicate hologram
        /// controllers. networkedObj becomes the expansion's run behavior prefab. The AssetManager
        /// sprites are read at this moment, so they must already be loaded.
        /// </summary>
        public static void InitializeExpansion(GameObject networkedObj)
        {

            routesExpansion.nameToken = "EXPANSION_ROUTES_NAME";
            routesExpansion.descriptionToken = "EXPANSION_ROUTES_DESCRIPTION";

            routesExpansion.iconSprite = AssetManager.expansionIcon;
            routesExpansion.disabledIconSprite = AssetManager.lockedIcon;
            routesExpansion.runBehaviorPrefab = networkedObj;
            ContentAddition.AddExpansionDef(routesExpansion);

            // onTeleporterChargedGlobal is a plain event that passes only the interaction. The
            // lines after it are On hooks that wrap the game's methods, and every wrapper calls
            // orig before doing its own work.
            TeleporterInteraction.onTeleporterChargedGlobal += TeleporterEventSpawnRoutePortals;
            On.RoR2.TeleporterInteraction.OnInteractionBegin += TeleporterGetRoutePortal;
            On.RoR2.DirectorCore.TrySpawnObject += OnVanillaPortalSpawn;
            On.RoR2.BazaarController.Start += ReplaceBazaarExits;
            On.RoR2.ArenaMissionController.OnStartServer += ReplaceArenaExitPortal;
            On.RoR2.SeerStationController.SetRunNextStageToTarget += UpdateShopExitDestination;
            // The components go onto the loaded prefab assets, so every instance made from them
            // afterward already carries them. The Replace methods depend on this when they call
            // GetComponent on freshly instantiated copies.
            AddRouteManagersToPortalPrefabs();
            AddHologramControllerToTeleporter();
        }

        /// <summary>
        /// Runs on the server after the arena mission starts. It swaps the arena's exit portal for
        /// a fresh one that rolls stage modifiers and does not rely on the scene exit
        /// (isExitFromArena is true).
        /// </summary>
        private static void ReplaceArenaExitPortal(On.RoR2.ArenaMissionController.orig_OnStartServer orig, ArenaMissionController self)
        {
            orig(self);
            if (!Run.instance.IsExpansionEnabled(routesExpansion)) return;



            GameObject arenaPortalObject = null;
            // Passing true also finds inactive objects, so a portal that stays hidden until the
            // event ends is still found.
            SceneExitController[] sceneExits = GameObject.FindObjectsOfType<SceneExitController>(true);

            foreach (SceneExitController sceneExit in sceneExits)
            {
                if (sceneExit.gameObject.name.Contains("Arena"))
                {
                    arenaPortalObject = sceneExit.gameObject;
                    Log.Info("ReplaceBazaarExits: Found arena portal with name " + sceneExit.gameObject.name);
                }
                // Stops at the first name match. If nothing matches, null is passed on, and
                // ReplaceArenaPortal logs an error and returns.
                if (arenaPortalObject != null)
                {
                    break;
                }
            }
            ReplaceArenaPortal(arenaPortalObject, true);

        }
        /// <summary>
        /// Loads ten prefabs: portals, the seer station and two teleporters. The GetComponent check
        /// means a prefab that already has a manager is not given a second one.
        /// </summary>
        static void AddRouteManagersToPortalPrefabs()
        {
            GameObject shopPortalPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/PortalShop/PortalShop.prefab").WaitForCompletion();
            GameObject goldShorePortalPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/PortalGoldshores/PortalGoldshores.prefab").WaitForCompletion();
            GameObject colossusPortalPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC2/PortalColossus.prefab").WaitForCompletion();
            GameObject arenaPortalPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/PortalArena/PortalArena.prefab").WaitForCompletion();
            GameObject haunterPortalPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC3/HardwareProgPortal.prefab").WaitForCompletion();
            GameObject hauntPortalPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC3/HardwareProgPortal_Haunt.prefab").WaitForCompletion();
            GameObject destinationPortalPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC2/PM DestinationPortal.prefab").WaitForCompletion();
            GameObject seerStationPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/bazaar/SeerStation.prefab").WaitForCompletion();
            GameObject teleporterPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Teleporters/Teleporter1.prefab").WaitForCompletion();
            GameObject voidTeleporterPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Teleporters/LunarTeleporter Variant.prefab").WaitForCompletion();
            List<GameObject> prefabsToAddComponents = new List<GameObject>() { shopPortalPrefab, colossusPortalPrefab, goldShorePortalPrefab, arenaPortalPrefab, haunterPortalPrefab, hauntPortalPrefab,destinationPortalPrefab, seerStationPrefab, teleporterPrefab, voidTeleporterPrefab };
            foreach (GameObject portalPrefab in prefabsToAddComponents)
            {
                Log.Info("AddRouteManagersToPortalPrefabs: Adding route portal manager to portal " + portalPrefab.name);
                RoutePortalManager routePortalManager = portalPrefab.GetComponent<RoutePortalManager>();
                if (routePortalManager == null) routePortalManager = portalPrefab.AddComponent<RoutePortalManager>();
                Log.Info("AddRouteManagersToPortalPrefabs: Added route portal manager to " + portalPrefab.name + " prefab");
            }
        }
        /// <summary>
        /// Adds a hologram controller to three teleporter variants and gives each the same three
        /// symbol textures. Each load is null-checked, so a variant whose asset is missing is
        /// skipped without stopping the others.
        /// </summary>
        static void AddHologramControllerToTeleporter()
        {
            GameObject teleporterPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Teleporters/Teleporter1.prefab").WaitForCompletion();
            if (teleporterPrefab != null)
            {
                ModifierHologramController modifierHologramController = teleporterPrefab.AddComponent<ModifierHologramController>();
                modifierHologramController.droneTex = AssetManager.droneSymbolTexture;
                modifierHologramController.rewardTex = AssetManager.rewardSymbolTexture;
                modifierHologramController.aurelioniteTex = AssetManager.aurelioniteSymbolTexture;
            }
            GameObject voidTeleporterPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Teleporters/LunarTeleporter Variant.prefab").WaitForCompletion();
            if (voidTeleporterPrefab != null)
            {
                ModifierHologramController modifierHologramController = voidTeleporterPrefab.AddComponent<ModifierHologramController>();
                modifierHologramController.droneTex = AssetManager.droneSymbolTexture;
                modifierHologramController.rewardTex = AssetManager.rewardSymbolTexture;
                modifierHologramController.aurelioniteTex = AssetManager.aurelioniteSymbolTexture;
            }
            GameObject voidCellTeleporterPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/DLC3/conduitcanyon/Teleporter_ConduitCanyon_Variant.prefab").WaitForCompletion();
            if (voidCellTeleporterPrefab != null)
            {
                ModifierHologramController modifierHologramController = voidCellTeleporterPrefab.AddComponent<ModifierHologramController>();
                modifierHologramController.droneTex = AssetManager.droneSymbolTexture;
                modifierHologramController.rewardTex = AssetManager.rewardSymbolTexture;
                modifierHologramController.aurelioniteTex = AssetManager.aurelioniteSymbolTexture;
            }
        }

        /// <summary>
        /// The route is decided when a charged teleporter is used, meaning the interaction that
        /// leaves the stage. On conduitcanyon, a hardware node is created under the current node
        /// and becomes current right away. On any other stage, the director picks a node, and
        /// optionally modifiers, from a random spawned route portal. The activation is then passed
        /// on to the teleporter's manager.
        /// </summary>
        private static void TeleporterGetRoutePortal(On.RoR2.TeleporterInteraction.orig_OnInteractionBegin orig, RoR2.TeleporterInteraction self, RoR2.Interactor activator)
        {
            orig(self, activator);

            if (!Run.instance.IsExpansionEnabled(routesExpansion)) return;
            // The first interaction, the one that starts charging, returns here without touching
            // the route.
            if (!self.isCharged) return;

            if (RoR2.Stage.instance.sceneDef.baseSceneName == "conduitcanyon")
            {
                Log.Info("TeleporterGetRoutePortal: Creating node to Solus Wing stage");
                RouteMap.RouteNode hardwareNode = SamplePlugin.StageModifierDirector.instance.routeMap.CreateHardwareNode(SamplePlugin.StageModifierDirector.instance.currentNode);
                SamplePlugin.StageModifierDirector.instance.currentNode = hardwareNode;
            }
            else
            {
                Log.Info("TeleporterGetRoutePortal: Trying to get node and modifiers from random portal");
                SamplePlugin.StageModifierDirector.instance.GetRouteNodeFromRandomPortal();
                // A config switch decides whether the teleporter also takes modifiers from a
                // random portal or keeps the ones it already has.
                if (RiskOfRoutes.teleporterUseRandomMods.Value)
                    SamplePlugin.StageModifierDirector.instance.GetModifiersFromRandomPortal();

            }

            RoutePortalManager routePortalManager = self.gameObject.GetComponent<RoutePortalManager>();
            if (routePortalManager == null) return;
            routePortalManager.OnPortalActivation(activator);
        }
        /// <summary>
        /// Runs after a seer has set the run's next stage, and only on the server inside the
        /// bazaar. The shop portal is found by name and given the seer's target scene. It also
        /// takes the seer's modifiers, or gets freshly rolled ones if the seer has no manager. A
        /// colossus destination copies the seer's node, and an intermission destination turns
        /// modifiers off.
        /// </summary>
        private static void UpdateShopExitDestination(On.RoR2.SeerStationController.orig_SetRunNextStageToTarget orig, SeerStationController self)
        {
            orig(self);

            if (!Run.instance.IsExpansionEnabled(routesExpansion)) return;

            if (!NetworkServer.active || SceneManager.GetActiveScene().name != "bazaar") return;
            SceneIndex destinationSceneIndex = (SceneIndex)self.targetSceneDefIndex;
            GameObject shopPortalObject = null;
            var sceneExits = GameObject.FindObjectsOfType<SceneExitController>(true);
            foreach (SceneExitController sceneExitController in sceneExits)
            {
                if (sceneExitController.gameObject.name.Contains("Shop"))
                {
                    shopPortalObject = sceneExitController.gameObject;
                    // The shop exit is told to follow the run's next-stage scene, which orig has
                    // just set from the seer's choice.
                    sceneExitController.useRunNextStageScene = true;
                    Log.Info("UpdateShopExitDestination: Found shop portal with name " + sceneExitController.gameObject.name);
                    break;
                }
            }
            if (!shopPortalObject)
                Log.Error(nameof(UpdateShopExitDestination) + ": Could not find shopportal on bazaar scene");
            else if (!shopPortalObject.GetComponent<RoutePortalManager>())
                Log.Error(nameof(UpdateShopExitDestination) + ": Shop portal doesn't have manager");
            else
            {
                RoutePortalManager seerPortalManager = self.gameObject.GetComponent<RoutePortalManager>();
                RoutePortalManager shopPortalManager = shopPortalObject.GetComponent<RoutePortalManager>();
                // Kept only for the closing log line. For example, a portal that pointed at scene
                // index 12 and is retargeted to 20 logs "12->20".
                int oldDestination = shopPortalManager.destinationSceneIndex;
                shopPortalManager.NetworkdestinationSceneIndex = (int)destinationSceneIndex;
                if (seerPortalManager)
                {
                    // Cleared first, so the shop portal ends up with exactly the seer's modifiers
                    // instead of those added on top of ones rolled earlier.
                    shopPortalManager.stageModifiers.Clear();
                    foreach (var mod in seerPortalManager.stageModifiers)
                        shopPortalManager.stageModifiers.Add(mod);
                }
                else
                {
                    Log.Warning(nameof(UpdateShopExitDestination) + ": Seer doensn't have route portal manager, getting random mods for shop portal");
                    SamplePlugin.StageModifierDirector.instance.GetNextStageModifiers(shopPortalObject);
                }

                SceneDef destination = SceneCatalog.GetSceneDef(destinationSceneIndex);
                // In the remaining case, a destination that is neither colossus nor intermission,
                // the portal keeps its current node and modifier flag.
                if (SceneHelper.IsSceneColossus(destination.sceneDefIndex, true) && seerPortalManager)
                {
                    shopPortalManager.routeNode = seerPortalManager.routeNode;
                }
                else if (destination.sceneType == SceneType.Intermission)
                {
                    Log.Info(nameof(UpdateShopExitDestination) + ":Seer scene is intermission, disabling portal mods");
                    shopPortalManager.NetworkisUsingModifiers = false;
                }
                Log.Info(string.Format("{0}: Updated exit destination:{1}->{2}", nameof(UpdateShopExitDestination), oldDestination, shopPortalManager.destinationSceneIndex));
            }
        }
        /// <summary>
        /// Runs when the bazaar starts, on the server only, because the replacement uses
        /// NetworkServer.Destroy and Spawn. It rebuilds the shop and arena portals, then rebuilds
        /// each seer station from the prefab at the same position and rotation. Each new seer keeps
        /// its target scene and drives the new shop portal.
        /// </summary>
        static void ReplaceBazaarExits(On.RoR2.BazaarController.orig_Start orig, BazaarController self)
        {
            orig(self);
            if (!Run.instance.IsExpansionEnabled(routesExpansion)) return;



            if (!NetworkServer.active) return;

            GameObject shopPortalObject = null, arenaPortalObject = null;
            SceneExitController[] sceneExits = GameObject.FindObjectsOfType<SceneExitController>(true);

            foreach (SceneExitController sceneExit in sceneExits)
            {
                if (sceneExit.gameObject.name.Contains("Shop"))
                {
                    shopPortalObject = sceneExit.gameObject;
                    Log.Info("ReplaceBazaarExits:Found shop portal with name " + sceneExit.gameObject.name);
                }
                if (sceneExit.gameObject.name.Contains("Arena"))
                {
                    arenaPortalObject = sceneExit.gameObject;
                    Log.Info("ReplaceBazaarExits:Found arena portal with name " + sceneExit.gameObject.name);
                }
                // The loop ends once both are found. Until then, a later name match overwrites an
                // earlier one.
                if (arenaPortalObject != null && shopPortalObject != null)
                {
                    break;
                }
            }
            // The shop portal must be replaced before the seers, because each new seer needs the
            // new portal's SceneExitController from the out parameter.
            ReplaceShopPortal(shopPortalObject, out SceneExitController shopPortalSceneExit);
            ReplaceArenaPortal(arenaPortalObject, false);
            // If either is missing, the original seer stations are left as they are.
            if (shopPortalSceneExit == null || self.seerStations == null)
            {
                if (shopPortalSceneExit == null)
                    Log.Error("ReplaceBazaarExits: Portal's sceneExitController is missing, couldn't set seer's destination");
                if (self.seerStations == null)
                    Log.Error("ReplaceBazaarExits: SeerStations are missing for some reason");
                return;
            }

            List<SeerStationController> replacedSeers = new List<SeerStationController>();
            foreach (SeerStationController seerStation in self.seerStations)
            {
                // Null entries are skipped and are not carried into the new seer array.
                if (seerStation == null)
                {
                    continue;
                }
                GameObject seerObject = seerStation.gameObject;
                Vector3 currentPosition = seerObject.transform.position;
                Quaternion currentRotation = seerObject.transform.rotation;
                // Position, rotation and target are read before Destroy, because the object is
                // gone afterward.
                int destinationScene = seerStation.targetSceneDefIndex;
                NetworkServer.Destroy(seerObject);

                GameObject seerStationPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/bazaar/SeerStation.prefab").WaitForCompletion();
                GameObject replacementSeerObject = UnityEngine.Object.Instantiate(seerStationPrefab, currentPosition, currentRotation);

                SeerStationController replacementSeerStation = replacementSeerObject.GetComponent<SeerStationController>();
                if (replacementSeerStation == null)
                {
                    Log.Error("ReplaceBazaarExits: Seer station controller is missing");
                    return;
                }

                replacementSeerStation.targetSceneDefIndex = destinationScene;
                // An explicit exit controller ties this seer to the freshly spawned shop portal
                // instead of letting it look for an exit.
                replacementSeerStation.explicitTargetSceneExitController = shopPortalSceneExit;



                RoutePortalManager routePortalManager = replacementSeerObject.GetComponent<RoutePortalManager>();
                if (routePortalManager == null)
                {
                    Log.Error("ReplaceBazaarExits: Seer station prefab missing RoutePortalManager");
                    return;
                }
                routePortalManager.NetworkisSeerStation = true;
                routePortalManager.NetworkdestinationSceneIndex = destinationScene;
                // A colossus destination gets its own colossus node under the current node. Every
                // other destination shares the current node.
                if (SceneHelper.IsSceneColossus((SceneIndex)destinationScene, true))
                    routePortalManager.routeNode = SamplePlugin.StageModifierDirector.instance.routeMap.CreateColossusNode(SamplePlugin.StageModifierDirector.instance.currentNode, true);
                else
                    routePortalManager.routeNode = SamplePlugin.StageModifierDirector.instance.currentNode;

                // Modifiers are rolled onto the seer object itself. UpdateShopExitDestination
                // later copies them onto the shop portal once a seer is used.
                if (!SceneHelper.IsSceneIntermission((SceneIndex)destinationScene))
                {
                    routePortalManager.NetworkisUsingModifiers = true;
                    SamplePlugin.StageModifierDirector.instance.GetNextStageModifiers(replacementSeerObject);
                }
                else
                {
                    routePortalManager.NetworkisUsingModifiers = false;
                }
                // Everything is set before NetworkServer.Spawn, so the Network-prefixed values
                // already hold when the object is spawned for clients.
                routePortalManager.enabled = true;

                NetworkServer.Spawn(replacementSeerObject);

                replacedSeers.Add(replacementSeerStation);

                Log.Info("ReplaceBazaarExits: SeerStation was replaced");
            }
            // The controller is pointed at the new stations, because the ones it held were
            // destroyed above.
            self.seerStations = replacedSeers.ToArray();
        }
        /// <summary>
        /// On every failure, portalSceneExit comes back null, and ReplaceBazaarExits checks for
        /// that before wiring the seers.
        /// </summary>
        static void ReplaceShopPortal(GameObject shopPortalObject, out SceneExitController portalSceneExit)
        {
            if (shopPortalObject == null)
            {
                Log.Error("ReplaceShopPortal:Shop portal was not found");
                portalSceneExit = null;
                return;
            }
            Vector3 currentPosition = shopPortalObject.transform.position;
            Quaternion currentRotation = shopPortalObject.transform.rotation;
            NetworkServer.Destroy(shopPortalObject);

            GameObject shopPortalPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/PortalShop/PortalShop.prefab").WaitForCompletion();
            GameObject replacementPortalObject = UnityEngine.Object.Instantiate(shopPortalPrefab, currentPosition, currentRotation);

            RoutePortalManager routePortalManager = replacementPortalObject.GetComponent<RoutePortalManager>();
            if (routePortalManager == null)
            {
                Log.Error("ReplaceShopPortal: Shop portal doesn't have manager");
                portalSceneExit = null;
                return;
            }
            // Starts out aimed at the run's next stage as it is now. UpdateShopExitDestination
            // overwrites this when a seer is used.
            routePortalManager.NetworkdestinationSceneIndex = (int)Run.instance.nextStageScene.sceneDefIndex;
            routePortalManager.NetworkisOval = true;
            routePortalManager.NetworkisUsingModifiers = true;
            routePortalManager.NetworkisUsingSceneExit = true;
            routePortalManager.routeNode = SamplePlugin.StageModifierDirector.instance.currentNode;
            routePortalManager.enabled = true;
            // Modifiers are rolled while the object is still unspawned, together with the flags
            // above.
            SamplePlugin.StageModifierDirector.instance.GetNextStageModifiers(replacementPortalObject);
            Log.Info("ReplaceShopPortal: Shop portal was replaced");
            NetworkServer.Spawn(replacementPortalObject);
            Log.Info("ReplaceShopPortal: Shop portal spawned on network");
            // Read from the new instance, since the original was destroyed.
            portalSceneExit = replacementPortalObject.GetComponent<SceneExitController>();

        }
        /// <summary>
        /// isExitFromArena picks between two setups. With false (the bazaar's entrance to the
        /// arena), the portal uses its scene exit and rolls no modifiers. With true (the arena's
        /// way out), it skips the scene exit and rolls modifiers. In both cases the node is the
        /// current node.
        /// </summary>
        static void ReplaceArenaPortal(GameObject arenaPortalObject, bool isExitFromArena = false)
        {
            if (arenaPortalObject == null)
            {
                Log.Error("ReplaceArenaPortal:Arena portal was not found");
                return;
            }
            Vector3 currentPosition = arenaPortalObject.transform.position;
            Quaternion currentRotation = arenaPortalObject.transform.rotation;
            NetworkServer.Destroy(arenaPortalObject);

            GameObject arenaPortalPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/PortalArena/PortalArena.prefab").WaitForCompletion();
            GameObject replacementPortalObject = UnityEngine.Object.Instantiate(arenaPortalPrefab, currentPosition, currentRotation);

            RoutePortalManager routePortalManager = replacementPortalObject.GetComponent<RoutePortalManager>();
            if (routePortalManager == null)
            {
                Log.Error("ReplaceArenaPortal: Arena portal doesn't have manager");
                return;
            }
            // The destination index comes from the prefab's SceneExitController.destinationScene.
            var sceneExit = replacementPortalObject.GetComponent<SceneExitController>();
            var destinationScene = sceneExit.destinationScene;

            if (!isExitFromArena)
                routePortalManager.NetworkdestinationSceneIndex = (int)SceneCatalog.FindSceneIndex("arena");
            routePortalManager.NetworkdestinationSceneIndex = (int)destinationScene.sceneDefIndex;
            routePortalManager.NetworkisOval = true;
            routePortalManager.NetworkisUsingSceneExit = !isExitFromArena;
            routePortalManager.routeNode = SamplePlugin.StageModifierDirector.instance.currentNode;
            routePortalManager.NetworkisUsingModifiers = isExitFromArena;
            if (routePortalManager.isUsingModifiers)
                SamplePlugin.StageModifierDirector.instance.GetNextStageModifiers(replacementPortalObject);
            routePortalManager.enabled = true;

            Log.Info("ReplaceArenaPortal: Arena portal was replaced");
            NetworkServer.Spawn(replacementPortalObject);
            Log.Info("ReplaceArenaPortal: Arena portal spawned on network");
        }


        /// <summary>
        /// Lets orig spawn the object, then, on the server with the expansion on, sets up the
        /// manager of any object whose spawn card name contains "Portal". Each known card gets its
        /// own setup. A card named iscRoutePortal is left as spawned, because SpawnRoutePortals
        /// sets those up itself after the same TrySpawnObject call passes through here. Any other
        /// matching card gets a disabled manager.
        /// </summary>
        static GameObject OnVanillaPortalSpawn(On.RoR2.DirectorCore.orig_TrySpawnObject orig, DirectorCore self, DirectorSpawnRequest directorSpawnRequest)
        {
            GameObject result = orig(self, directorSpawnRequest);
            if (!NetworkServer.active) return result;

            if (!Run.instance.IsExpansionEnabled(routesExpansion)) return result;

            if (result == null) return result;
            if (directorSpawnRequest.spawnCard == null || directorSpawnRequest.spawnCard.name == null) return result;
            string spawnCardName = directorSpawnRequest.spawnCard.name;
            // A plain substring match, so portal cards not named below still pass this point and
            // fall into the final else branch.
            if (!spawnCardName.Contains("Portal")) return result;
            // Read once and used only by the colossus branch to tell whether the portal spawned in
            // an intermission scene.
            SceneDef currentSceneDef = SceneCatalog.GetSceneDefForCurrentScene();
            Log.Info("OnVanillaPortalSpawn: Director spawned " + spawnCardName + " portal");
            RoutePortalManager routePortalManager = result.GetComponent<RoutePortalManager>();




            if (!routePortalManager)
            {
                Log.Error("OnVanillaPortalSpawn: RoutePortalManager is missing for portal " + spawnCardName);
                return result;
            }

            if (spawnCardName == "iscRoutePortal") return result;
            if (spawnCardName == "iscColossusPortal")
            {
                routePortalManager.NetworkdestinationSceneIndex = SceneHelper.GetGreenPortalSceneIndex();
                routePortalManager.NetworkisOval = true;
                // Modifiers are off only when the current stage's stageOrder is 3. For example, a
                // colossus portal spawned on a stage with stageOrder 2 rolls modifiers.
                routePortalManager.NetworkisUsingModifiers = RoR2.Stage.instance.sceneDef.stageOrder != 3;
                RouteMap.RouteNode node = null;
                if (currentSceneDef != null && currentSceneDef.sceneType == SceneType.Intermission)
                {
                    Log.Info("OnVanillaPortalSpawn:Spawned colossus portal from intermission scene");
                    node = SamplePlugin.StageModifierDirector.instance.routeMap.CreateColossusNode(SamplePlugin.StageModifierDirector.instance.currentNode, true);


                }
                else
                {
                    Log.Info("OnVanillaPortalSpawn:Spawned colossus portal from default scene");
                    node = SamplePlugin.StageModifierDirector.instance.routeMap.CreateColossusNode(SamplePlugin.StageModifierDirector.instance.currentNode, false);

                }
                if (node != null)
                {
                    routePortalManager.routeNode = node;
                }

                Log.Info("OnVanillaPortalSpawn: Succesfuly set node to colossus");
            }
            else if (spawnCardName == "iscGoldshoresPortal")
            {
                routePortalManager.NetworkisOval = true;
                // Outside goldshores, this portal leads into goldshores, with no modifiers and the
                // first available node. Inside goldshores, it is the way out: it points at the
                // run's next stage, rolls modifiers, skips the scene exit and keeps the current
                // node.
                if (SceneManager.GetActiveScene().name != "goldshores")
                {
                    Log.Info("OnVanillaPortalSpawn: Spawned portal leading to goldshores");
                    routePortalManager.NetworkisUsingModifiers = false;
                    routePortalManager.routeNode = SamplePlugin.StageModifierDirector.instance.GetAvailableNodes()[0];
                }
                else
                {
                    Log.Info("OnVanillaPortalSpawn: Spawned portal leading from goldshores");
                    routePortalManager.NetworkdestinationSceneIndex = (int)Run.instance.nextStageScene.sceneDefIndex;
                    routePortalManager.NetworkisUsingModifiers = true;
                    routePortalManager.NetworkisUsingSceneExit = false;
                    routePortalManager.routeNode = SamplePlugin.StageModifierDirector.instance.currentNode;

                }


            }
            else if (spawnCardName == "iscShopPortal")
            {
                routePortalManager.NetworkisOval = true;
                SceneExitController sceneExit = result.GetComponent<SceneExitController>();
                // A shop portal that does not follow the run's next stage is one leading into the
                // shop. It takes the first available node, or the route map's root when none are
                // available. A shop portal that does follow the next stage only gets isOval set.
                if (sceneExit && !sceneExit.useRunNextStageScene)
                {
                    Log.Info("OnVanillaPortalSpawn: Spawned portal leading to shop");
                    var availableNodes = SamplePlugin.StageModifierDirector.instance.GetAvailableNodes();
                    if (availableNodes == null || availableNodes.Count == 0)
                    {
                        Log.Info("node zero");
                        routePortalManager.routeNode = SamplePlugin.StageModifierDirector.instance.routeMap.root;
                    }
                    else
                    {
                        routePortalManager.routeNode = SamplePlugin.StageModifierDirector.instance.GetAvailableNodes()[0];
                    }
                    routePortalManager.NetworkisUsingSceneExit = false;
                }
            }
            else if (spawnCardName == "iscHardwareProgPortal" || spawnCardName == "iscHardwareProgPortal_Haunt")
            {
                routePortalManager.NetworkisOval = false;
                // Away from stageOrder 3, the portal is expected to be the Haunt card leading to
                // Solus Wing, and it rolls no modifiers. At stageOrder 3, it leads to
                // conduitcanyon with modifiers. Both cases get a new hardware node under the
                // current node.
                if (RoR2.Stage.instance.sceneDef.stageOrder != 3)
                {
                    if (spawnCardName == "iscHardwareProgPortal_Haunt")
                        Log.Info(nameof(OnVanillaPortalSpawn) + ": Spawned portal leading to " + "Solus Wing");
                    else
                        Log.Error(nameof(OnVanillaPortalSpawn) + ": For some reason it's incorrect spawn card");
                    routePortalManager.NetworkisUsingModifiers = false;
                }
                else
                {
                    routePortalManager.NetworkdestinationSceneIndex = (int)SceneCatalog.FindSceneIndex("conduitcanyon");
                    routePortalManager.NetworkisUsingModifiers = true;
                }
                RouteMap.RouteNode hardwareNode = SamplePlugin.StageModifierDirector.instance.routeMap.CreateHardwareNode(SamplePlugin.StageModifierDirector.instance.currentNode);
                routePortalManager.routeNode = hardwareNode;
            }
            else if (spawnCardName == "iscDestinationPortal")
            {
                // The destination portal leads to the run's next stage, takes the first available
                // node and rolls modifiers.
                routePortalManager.NetworkisOval = true;
                routePortalManager.NetworkisUsingModifiers = true;
                routePortalManager.routeNode = SamplePlugin.StageModifierDirector.instance.GetAvailableNodes()[0];
                routePortalManager.NetworkdestinationSceneIndex = (int)Run.instance.nextStageScene.sceneDefIndex;
            }
            else
            {
                // Unknown portal cards return here, which skips both the modifier roll and the
                // enabling at the end.
                routePortalManager.enabled = false;
                Log.Info("Else for " + spawnCardName);
                routePortalManager.NetworkisOval = false;
                routePortalManager.NetworkisUsingModifiers = false;
                routePortalManager.routeNode = SamplePlugin.StageModifierDirector.instance.currentNode;
                routePortalManager.NetworkdestinationSceneIndex = (int)Run.instance.nextStageScene.sceneDefIndex;
                return result;
            }

            // Each branch above sets isUsingModifiers before this point, so the branch decides
            // whether modifiers are rolled.
            if (routePortalManager.isUsingModifiers)
                SamplePlugin.StageModifierDirector.instance.GetNextStageModifiers(result);

            routePortalManager.enabled = true;

            return result;
        }

        /// <summary>
        /// Places one route portal near position for each available route node and hands it to the
        /// director. A stage is picked for each portal by weight, using stageRng, from a copy of
        /// the next-stage list. With unique destinations on, each picked stage is removed from the
        /// copy, and the loop stops once the copy is empty. For example, with three nodes and two
        /// candidate stages, the first two portals get different stages, and the third iteration
        /// logs an error and returns, leaving the third node with no portal.
        /// </summary>
        public static void SpawnRoutePortals(Vector3 position)
        {
            if (!Run.instance.IsExpansionEnabled(routesExpansion))
            {
                Log.Error(nameof(SpawnRoutePortals) + ": Method spawning route portals was called, but expansion is disabled");
                return;
            }
            WeightedSelection<SceneDef> nextStagesScenesList = SceneHelper.GetNextStagesScenesList();
            if (nextStagesScenesList.Count == 0)
            {
                Log.Error(nameof(SpawnRoutePortals) + ": No stages available next");
                return;
            }
            List<RouteNode> availableNodes = SamplePlugin.StageModifierDirector.instance.GetAvailableNodes();



            // Create copy of stages list
            WeightedSelection<SceneDef> copyList = new WeightedSelection<SceneDef>(8);
            // Only the copy loses entries through RemoveChoice below, so the list returned by
            // SceneHelper is left as it was.
            for (int i = 0; i < nextStagesScenesList.Count; i++)
            {
                var choice = nextStagesScenesList.GetChoice(i);
                copyList.AddChoice(choice.value, choice.weight);
            }



            for (int childIndex = 0; childIndex < availableNodes.Count; childIndex++)
            {
                Log.Info(string.Format("{0}: Nodes count - {1}:{2}", nameof(SpawnRoutePortals), availableNodes.Count, childIndex));
                // Check if list is empty
                if (copyList.Count == 0)
                {
                    Log.Error(nameof(SpawnRoutePortals) + ": No stages available next");
                    return;
                }

                // The node is read before the null check further down, so a null node still uses
                // up a stage pick and spawns a portal before being skipped.
                RouteNode childRouteNode = availableNodes[childIndex];

                // Both branches pick an index from one stageRng float, weighted by choice weight.
                // Only the unique branch then removes the picked stage, so without it several
                // portals may share a stage.
                SceneDef selectedStage;

                // Finally try to select portal index
                if (RiskOfRoutes.useUniqueDestinations.Value)
                {
                    // Get index
                    int index = copyList.EvaluateToChoiceIndex(Run.instance.stageRng.nextNormalizedFloat);
                    // Final answer
                    selectedStage = copyList.GetChoice(index).value;
                    // Remove it from the list
                    copyList.RemoveChoice(index);
                }
                else
                {
                    // Get index
                    int index = copyList.EvaluateToChoiceIndex(Run.instance.stageRng.nextNormalizedFloat);
                    // Final answer
                    selectedStage = copyList.GetChoice(index).value;
                }

                // A new spawn card is made for each portal for its chosen stage.
                SpawnCard spawnCard = AssetManager.CreateRoutePortalSpawnCard(selectedStage);
                if (spawnCard == null)
                {
                    Log.Error(nameof(SpawnRoutePortals) + ": RoutePortal spawncard is null");
                    return;
                }

                // Placement falls roughly 10 to 40 units from position and uses the same stageRng
                // as the stage picks, so placement and stage choice both depend on how many times
                // that rng has been drawn.
                var directorSpawnRequest = new DirectorSpawnRequest(spawnCard,
                new DirectorPlacementRule
                {
                    minDistance = 10f,
                    maxDistance = 40f,
                    placementMode = DirectorPlacementRule.PlacementMode.Approximate,
                    position = position
                },
                Run.instance.stageRng);

                // A failed spawn ends the whole method, so the remaining nodes get no portal.
                GameObject routePortalObject = DirectorCore.instance.TrySpawnObject(directorSpawnRequest);
                if (routePortalObject == null)
                    return;

               



                RoutePortalManager routePortalManager = routePortalObject.GetComponent<RoutePortalManager>();

                routePortalManager.enabled = true;
               
                if (childRouteNode == null)
                {
                    Log.Warning(nameof(SpawnRoutePortals) + ": Child route node is null, skipping");
                    continue;
                }
                    
                routePortalManager.routeNode = childRouteNode;
                // The portal type is taken from the node and stored as an int.
                routePortalManager.NetworkportalType = (int)childRouteNode.portalType;
                Log.Info(string.Format("MG route node:{0}:{1},{2}", routePortalManager.routeNode.portalType, routePortalManager.routeNode.x, routePortalManager.routeNode.y));
                routePortalManager.NetworkisUsingModifiers = true;
                routePortalManager.NetworkisUsingSceneExit = true;
                SamplePlugin.StageModifierDirector.instance.GetNextStageModifiers(routePortalObject);
                // Flattening y makes the portal turn only about the vertical axis to face the
                // spawn point. The zero check skips the turn when the portal sits directly above
                // or below that point.
                Vector3 direction = position - routePortalObject.transform.position;
                direction.y = 0f;
                if (direction != Vector3.zero)
                {
                    routePortalObject.transform.rotation = Quaternion.LookRotation(direction);
                }
                // Only fully set-up portals are registered with the director. Skipped nodes and
                // failed spawns never reach this line.
                SamplePlugin.StageModifierDirector.instance.AddRoutePortalInstance(routePortalObject);
            }
        }

        /// <summary>
        /// The enabled check here means SpawnRoutePortals' own disabled-expansion error only shows
        /// up for direct calls.
        /// </summary>
        static void TeleporterEventSpawnRoutePortals(TeleporterInteraction interaction)
        {
            if (Run.instance.IsExpansionEnabled(routesExpansion))
                SpawnRoutePortals(interaction.transform.position);
        }
    }

}
