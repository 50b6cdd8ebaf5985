// Stand-in for R2API: RecalculateStatsAPI, the stat hook event that CharacterBody.RecalculateStats() raises.
using System;
using RoR2;

namespace R2API
{
    public static partial class RecalculateStatsAPI
    {
        public partial class StatHookEventArgs { public float baseCurseAdd; }
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        // Stand-in only: CharacterBody.RecalculateStats() calls this and applies the returned additions.
        public static StatHookEventArgs Run(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            if (GetStatCoefficients != null)
                foreach (StatHookEventHandler h in GetStatCoefficients.GetInvocationList())
                    try { h(body, args); } catch (Exception e) { System.Console.Out.WriteLine($"[Error  :R2API.RecalculateStats] {h.Method.DeclaringType}.{h.Method.Name} threw: {e}"); }
            return args;
        }
    }
}
