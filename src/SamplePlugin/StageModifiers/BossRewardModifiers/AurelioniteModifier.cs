/*
 * Spawns an ally from a spawn card loaded by address. It joins the player team near the teleporter
 * when charging begins and is killed when charging ends or the modifier ends. OnStart subscribes
 * to two global teleporter events and OnEnd unsubscribes from them. The aurelionite field holds
 * the spawned master that both handlers share, so one instance keeps at most one such ally at a
 * time.
 */
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace SamplePlugin.StageModifiers.BossRewardModifiers
{
    public class AurelioniteModifier : StageModifier
    {
        // As the Halcyon Seed does: Aurelionite fights for the players while the teleporter charges
        CharacterMaster aurelionite;

        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("Aurelionite on end");
            // Unsubscribing before the dismissal means a charge event arriving later cannot spawn
            // a new ally once the modifier is over.
            TeleporterInteraction.onTeleporterBeginChargingGlobal -= TeleporterInteraction_onTeleporterBeginChargingGlobal;
            TeleporterInteraction.onTeleporterChargedGlobal -= TeleporterInteraction_onTeleporterChargedGlobal;
            DismissAurelionite();
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("Aurelionite on start");
            // Calling OnStart twice without OnEnd between would add each handler twice, so every
            // event would run it twice.
            TeleporterInteraction.onTeleporterBeginChargingGlobal += TeleporterInteraction_onTeleporterBeginChargingGlobal;
            TeleporterInteraction.onTeleporterChargedGlobal += TeleporterInteraction_onTeleporterChargedGlobal;
        }

        private void TeleporterInteraction_onTeleporterBeginChargingGlobal(TeleporterInteraction teleporter)
        {
            // Clients also receive the event but only the server spawns. A live ally from an
            // earlier charge start is kept rather than joined by a second one.
            if (!NetworkServer.active || aurelionite) return;

            // WaitForCompletion blocks this frame until the asset is loaded; a null card stops the
            // spawn and leaves the field null.
            var spawnCard = Addressables.LoadAssetAsync<CharacterSpawnCard>("RoR2/Base/Titan/cscTitanGold.asset").WaitForCompletion();
            if (spawnCard == null)
            {
                RiskOfRoutes.Log.Error("Aurelionite: Could not load Aurelionite spawn card");
                return;
            }

            var placementRule = new DirectorPlacementRule
            {
                minDistance = 10f,
                maxDistance = 40f,
                placementMode = DirectorPlacementRule.PlacementMode.Approximate,
                spawnOnTarget = teleporter.transform
            };
            var directorSpawnRequest = new DirectorSpawnRequest(spawnCard, placementRule, Run.instance.stageRng);
            // The override puts the spawned master on the player team instead of the spawn card's
            // usual team, and the team member limit is skipped for it.
            directorSpawnRequest.teamIndexOverride = TeamIndex.Player;
            directorSpawnRequest.ignoreTeamMemberLimit = true;

            var spawnResult = DirectorCore.instance.TrySpawnObject(directorSpawnRequest);
            // TrySpawnObject gives null when no placement is found; the field then stays null, so
            // the next charge start tries again.
            aurelionite = spawnResult ? spawnResult.GetComponent<CharacterMaster>() : null;
            RiskOfRoutes.Log.Info(aurelionite ? "Aurelionite joined the players for the teleporter event" : "Aurelionite: Failed to spawn");
        }

        private void TeleporterInteraction_onTeleporterChargedGlobal(TeleporterInteraction teleporter)
        {
            DismissAurelionite();
        }

        private void DismissAurelionite()
        {
            // Nothing to do if no ally was spawned or it was already dismissed, so the charged
            // event and OnEnd can both call this safely in either order.
            if (!aurelionite) return;

            CharacterBody characterBody = aurelionite.GetBody();
            if (characterBody && characterBody.healthComponent && characterBody.healthComponent.alive)
            {
                characterBody.healthComponent.Suicide();
            }
            RiskOfRoutes.Log.Info("Aurelionite left after the teleporter event");
            // Cleared even when the body was already dead or missing, so a later charge start can
            // spawn a fresh ally.
            aurelionite = null;
        }
    }
}
