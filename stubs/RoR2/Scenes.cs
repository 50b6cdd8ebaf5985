// Stand-in for Risk of Rain 2: SceneDef/SceneCollection/SceneCatalog (stage order, type, destination groups) from the game content data.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RoR2
{
    public enum SceneIndex { Invalid = -1 }
    public enum SceneType { Invalid = -1, Menu, Stage, Cutscene, Intermission, UntitledScene }

    public partial class SceneDef : ScriptableObject
    {
        public string cachedName, nameToken;
        public int stageOrder;
        public SceneType sceneType;
        public SceneCollection destinationsGroup, loopedDestinationsGroup;
        public Material portalMaterial;
        public ExpansionManagement.ExpansionDef requiredExpansion;
        public SceneIndex sceneDefIndex { get; set; } = SceneIndex.Invalid;
        public string baseSceneName => cachedName;
        public override string ToString() => cachedName;
    }

    public partial class SceneCollection : ScriptableObject
    {
        [Serializable] public struct SceneEntry { public SceneDef sceneDef; public float weight; }
        public SceneEntry[] _sceneEntries = Array.Empty<SceneEntry>();
        public void AddToWeightedSelection(WeightedSelection<SceneDef> dest, Func<SceneDef, bool> canAdd = null)
        {
            foreach (var e in _sceneEntries)
                if (e.sceneDef && (canAdd == null || canAdd(e.sceneDef))) dest.AddChoice(e.sceneDef, e.weight);
        }
        public override string ToString() => name + ": " + string.Join(", ", Array.ConvertAll(_sceneEntries, e => e.sceneDef ? e.sceneDef.cachedName : "null"));
    }

    public static partial class SceneCatalog
    {
        static readonly List<SceneDef> defs = new List<SceneDef>();
        public static SceneDef[] allSceneDefs = Array.Empty<SceneDef>();
        public static SceneDef GetSceneDef(SceneIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
        public static SceneDef GetSceneDefFromSceneName(string name) => defs.Find(d => d.cachedName == name) ?? defs.Find(d => d.baseSceneName == name);
        public static SceneIndex FindSceneIndex(string name) => GetSceneDefFromSceneName(name)?.sceneDefIndex ?? SceneIndex.Invalid;
        public static SceneDef GetSceneDefForCurrentScene() => GetSceneDefFromSceneName(SceneManager.GetActiveScene().name);

        // Stand-in only: adds a def from the game content data.
        public static SceneIndex Register(SceneDef def)
        {
            def.sceneDefIndex = (SceneIndex)defs.Count;
            defs.Add(def);
            allSceneDefs = defs.ToArray();
            return def.sceneDefIndex;
        }
    }
}
