// Stand-in for Risk of Rain 2: the scale-over-time animation component, kept as plain values (no animation).
using UnityEngine;
namespace RoR2
{
    public partial class ObjectScaleCurve : MonoBehaviour
    {
        /// <summary>
        /// Nothing here animates scale over timeMax, unlike the game's component, which scales its
        /// object over time.
        /// </summary>
        public bool useOverallCurveOnly;
        public AnimationCurve overallCurve, curveX, curveY, curveZ;
        public float timeMax = 5f;
    }
}
