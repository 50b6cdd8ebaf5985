// Stand-in for Risk of Rain 2: interactables (interactor, purchases, shop terminals/printers, pickups and droplets, generic interactions, name/inspect providers).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2
{
    public enum Interactability { Disabled, ConditionsNotMet, Available }

    public interface IInteractable
    {
        Interactability GetInteractability(Interactor activator);
        void OnInteractionBegin(Interactor activator);
    }
    public interface IInspectInfoProvider { bool CanBeInspected(); }

    public partial class Interactor : MonoBehaviour
    {
        // Uses the first enabled, available interactable on the object (or its parents).
        public bool AttemptInteraction(GameObject interactableObject)
        {
            if (!interactableObject) return false;
            for (var t = interactableObject.transform; t; t = t.parent)
                foreach (var c in t.GetComponents<MonoBehaviour>())
                {
                    if (!(c is IInteractable i)) continue;
                    if (!c.enabled || i.GetInteractability(this) != Interactability.Available) continue;
                    i.OnInteractionBegin(this);
                    return true;
                }
            return false;
        }
    }

    public partial class InteractionDriver : MonoBehaviour
    {
        public GameObject currentInteractable;
    }

    public partial class GenericInteraction : MonoBehaviour, IInteractable
    {
        [Serializable] public class InteractorUnityEvent : UnityEvent<Interactor> { }
        public Interactability interactability = Interactability.Available;
        public string contextToken;
        public InteractorUnityEvent onActivation = new InteractorUnityEvent();
        public Interactability GetInteractability(Interactor activator) => enabled ? interactability : Interactability.Disabled;
        public void OnInteractionBegin(Interactor activator) => onActivation.Invoke(activator);
    }

    public partial class GenericDisplayNameProvider : MonoBehaviour { }

    public partial class GenericInspectInfoProvider : MonoBehaviour, IInspectInfoProvider
    {
        public bool CanBeInspected() => true;
    }

    public partial class PurchaseInteraction : NetworkBehaviour, IInteractable
    {
        [Serializable] public class PurchaseEvent : UnityEvent<Interactor> { }
        public CostTypeIndex costType;
        public int cost;
        public bool available = true;
        public PurchaseEvent onPurchase = new PurchaseEvent();
        public int Networkcost { get => cost; set => SetSyncVar(value, ref cost, 1u); }

        void Awake() => On.RoR2.PurchaseInteraction.InvokeAwake(p => p.OrigAwake(), this);
        void OrigAwake() { }

        public Interactability GetInteractability(Interactor activator)
            => !enabled || !available ? Interactability.Disabled : CanBeAffordedByInteractor(activator) ? Interactability.Available : Interactability.ConditionsNotMet;

        // Money is checked and paid from the activator's master; other cost types are taken as affordable.
        public bool CanBeAffordedByInteractor(Interactor activator)
        {
            // Every cost type other than money counts as affordable here and nothing is paid for
            // it, whereas the game checks and charges lunar coins, items, health and the other
            // cost types against the activator.
            if (costType != CostTypeIndex.Money || cost <= 0) return true;
            var master = activator ? activator.GetComponent<CharacterBody>()?.master : null;
            return master && master.money >= cost;
        }

        public void OnInteractionBegin(Interactor activator)
        {
            if (!CanBeAffordedByInteractor(activator)) return;
            if (costType == CostTypeIndex.Money && cost > 0) activator.GetComponent<CharacterBody>().master.money -= (uint)cost;
            onPurchase.Invoke(activator);
        }
    }

    public partial class PickupDropTable : ScriptableObject { }

    public partial class ShopTerminalBehavior : NetworkBehaviour
    {
        public PickupDropTable dropTable;
        public bool selfGeneratePickup = true, hidden;
        public ItemTier itemTier;
        public PickupDisplay pickupDisplay;
        UniquePickup pickup = new UniquePickup(PickupIndex.none);
        public PickupIndex pickupIndex => pickup.pickupIndex;

        void Awake()
        {
            if (!pickupDisplay) pickupDisplay = GetComponentInChildren<PickupDisplay>(true);
            var purchase = GetComponent<PurchaseInteraction>();
            if (purchase) purchase.onPurchase.AddListener(_ => DropPickup());
        }

        void Start() => On.RoR2.ShopTerminalBehavior.InvokeStart(s => s.OrigStart(), this);
        void OrigStart()
        {
            if (NetworkServer.active && selfGeneratePickup && !pickup.pickupIndex.isValid) GenerateNewPickupServer();
            UpdatePickupDisplay();
        }

        // Without a drop table the pickup comes from the run's drop list of the terminal's tier.
        public void GenerateNewPickupServer()
        {
            var run = Run.instance;
            if (!run) return;
            // The dropTable field is never read here, so the pickup always comes from the tier's
            // run drop list; the game rolls the terminal's drop table when one is set.
            var list = itemTier switch { ItemTier.Tier2 => run.availableTier2DropList, ItemTier.Tier3 => run.availableTier3DropList, ItemTier.Boss => run.availableBossDropList, ItemTier.Lunar => run.availableLunarItemDropList, _ => run.availableTier1DropList };
            if (list.Count > 0) SetPickup(new UniquePickup(run.stageRng.NextElementUniform(list)), hidden);
        }

        public void SetPickup(UniquePickup newPickup, bool newHidden = false)
        {
            pickup = newPickup;
            hidden = newHidden;
            UpdatePickupDisplay();
        }

        void UpdatePickupDisplay() { if (pickupDisplay) pickupDisplay.SetPickup(pickup, hidden); }

        public void DropPickup()
        {
            if (!NetworkServer.active || !pickup.pickupIndex.isValid) return;
            PickupDropletController.CreatePickupDroplet(pickup.pickupIndex, transform.position + Vector3.up * 1.5f, transform.rotation * new Vector3(0f, 10f, 5f));
        }
    }

    public partial class PickupDisplay : MonoBehaviour
    {
        public UniquePickup pickup = new UniquePickup(PickupIndex.none);
        public bool hidden;
        public GameObject modelObject;

        public void SetPickup(in UniquePickup newPickup, bool newHidden)
        {
            pickup = newPickup;
            hidden = newHidden;
            RebuildModel();
        }

        public void RebuildModel(GameObject modelObjectOverride = null) => On.RoR2.PickupDisplay.InvokeRebuildModel((p, o) => p.OrigRebuildModel(o), this, modelObjectOverride);
        // The model is the pickup's display prefab, or a mystery model when hidden.
        void OrigRebuildModel(GameObject modelObjectOverride)
        {
            if (modelObject) Destroy(modelObject);
            var def = PickupCatalog.GetPickupDef(pickup.pickupIndex);
            var prefab = modelObjectOverride ? modelObjectOverride : hidden ? null : def?.displayPrefab;
            // A hidden or prefab-less pickup gets only an empty named object here, where the game
            // shows a visible model, such as its mystery model for hidden pickups.
            modelObject = prefab ? Instantiate(prefab, transform) : new GameObject(hidden ? "PickupMystery" : "Pickup" + (def?.internalName ?? "None"));
            modelObject.transform.SetParent(transform, false);
        }

        void Update() => On.RoR2.PickupDisplay.InvokeUpdate(p => p.OrigUpdate(), this);
        /// <summary>
        /// The model is only held at the display's centre here; the game spins and bobs pickup
        /// models.
        /// </summary>
        void OrigUpdate() { if (modelObject) modelObject.transform.localPosition = Vector3.zero; }
    }

    public partial class GenericPickupController : NetworkBehaviour, IInteractable, IInspectInfoProvider
    {
        public struct CreatePickupInfo
        {
            public Vector3 position;
            public Quaternion rotation;
            public PickupIndex pickupIndex;
        }
        public PickupIndex pickupIndex = PickupIndex.none;
        public PickupDisplay pickupDisplay;

        // Creates the pickup object on the ground (server).
        public static GenericPickupController CreatePickup(in CreatePickupInfo info)
        {
            var go = new GameObject("GenericPickup", typeof(NetworkIdentity));
            go.transform.position = info.position;
            go.transform.rotation = info.rotation;
            var c = go.AddComponent<GenericPickupController>();
            c.pickupIndex = info.pickupIndex;
            c.pickupDisplay = new GameObject("PickupDisplay").AddComponent<PickupDisplay>();
            c.pickupDisplay.transform.SetParent(go.transform, false);
            c.pickupDisplay.SetPickup(new UniquePickup(info.pickupIndex), false);
            NetworkServer.Spawn(go);
            return c;
        }

        public string GetDisplayName() => On.RoR2.GenericPickupController.InvokeGetDisplayName(p => p.OrigGetDisplayName(), this);
        string OrigGetDisplayName() { var d = PickupCatalog.GetPickupDef(pickupIndex); return d != null ? Language.GetString(d.nameToken) : "???"; }

        public IInspectInfoProvider GetInspectInfoProvider() => On.RoR2.GenericPickupController.InvokeGetInspectInfoProvider(p => p.OrigGetInspectInfoProvider(), this);
        IInspectInfoProvider OrigGetInspectInfoProvider() => this;
        public bool CanBeInspected() => pickupIndex.isValid;

        public Interactability GetInteractability(Interactor activator) => enabled ? Interactability.Available : Interactability.Disabled;
        // Picking up gives the item (or equipment) to the activator's inventory and removes the pickup.
        public void OnInteractionBegin(Interactor activator)
        {
            var inv = activator ? activator.GetComponent<CharacterBody>()?.inventory : null;
            var def = PickupCatalog.GetPickupDef(pickupIndex);
            if (!inv || def == null) return;
            // New equipment simply replaces the held equipment here, whereas the game drops the
            // old equipment as a new pickup.
            if (def.itemIndex != ItemIndex.None) inv.GiveItemPermanent(ItemCatalog.GetItemDef(def.itemIndex), 1);
            else if (def.equipmentIndex != EquipmentIndex.None) inv.SetEquipmentIndex(def.equipmentIndex, true);
            NetworkServer.Destroy(gameObject);
        }
    }

    public static partial class PickupDropletController
    {
        // The droplet lands at once: the pickup appears where it would fall.
        public static void CreatePickupDroplet(GenericPickupController.CreatePickupInfo pickupInfo, Vector3 position, Vector3 velocity)
        {
            // The game launches a droplet that flies and falls before the pickup appears; here the
            // pickup is placed at once, half the horizontal velocity away, so a terminal's (0, 10,
            // 5) velocity, unrotated, lands it 2.5 units forward.
            pickupInfo.position = position + new Vector3(velocity.x, 0f, velocity.z) * 0.5f;
            GenericPickupController.CreatePickup(pickupInfo);
        }
        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity)
            => CreatePickupDroplet(new GenericPickupController.CreatePickupInfo { pickupIndex = pickupIndex, rotation = Quaternion.identity }, position, velocity);
    }
}
