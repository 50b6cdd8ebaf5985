/*
 * Turns one artifact on through RunArtifactManager when a stage starts and off again when it ends.
 * The artifact comes from a given ArtifactDef, from a lookup by name, or by default from the
 * MixEnemy artifact. When the lookup fails, OnStart and OnEnd only log.
 */
using UnityEngine;
using RoR2;

namespace SamplePlugin.StageModifiers.OtherModifiers
{
    public class ArtifactModifier : StageModifier
    {
        ArtifactDef currentArtifact;
        public ArtifactModifier(ArtifactDef artifact)
        {
            currentArtifact = artifact;
        }

        public ArtifactModifier(string name, bool isPositive)
        {
            // A failed lookup leaves currentArtifact null, which later makes OnStart and OnEnd log
            // instead of toggling.
            currentArtifact = ArtifactCatalog.FindArtifactDef(name);
            if (!currentArtifact)
            {
                RiskOfRoutes.Log.Error("Could not find artifact by the name " + name);
            }
            else
            {
                name = currentArtifact.cachedName;
            }
        }
        public ArtifactModifier()
        {
            currentArtifact = RoR2.RoR2Content.Artifacts.MixEnemy;
            if (!currentArtifact)
            {
                RiskOfRoutes.Log.Error("CurrentArtifact is null");
            }
        }
        public override void OnEnd()
        {
            RiskOfRoutes.Log.Info("ArtifactModifier on end");
            if (currentArtifact)
            {
                // Disabling is skipped when no run exists, as after the run has ended.
                if (RoR2.Run.instance)
                {
                    RunArtifactManager.instance.SetArtifactEnabled(currentArtifact, false);
                    RiskOfRoutes.Log.Info("Succesfully disabled artifact: " + currentArtifact.cachedName);
                }
                else
                {
                    RiskOfRoutes.Log.Info("Run already ended");
                }
            }
            else
            {
                RiskOfRoutes.Log.Info("No current artifact for some reason");
            }
        }
        public override void OnStart()
        {
            RiskOfRoutes.Log.Info("ArtifactModifier on start start");
            if (currentArtifact)
            {
                RunArtifactManager.instance.SetArtifactEnabled(currentArtifact, true);


            }
            else
            {
                RiskOfRoutes.Log.Info("No such artifact");
            }
        }
    }

}
