// Stand-in for Risk of Rain 2: entity states the mod hooks (False Son's death hands out the Colossus reward).
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public partial class EntityState
    {
        public GameObject gameObject;
        public virtual void OnEnter() { }
    }
}

namespace EntityStates.FalseSonBoss
{
    public partial class SkyJumpDeathState : EntityState
    {
        public Vector3 cachedDeathPosition;
        public Vector3 rewardOffset = new Vector3(0f, 3f, 0f);

        // The death state gives the reward as it is entered (server).
        public override void OnEnter()
        {
            if (gameObject) cachedDeathPosition = gameObject.transform.position;
            if (NetworkServer.active) GiveColossusItem();
        }

        public void GiveColossusItem() => On.EntityStates.FalseSonBoss.SkyJumpDeathState.InvokeGiveColossusItem(s => s.OrigGiveColossusItem(), this);
        void OrigGiveColossusItem() { }
    }
}
