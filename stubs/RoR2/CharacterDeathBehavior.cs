// Stand-in for Risk of Rain 2: a body's death behaviour enters the body's death state (e.g. False Son's SkyJumpDeathState) as it dies.
using System;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterDeathBehavior : MonoBehaviour
    {
        public string deathState;

        public void OnDeath()
        {
            var type = string.IsNullOrEmpty(deathState) ? null : typeof(CharacterDeathBehavior).Assembly.GetType(deathState);
            if (type == null) return;
            var state = (EntityStates.EntityState)Activator.CreateInstance(type);
            state.gameObject = gameObject;
            state.OnEnter();
        }
    }
}
