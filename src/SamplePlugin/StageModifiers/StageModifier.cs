/*
 * Base for stage modifiers. Subclasses implement OnStart and OnEnd around a stage and share a
 * stack count, plus a helper that places a spawn card at a random spot on the stage.
 */
using System.Reflection.Emit;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
namespace SamplePlugin.StageModifiers
{
    public abstract class StageModifier
    {
        /// <summary>
        /// Strength multiplier read by subclasses; stays 1 unless a constructor sets it.
        /// </summary>
        public int stack = 1;
        public abstract void OnStart();
        public abstract void OnEnd();

        /// <summary>
        /// Runs only on the server with a live run and a non-null card; otherwise returns null.
        /// Tries up to 15 random placements with the stage RNG and returns the first spawned
        /// object, or null after all of them fail.
        /// </summary>
        protected GameObject TryPlaceObjectOnScene(SpawnCard spawnCard, string name = "object")
        {
            if (!NetworkServer.active) return null;
            if (spawnCard == null)
            {
                RiskOfRoutes.Log.Error("Something went wrong with " + name + " spawncard");
                return null;
            }
            if (!Run.instance)
            {
                return null;
            }
            RiskOfRoutes.Log.Info("Trying to place " + name);


            GameObject spawnResult = null;
            for (int i = 0; i < 15; i++)
            {
                var placementRule = new DirectorPlacementRule()
                {
                    placementMode = DirectorPlacementRule.PlacementMode.Random
                };


                spawnResult = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(spawnCard, placementRule, Run.instance.stageRng));

                if (spawnResult)
                {
                    RiskOfRoutes.Log.Info(string.Format("Succesfully placed {0} on {1}", name, spawnResult.transform.position));
                    break;
                }
                RiskOfRoutes.Log.Error("Failed to place " + name + ", retrying");

            }

            if (spawnResult == null)
            {
                RiskOfRoutes.Log.Error("It was impossible to place " + name);
            }
            return spawnResult;
        }
    }
}
