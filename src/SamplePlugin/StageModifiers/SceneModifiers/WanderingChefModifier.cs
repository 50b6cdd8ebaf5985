/*
 * Places one wandering chef interactable at a random spot when the stage starts, using the spawn
 * card held by AssetManager. OnEnd only logs.
 */
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
namespace SamplePlugin.StageModifiers.SceneModifiers
{
    public class WanderingChefModifier : StageModifier
    {
        public static bool spawnCardCreated = false;
        public static InteractableSpawnCard chefSpawnCard;

        public WanderingChefModifier()
        {



        }
        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("WanderingChef on end");
        }

        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("WanderingChef on start");
            SpawnWanderingChef();

        }


        private void SpawnWanderingChef()
        {
            var spawnCard = RiskOfRoutes.AssetManager.wanderingChefSpawnCard;
            var spawnResult = TryPlaceObjectOnScene(spawnCard, "Wandering Chef");
            if (spawnResult)
            {
                // After placement, the object is lifted one unit along its own up axis.
                spawnResult.transform.position = spawnResult.transform.position + (spawnResult.transform.up * 1);
            }

        }

    }
}
