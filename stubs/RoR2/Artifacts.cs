// Stand-in for Risk of Rain 2: ArtifactDef/ArtifactCatalog and the run's RunArtifactManager (enabled set + change events).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum ArtifactIndex { None = -1 }

    public partial class ArtifactDef : ScriptableObject
    {
        public string cachedName, nameToken, descriptionToken;
        public Sprite smallIconSelectedSprite, smallIconDeselectedSprite;
        public ExpansionManagement.ExpansionDef requiredExpansion;
        public ArtifactIndex artifactIndex { get; set; } = ArtifactIndex.None;
    }

    public static partial class ArtifactCatalog
    {
        static readonly List<ArtifactDef> defs = new List<ArtifactDef>();
        public static ArtifactDef[] artifactDefs = Array.Empty<ArtifactDef>();
        public static ArtifactDef FindArtifactDef(string name) => defs.Find(d => d.cachedName == name);

        // Stand-in only: adds a def (game data or ContentAddition.AddArtifactDef).
        public static ArtifactIndex Register(ArtifactDef def)
        {
            // Registering the same def again changes nothing and returns the index it already has.
            if (defs.Contains(def)) return def.artifactIndex;
            if (string.IsNullOrEmpty(def.cachedName)) def.cachedName = def.name;
            def.artifactIndex = (ArtifactIndex)defs.Count;
            defs.Add(def);
            artifactDefs = defs.ToArray();
            return def.artifactIndex;
        }
    }

    public partial class RunArtifactManager : NetworkBehaviour
    {
        public delegate void ArtifactStateChangeDelegate(RunArtifactManager runArtifactManager, ArtifactDef artifactDef);
        public static event ArtifactStateChangeDelegate onArtifactEnabledGlobal, onArtifactDisabledGlobal;
        public static RunArtifactManager instance { get; private set; }
        readonly HashSet<ArtifactDef> enabledArtifacts = new HashSet<ArtifactDef>();

        public static IEnumerable<ArtifactDef> enabledArtifactsEnumerable
        {
            get
            {
                if (!instance) yield break;
                // Yields enabled artifacts in catalog order, and nothing while no manager is
                // enabled.
                foreach (var d in ArtifactCatalog.artifactDefs) if (instance.enabledArtifacts.Contains(d)) yield return d;
            }
        }

        void OnEnable() { instance = this; }
        void OnDisable() { if (instance == this) instance = null; }

        public bool IsArtifactEnabled(ArtifactDef artifactDef) => artifactDef && enabledArtifacts.Contains(artifactDef);
        public void SetArtifactEnabled(ArtifactDef artifactDef, bool newEnabled)
        {
            // A null def, or a state that is already the one asked for, raises no event.
            if (!artifactDef || enabledArtifacts.Contains(artifactDef) == newEnabled) return;
            if (newEnabled) { enabledArtifacts.Add(artifactDef); onArtifactEnabledGlobal?.Invoke(this, artifactDef); }
            else { enabledArtifacts.Remove(artifactDef); onArtifactDisabledGlobal?.Invoke(this, artifactDef); }
        }
    }
}

namespace RoR2.Artifacts
{
    public partial class DoppelgangerSpawnCard : MasterCopySpawnCard { }
}
