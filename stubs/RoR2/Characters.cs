// Stand-in for Risk of Rain 2: characters (masters, bodies, health, teams, minions, AI), players (network/local users) and InstanceTracker.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Lunar, Void, Count }

    public partial class TeamFilter : NetworkBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public static partial class InstanceTracker
    {
        static class Of<T> { public static readonly List<T> list = new List<T>(); }
        public static List<T> GetInstancesList<T>() where T : MonoBehaviour => Of<T>.list;
        public static void Add<T>(T instance) where T : MonoBehaviour { if (!Of<T>.list.Contains(instance)) Of<T>.list.Add(instance); }
        public static void Remove<T>(T instance) where T : MonoBehaviour => Of<T>.list.Remove(instance);
        public static T FirstOrNull<T>() where T : MonoBehaviour => Of<T>.list.Count > 0 ? Of<T>.list[0] : null;
    }

    public partial class CharacterMaster : NetworkBehaviour
    {
        static readonly List<CharacterMaster> instances = new List<CharacterMaster>();
        public static readonly List<CharacterMaster> instancesList = instances;
        public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = instances.AsReadOnly();

        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public uint money;
        public bool isBoss, lostBodyToDeath;
        GameObject bodyInstanceObject;

        public Inventory inventory => GetComponent<Inventory>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
        public CharacterBody GetBody() => bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;
        public GameObject GetBodyObject() => bodyInstanceObject ? bodyInstanceObject : null;
        public void GiveMoney(uint amount) => money += amount;
        public void GiveMoneyWithOnLevelUpFreeUnlock(uint amount) => GiveMoney(amount);
        public bool IsDeadAndOutOfLivesServer() => lostBodyToDeath;

        void OnEnable() => instances.Add(this);
        void OnDisable() => instances.Remove(this);

        // Spawns the master's body prefab and links it to this master (the AI discovers it).
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (bodyInstanceObject) Destroy(bodyInstanceObject);
            var go = bodyPrefab ? Instantiate(bodyPrefab, position, rotation) : new GameObject(name.Replace("Master", "Body"), typeof(CharacterBody), typeof(HealthComponent));
            bodyInstanceObject = go;
            var body = go.GetComponent<CharacterBody>() ?? go.AddComponent<CharacterBody>();
            body.master = this;
            if (go.GetComponent<NetworkIdentity>()) NetworkServer.Spawn(go);
            body.RecalculateStats();
            foreach (var ai in GetComponents<CharacterAI.BaseAI>()) ai.OnBodyDiscovered(body);
            return body;
        }

        // Host: a player's master (kept across stages), with the survivor body spawned each stage.
        public static CharacterMaster CreatePlayerMaster(NetworkUser user)
        {
            var go = new GameObject("CommandoMaster", typeof(NetworkIdentity), typeof(Inventory), typeof(CharacterMaster), typeof(PlayerCharacterMasterController));
            DontDestroyOnLoad(go);
            var master = go.GetComponent<CharacterMaster>();
            master.teamIndex = TeamIndex.Player;
            master.bodyPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").WaitForCompletion();
            go.GetComponent<PlayerCharacterMasterController>().networkUser = user;
            user.master = master;
            NetworkServer.Spawn(go);
            return master;
        }
    }

    public partial class CharacterBody : NetworkBehaviour
    {
        public CharacterMaster master;
        public Texture portraitIcon;
        public float baseMaxHealth = 110f, maxHealth = 110f, cursePenalty = 1f;
        public Inventory inventory => master ? master.inventory : GetComponent<Inventory>();
        public bool isBoss => master && master.isBoss;
        public Transform coreTransform => transform;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        Inventory watched;

        void Start()
        {
            watched = inventory;
            if (watched) watched.onInventoryChanged += RecalculateStats;
            RecalculateStats();
        }
        void OnDestroy() { if (watched) watched.onInventoryChanged -= RecalculateStats; }

        // Stats from R2API's RecalculateStatsAPI hooks (curse lowers max health).
        public void RecalculateStats()
        {
            // The game folds level, items and buffs into many stats here, but this stub derives
            // only maxHealth from baseMaxHealth and the curse. For example, a baseCurseAdd of 0.5
            // gives cursePenalty 1.5 and 110 / 1.5 ≈ 73.3 max health. Current health is then
            // clamped to that value, and an unset (negative) health starts full.
            cursePenalty = 1f + R2API.RecalculateStatsAPI.Run(this).baseCurseAdd;
            maxHealth = baseMaxHealth / cursePenalty;
            var hc = healthComponent;
            if (hc) hc.health = Mathf.Min(hc.health < 0 ? maxHealth : hc.health, maxHealth);
        }
    }

    public partial class HealthComponent : MonoBehaviour
    {
        public float health = -1f;
        /// <summary>
        /// In the game, alive means health above zero. In this stub only exactly zero is dead, so
        /// the unset starting value of -1, or any other negative health, counts as alive.
        /// </summary>
        public bool alive => health != 0f;
        public CharacterBody body => GetComponent<CharacterBody>();
        // Death: the body goes; a player's master is out of lives, a monster's master goes too.
        public void Suicide()
        {
            // This stub kills in one step. It runs the death behaviour, then destroys the body,
            // and any master that has no player controller, at once. The game instead builds a
            // damage report, raises its global character-death event and leaves removing the body
            // to the death state.
            health = 0f;
            var death = GetComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
            var m = body ? body.master : null;
            if (m) m.lostBodyToDeath = true;
            if (m && !m.playerCharacterMasterController) Destroy(m.gameObject);
            Destroy(gameObject);
        }
    }

    public partial class PlayerCharacterMasterController : NetworkBehaviour
    {
        static readonly List<PlayerCharacterMasterController> list = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = list.AsReadOnly();
        public NetworkUser networkUser;
        public CharacterMaster master => GetComponent<CharacterMaster>();
        public string GetDisplayName() => networkUser ? networkUser.userName : "";
        void OnEnable() => list.Add(this);
        void OnDisable() => list.Remove(this);
    }

    public partial class NetworkUser : NetworkBehaviour
    {
        static readonly List<NetworkUser> list = new List<NetworkUser>();
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = list.AsReadOnly();
        public string userName;
        public CharacterMaster master;
        public LocalUser localUser;
        public CharacterBody GetCurrentBody() => master ? master.GetBody() : null;
        void OnEnable() => list.Add(this);
        void OnDisable() => list.Remove(this);

        // Host: the local player's network user and local user.
        public static NetworkUser CreateLocalUser(string name)
        {
            var go = new GameObject("NetworkUser", typeof(NetworkIdentity));
            DontDestroyOnLoad(go);
            var user = go.AddComponent<NetworkUser>();
            user.userName = name;
            user.localUser = new LocalUser { currentNetworkUser = user };
            LocalUserManager.localUsersList.Add(user.localUser);
            NetworkServer.Spawn(go);
            return user;
        }
    }

    public partial class LocalUser
    {
        public NetworkUser currentNetworkUser;
        public Rewired.Player inputPlayer = new Rewired.Player();
        public CharacterBody cachedBody => currentNetworkUser ? currentNetworkUser.GetCurrentBody() : null;
    }

    public static partial class LocalUserManager
    {
        public static readonly List<LocalUser> localUsersList = new List<LocalUser>();
        public static LocalUser GetFirstLocalUser() => localUsersList.Count > 0 ? localUsersList[0] : null;
    }

    public partial class MinionOwnership : NetworkBehaviour
    {
        public partial class MinionGroup
        {
            static readonly List<MinionGroup> groups = new List<MinionGroup>();
            public readonly NetworkInstanceId ownerId;
            readonly List<MinionOwnership> list = new List<MinionOwnership>();
            public MinionOwnership[] members => list.ToArray();
            MinionGroup(NetworkInstanceId ownerId) { this.ownerId = ownerId; }
            public static MinionGroup FindGroup(NetworkInstanceId ownerId) => groups.Find(g => g.ownerId == ownerId);
            internal static void Join(MinionOwnership m, NetworkInstanceId ownerId)
            {
                var g = FindGroup(ownerId);
                if (g == null) groups.Add(g = new MinionGroup(ownerId));
                if (!g.list.Contains(m)) g.list.Add(m);
            }
            internal static void Leave(MinionOwnership m) { foreach (var g in groups) g.list.Remove(m); groups.RemoveAll(g => g.list.Count == 0); }
        }
        public CharacterMaster ownerMaster { get; private set; }
        public void SetOwner(CharacterMaster newOwnerMaster)
        {
            MinionGroup.Leave(this);
            ownerMaster = newOwnerMaster;
            if (newOwnerMaster) MinionGroup.Join(this, newOwnerMaster.netId);
            if (newOwnerMaster && newOwnerMaster.playerCharacterMasterController) DontDestroyOnLoad(gameObject); // a player's minions follow them to the next stage
        }
        void OnDestroy() => MinionGroup.Leave(this);
    }

    public partial class SummonMasterBehavior : NetworkBehaviour
    {
        public GameObject masterPrefab;
        public bool destroyAfterSummoning = true;

        void Awake() { var p = GetComponent<PurchaseInteraction>(); if (p) p.onPurchase.AddListener(a => OpenSummon(a)); }

        // Buying a broken drone summons its master as the buyer's minion.
        public CharacterMaster OpenSummon(Interactor activator)
        {
            var owner = activator ? activator.GetComponent<CharacterBody>()?.master : null;
            if (!NetworkServer.active || !masterPrefab || !owner) return null;
            var go = Instantiate(masterPrefab, transform.position, transform.rotation);
            var m = go.GetComponent<CharacterMaster>();
            m.teamIndex = owner.teamIndex;
            if (go.GetComponent<NetworkIdentity>()) NetworkServer.Spawn(go);
            (go.GetComponent<MinionOwnership>() ?? go.AddComponent<MinionOwnership>()).SetOwner(owner);
            m.SpawnBody(transform.position, transform.rotation);
            if (destroyAfterSummoning) NetworkServer.Destroy(gameObject);
            return m;
        }
    }

    public partial class EnemyInfoPanelInventoryProvider : NetworkBehaviour { }
}

namespace RoR2.CharacterAI
{
    public partial class BaseAI : MonoBehaviour
    {
        public partial class Target { public GameObject gameObject; }
        public Target currentEnemy = new Target();
        public event Action<CharacterBody> onBodyDiscovered;
        public CharacterBody body { get; private set; }
        public void OnBodyDiscovered(CharacterBody newBody) { body = newBody; onBodyDiscovered?.Invoke(newBody); }
    }
}

namespace Rewired
{
    // Stand-in for Risk of Rain 2 (Rewired input): actions read from Unity keys (the "info" action is Tab).
    public partial class Player
    {
        /// <summary>
        /// Rewired's GetButton is true for as long as the mapped button is held. This stub is true
        /// only on the frame the key goes down, and only for the "info" action; every other action
        /// name gives false.
        /// </summary>
        public bool GetButton(string actionName) => actionName == "info" && UnityEngine.Input.GetKeyDown((UnityEngine.KeyCode)9);
    }
}
