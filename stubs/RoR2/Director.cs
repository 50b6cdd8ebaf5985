// Stand-in for Risk of Rain 2: directors and spawn cards; DirectorCore instantiates a card's prefab (or master/body pair) and raises the spawn events.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class DirectorPlacementRule
    {
        public enum PlacementMode { Direct, Approximate, ApproximateSimple, NearestNode, Random }
        public PlacementMode placementMode;
        public Transform spawnOnTarget;
        public Vector3 position;
        public float minDistance, maxDistance;

        // Plain placement (no node graph): the target, a point minDistance..maxDistance around it, or (Random) anywhere on a 200 m field.
        public Vector3 Resolve(Xoroshiro128Plus rng)
        {
            var at = spawnOnTarget ? spawnOnTarget.position : position;
            // The game places spawns on its node graph, using hull size and node flags. This stub
            // uses no graph, so Approximate, ApproximateSimple and NearestNode all give a point on
            // a flat ring at the target's height. For example, minDistance 8 and maxDistance 20
            // put it 8 to 20 m out, and a maxDistance below minDistance gives exactly minDistance.
            if (placementMode == PlacementMode.Direct) return at;
            if (placementMode == PlacementMode.Random) return new Vector3(rng.RangeFloat(-100f, 100f), 0f, rng.RangeFloat(-100f, 100f));
            float a = rng.RangeFloat(0f, 6.2831855f), d = rng.RangeFloat(minDistance, Mathf.Max(minDistance, maxDistance));
            return at + new Vector3(Mathf.Cos(a) * d, 0f, Mathf.Sin(a) * d);
        }
    }

    public partial class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;
        public TeamIndex? teamIndexOverride;
        public bool ignoreTeamMemberLimit;
        public Action<SpawnCard.SpawnResult> onSpawnedServer;
        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng) { this.spawnCard = spawnCard; this.placementRule = placementRule; this.rng = rng; }
    }

    public partial class SpawnCard : ScriptableObject
    {
        public struct SpawnResult
        {
            public GameObject spawnedInstance;
            public DirectorSpawnRequest spawnRequest;
            public Vector3 position;
            public bool success;
        }
        public enum EliteRules { Default, Lunar }
        public static event Action<SpawnResult> onSpawnedServerGlobal;
        public GameObject prefab;
        public bool sendOverNetwork, occupyPosition;
        public HullClassification hullSize;
        public MapNodeGroup.GraphType nodeGraphType;
        public NodeFlags requiredFlags, forbiddenFlags;
        public int directorCreditCost;
        public EliteRules eliteRules;

        public SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            var go = prefab ? Instantiate(prefab, position, rotation) : null;
            var result = new SpawnResult { spawnedInstance = go, spawnRequest = spawnRequest, position = position, success = go && Setup(go, spawnRequest) };
            spawnRequest.onSpawnedServer?.Invoke(result);
            onSpawnedServerGlobal?.Invoke(result);
            return result;
        }
        protected virtual bool Setup(GameObject go, DirectorSpawnRequest request)
        {
            if (sendOverNetwork && go.GetComponent<NetworkIdentity>()) NetworkServer.Spawn(go);
            return true;
        }
    }

    public partial class InteractableSpawnCard : SpawnCard
    {
        public bool orientToFloor, skipSpawnWhenSacrificeArtifactEnabled;
    }

    public partial class CharacterSpawnCard : SpawnCard
    {
        public Action<CharacterMaster> onPreSpawnSetup;

        // The card's prefab is a master: it takes the request's team, then spawns its body.
        protected override bool Setup(GameObject go, DirectorSpawnRequest request)
        {
            var master = go.GetComponent<CharacterMaster>();
            if (!master) return false;
            if (request.teamIndexOverride.HasValue) master.teamIndex = request.teamIndexOverride.Value;
            if (go.GetComponent<NetworkIdentity>()) NetworkServer.Spawn(go);
            Prepare(master);
            onPreSpawnSetup?.Invoke(master);
            master.SpawnBody(go.transform.position, go.transform.rotation);
            return true;
        }
        protected virtual void Prepare(CharacterMaster master) { }
    }

    public partial class MasterCopySpawnCard : CharacterSpawnCard
    {
        GameObject bodyPrefab;
        readonly List<(ItemDef def, int count)> items = new List<(ItemDef, int)>();
        EquipmentIndex equipment = EquipmentIndex.None;

        public void GiveItem(ItemDef itemDef, int count = 1) { if (itemDef) items.Add((itemDef, count)); }

        // The copy is a fresh AI master with the source's body, items and equipment.
        public static void CopyDataFromMaster(MasterCopySpawnCard spawnCard, CharacterMaster srcCharacterMaster, bool copyItems, bool copyEquipment)
        {
            spawnCard.bodyPrefab = srcCharacterMaster.bodyPrefab;
            spawnCard.prefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Core/AIMaster.prefab").WaitForCompletion();
            var inv = srcCharacterMaster.inventory;
            if (copyItems) foreach (var i in inv.itemAcquisitionOrder) spawnCard.GiveItem(ItemCatalog.GetItemDef(i), inv.GetItemCount(i));
            if (copyEquipment) spawnCard.equipment = inv.currentEquipmentIndex;
        }
        protected override void Prepare(CharacterMaster master)
        {
            if (bodyPrefab) master.bodyPrefab = bodyPrefab;
            foreach (var (def, count) in items) master.inventory.GiveItemPermanent(def, count);
            if (equipment != EquipmentIndex.None) master.inventory.SetEquipmentIndex(equipment, true);
        }
    }

    [Serializable]
    public partial class DirectorCard
    {
        public SpawnCard spawnCard;
        public int selectionWeight = 1, minimumStageCompletions;
        public DirectorCore.MonsterSpawnDistance spawnDistance;
        public int cost => spawnCard ? spawnCard.directorCreditCost : 0;
        /// <summary>
        /// The game's check also requires the card's unlockable and excludes a forbidden one. This
        /// stub checks only stage clears, and with no run, every card that has a spawn card counts
        /// as available.
        /// </summary>
        public bool IsAvailable() => spawnCard && (!Run.instance || Run.instance.stageClearCount >= minimumStageCompletions);
    }

    public partial class DirectorCardCategorySelection : ScriptableObject
    {
        [Serializable]
        public struct Category
        {
            public string name;
            public DirectorCard[] cards;
            public float selectionWeight;
        }
        public Category[] categories = Array.Empty<Category>();

        // The game's deck: every available card, weighted by its weight times its category's share.
        public WeightedSelection<DirectorCard> GenerateDirectorCardWeightedSelection()
        {
            var sel = new WeightedSelection<DirectorCard>();
            foreach (var cat in categories)
            {
                var cards = (cat.cards ?? Array.Empty<DirectorCard>()).Where(c => c != null && c.IsAvailable()).ToArray();
                float sum = cards.Sum(c => (float)c.selectionWeight);
                foreach (var c in cards) sel.AddChoice(c, c.selectionWeight * cat.selectionWeight / sum);
            }
            return sel;
        }
    }

    public partial class ClassicStageInfo : MonoBehaviour
    {
        public static ClassicStageInfo instance { get; private set; }
        public DirectorCardCategorySelection monsterCategories, interactableCategories;
        public WeightedSelection<DirectorCard> monsterSelection, interactableSelection;
        public int sceneDirectorInteractibleCredits = 200, sceneDirectorMonsterCredits = 20;

        // Every stage uses the default monster and interactable card sets of the content data (copies, so modifiers change only this stage).
        void Awake()
        {
            instance = this;
            DirectorCardCategorySelection Load(string key) => Instantiate(Addressables.LoadAssetAsync<DirectorCardCategorySelection>(key).WaitForCompletion());
            monsterCategories = Load("dccsDefaultMonsters");
            interactableCategories = Load("dccsDefaultInteractables");
            monsterSelection = monsterCategories.GenerateDirectorCardWeightedSelection();
            interactableSelection = interactableCategories.GenerateDirectorCardWeightedSelection();
        }
        void OnDestroy() { if (instance == this) instance = null; }

        public DirectorCard SelectCard(string category, Xoroshiro128Plus rng)
        {
            var cards = monsterCategories.categories.FirstOrDefault(c => c.name == category).cards?.Where(c => c != null && c.IsAvailable()).ToArray();
            return cards == null || cards.Length == 0 ? null : rng.NextElementUniform(cards);
        }
    }

    public partial class DirectorCore : MonoBehaviour
    {
        public enum MonsterSpawnDistance { Standard, Close, Far }
        public static DirectorCore instance { get; private set; }
        void Awake() => instance = this;
        void OnDestroy() { if (instance == this) instance = null; }

        public static void GetMonsterSpawnDistance(MonsterSpawnDistance input, out float minimumDistance, out float maximumDistance)
            => (minimumDistance, maximumDistance) = input switch { MonsterSpawnDistance.Close => (8f, 20f), MonsterSpawnDistance.Far => (70f, 120f), _ => (25f, 40f) };

        public GameObject TrySpawnObject(DirectorSpawnRequest directorSpawnRequest) => On.RoR2.DirectorCore.InvokeTrySpawnObject((d, r) => d.OrigTrySpawnObject(r), this, directorSpawnRequest);
        GameObject OrigTrySpawnObject(DirectorSpawnRequest request)
        {
            // Unlike the game's director, this stub never reads ignoreTeamMemberLimit and applies
            // no cap on team size, so a spawn is refused only for a missing card or an inactive
            // server.
            if (!request?.spawnCard || !NetworkServer.active) return null;
            var rng = request.rng ?? Run.instance?.stageRng ?? RoR2Application.rng;
            var result = request.spawnCard.DoSpawn((request.placementRule ?? new DirectorPlacementRule()).Resolve(rng), Quaternion.identity, request);
            return result.success ? result.spawnedInstance : null;
        }
    }

    public partial class SceneDirector : MonoBehaviour
    {
        public static event Action<SceneDirector> onPrePopulateSceneServer;
        public int interactableCredit, monsterCredit;
        public SpawnCard teleporterSpawnCard;
        Xoroshiro128Plus rng;

        // Server: raises onPrePopulateSceneServer, then places the teleporter, interactables and the first monsters with the stage's credits.
        public void PopulateSceneServer()
        {
            var info = ClassicStageInfo.instance;
            var run = Run.instance;
            rng = new Xoroshiro128Plus(run ? run.stageRng.nextUlong : RoR2Application.rng.nextUlong);
            interactableCredit = info.sceneDirectorInteractibleCredits;
            monsterCredit = (int)(info.sceneDirectorMonsterCredits * (run ? run.difficultyCoefficient : 1f));
            var scene = Stage.instance ? Stage.instance.sceneDef : null;
            if (scene && scene.sceneType == SceneType.Stage && scene.cachedName != "moon2" && scene.cachedName != "meridian")
                teleporterSpawnCard = LegacyResourcesAPI.Load<SpawnCard>("SpawnCards/InteractableSpawnCard/" + (scene.cachedName == "conduitcanyon" ? "iscTeleporterConduitCanyon" : scene.stageOrder == 5 ? "iscLunarTeleporter" : "iscTeleporter"));
            onPrePopulateSceneServer?.Invoke(this);
            if (teleporterSpawnCard) DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(teleporterSpawnCard, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Random }, rng));
            interactableCredit = Spend(info.interactableSelection, interactableCredit, null);
            monsterCredit = Spend(info.monsterSelection, monsterCredit, TeamIndex.Monster);
        }

        int Spend(WeightedSelection<DirectorCard> deck, int credit, TeamIndex? team)
        {
            for (int tries = 0; credit > 0 && tries < 50; tries++)
            {
                var affordable = new WeightedSelection<DirectorCard>();
                for (int i = 0; i < deck.Count; i++) if (deck.GetChoice(i).value.cost <= credit) affordable.AddChoice(deck.GetChoice(i));
                if (affordable.Count == 0) break;
                var card = affordable.Evaluate(rng.nextNormalizedFloat);
                var req = new DirectorSpawnRequest(card.spawnCard, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Random }, rng) { teamIndexOverride = team };
                if (DirectorCore.instance.TrySpawnObject(req)) credit -= Math.Max(1, card.cost);
            }
            return credit;
        }
    }

    public partial class CombatDirector : MonoBehaviour
    {
        public partial class EliteTierDef
        {
            public float costMultiplier;
            public EliteDef[] eliteTypes = Array.Empty<EliteDef>();
            public Func<SpawnCard.EliteRules, bool> isAvailable = _ => true;
            public List<EliteDef> availableDefs => eliteTypes.Where(e => e && e.IsAvailable() && (!e.requiredExpansion || !Run.instance || Run.instance.IsExpansionEnabled(e.requiredExpansion))).ToList();
        }
        static readonly List<CombatDirector> instances = new List<CombatDirector>();
        public static readonly IReadOnlyList<CombatDirector> instancesList = instances;
        // The game's tiers: none (x1), tier 1 (x6), honor (x3.5, Artifact of Honor), tier 2 (x36, after a loop), lunar (x6, lunar monsters); changed by the mod through reflection.
        static EliteTierDef[] eliteTiers = CreateEliteTiers();
        static EliteTierDef[] CreateEliteTiers()
        {
            EliteDef[] Of(int tier) => EliteCatalog.eliteDefs.Where(e => e && e.eliteTier == tier).ToArray();
            bool Normal(SpawnCard.EliteRules r) => r == SpawnCard.EliteRules.Default;
            return new[]
            {
                new EliteTierDef { costMultiplier = 1f },
                new EliteTierDef { costMultiplier = 6f, eliteTypes = Of(1), isAvailable = Normal },
                new EliteTierDef { costMultiplier = 3.5f, eliteTypes = Of(1), isAvailable = r => Normal(r) && RunArtifactManager.instance && RunArtifactManager.instance.IsArtifactEnabled(RoR2Content.Artifacts.EliteOnly) },
                new EliteTierDef { costMultiplier = 36f, eliteTypes = Of(2), isAvailable = r => Normal(r) && Run.instance && Run.instance.loopClearCount > 0 },
                new EliteTierDef { costMultiplier = 6f, eliteTypes = Of(3), isAvailable = r => r == SpawnCard.EliteRules.Lunar },
            };
        }

        public float monsterCredit;
        public WeightedSelection<DirectorCard> monsterCards;
        public DirectorCard currentMonsterCard;
        public CombatSquad combatSquad;

        void OnEnable() => instances.Add(this);
        void OnDisable() => instances.Remove(this);
        void FixedUpdate() => monsterCredit += Time.fixedDeltaTime * 0.75f * (1f + 0.4f * (Run.instance ? Run.instance.difficultyCoefficient : 1f));

        // One spawn of the wave's card near the target, as an elite of the dearest tier the credit affords; without an override deck the card comes from the stage's selection.
        public bool AttemptSpawnOnTarget(Transform spawnTarget, DirectorPlacementRule.PlacementMode placementMode = DirectorPlacementRule.PlacementMode.Approximate)
        {
            var rng = Run.instance ? Run.instance.stageRng : RoR2Application.rng;
            var deck = monsterCards ?? ClassicStageInfo.instance?.monsterSelection;
            if (currentMonsterCard == null && deck?.Count > 0) currentMonsterCard = deck.Evaluate(rng.nextNormalizedFloat);
            var card = currentMonsterCard;
            if (card == null) return false;
            var tier = eliteTiers.Where(t => t.costMultiplier > 1f && t.isAvailable(card.spawnCard.eliteRules) && t.availableDefs.Count > 0 && card.cost * t.costMultiplier <= monsterCredit).OrderByDescending(t => t.costMultiplier).FirstOrDefault();
            var elite = tier != null ? rng.NextElementUniform(tier.availableDefs) : null;
            var rule = new DirectorPlacementRule { placementMode = placementMode, spawnOnTarget = spawnTarget };
            DirectorCore.GetMonsterSpawnDistance(card.spawnDistance, out rule.minDistance, out rule.maxDistance);
            var req = new DirectorSpawnRequest(card.spawnCard, rule, rng) { teamIndexOverride = TeamIndex.Monster };
            req.onSpawnedServer += r =>
            {
                var m = r.success ? r.spawnedInstance.GetComponent<CharacterMaster>() : null;
                if (!m) return;
                if (elite && elite.eliteEquipmentDef) m.inventory.SetEquipmentIndex(elite.eliteEquipmentDef.equipmentIndex, true);
                if (combatSquad) combatSquad.AddMember(m);
            };
            if (!DirectorCore.instance.TrySpawnObject(req)) return false;
            monsterCredit -= card.cost * (tier?.costMultiplier ?? 1f);
            return true;
        }
    }

    public partial class CombatSquad : NetworkBehaviour
    {
        readonly List<CharacterMaster> members = new List<CharacterMaster>();
        public IReadOnlyList<CharacterMaster> readOnlyMembersList => members;
        public event Action<CharacterMaster> onMemberAddedServer;
        public void AddMember(CharacterMaster memberMaster)
        {
            if (!memberMaster || members.Contains(memberMaster)) return;
            members.Add(memberMaster);
            onMemberAddedServer?.Invoke(memberMaster);
        }
    }
}
