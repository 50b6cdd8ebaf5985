using RoR2;

namespace RiskOfRoutes.Helpers
{
    public static class SceneHelper
    {
        // Path of the Colossus: the green portal of a stage leads by its stage order to the next colossus stage.
        public static int GetGreenPortalSceneIndex()
        {
            if (!Stage.instance || Stage.instance.sceneDef == null)
                return (int)SceneIndex.Invalid;

            switch (Stage.instance.sceneDef.stageOrder)
            {
                case 1:
                    return (int)SceneCatalog.FindSceneIndex("lemuriantemple");
                case 2:
                    return (int)SceneCatalog.FindSceneIndex("habitat");
                case 3:
                    return (int)SceneCatalog.FindSceneIndex("meridian");
                default:
                    return (int)SceneIndex.Invalid;
            }
        }

        // fromIntermission: the current scene (bazaar) has no stage order, so any colossus stage counts;
        // otherwise only the one the green portal of the current stage leads to.
        public static bool IsSceneColossus(SceneIndex sceneIndex, bool fromIntermission)
        {
            SceneDef sceneDef = SceneCatalog.GetSceneDef(sceneIndex);
            if (sceneDef == null)
                return false;

            string sceneName = sceneDef.cachedName == "habitatfall" ? "habitat" : sceneDef.cachedName;
            if (fromIntermission)
                return sceneName is "lemuriantemple" or "habitat" or "meridian";

            int greenPortalSceneIndex = GetGreenPortalSceneIndex();
            if (greenPortalSceneIndex == (int)SceneIndex.Invalid)
                return false;

            return SceneCatalog.GetSceneDef((SceneIndex)greenPortalSceneIndex)?.cachedName == sceneName;
        }

        public static bool IsSceneIntermission(SceneIndex sceneIndex)
        {
            SceneDef sceneDef = SceneCatalog.GetSceneDef(sceneIndex);
            return sceneDef != null && sceneDef.sceneType == SceneType.Intermission;
        }

        public static WeightedSelection<SceneDef> GetNextStagesScenesList()
        {
            WeightedSelection<SceneDef> nextStages = new WeightedSelection<SceneDef>(8);
            SceneDef currentScene = SceneCatalog.GetSceneDefForCurrentScene();
            if (currentScene == null)
            {
                Log.Error(nameof(GetNextStagesScenesList) + ": Current scene has no scene def");
                return nextStages;
            }

            // Same choices as the run's own pick of the next stage: looped destinations after a loop, filtered by expansions
            SceneCollection destinations = Run.instance.loopClearCount > 0 && currentScene.loopedDestinationsGroup ? currentScene.loopedDestinationsGroup : currentScene.destinationsGroup;
            if (destinations)
                destinations.AddToWeightedSelection(nextStages, sceneDef => !sceneDef.requiredExpansion || Run.instance.IsExpansionEnabled(sceneDef.requiredExpansion));
            return nextStages;
        }
    }
}
