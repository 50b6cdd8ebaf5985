// Stand-in for Risk of Rain 2: Inventory item stacks, acquisition order and equipment, raising onInventoryChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class Inventory : NetworkBehaviour
    {
        int[] stacks = new int[0];
        public readonly List<ItemIndex> itemAcquisitionOrder = new List<ItemIndex>();
        public EquipmentIndex currentEquipmentIndex { get; private set; } = EquipmentIndex.None;
        public event Action onInventoryChanged;

        void Changed() { SetDirtyBit(1u); onInventoryChanged?.Invoke(); }

        public int GetItemCountPermanent(ItemIndex i) => i >= 0 && (int)i < stacks.Length ? stacks[(int)i] : 0;
        public int GetItemCountPermanent(ItemDef d) => d ? GetItemCountPermanent(d.itemIndex) : 0;
        public int GetItemCountEffective(ItemIndex i) => GetItemCountPermanent(i);
        public int GetItemCountEffective(ItemDef d) => GetItemCountPermanent(d);
        public int GetItemCount(ItemIndex i) => GetItemCountPermanent(i);
        public int GetItemCount(ItemDef d) => GetItemCountPermanent(d);

        public void GiveItemPermanent(ItemIndex i, int count = 1)
        {
            if (i < 0 || (int)i >= ItemCatalog.itemCount || count <= 0) return;
            if (stacks.Length < ItemCatalog.itemCount) Array.Resize(ref stacks, ItemCatalog.itemCount);
            if (stacks[(int)i] == 0) itemAcquisitionOrder.Add(i);
            stacks[(int)i] += count;
            Changed();
        }
        public void GiveItemPermanent(ItemDef d, int count = 1) { if (d) GiveItemPermanent(d.itemIndex, count); }
        public void GiveItem(ItemIndex i, int count = 1) => GiveItemPermanent(i, count);
        public void GiveItem(ItemDef d, int count = 1) => GiveItemPermanent(d, count);

        public void RemoveItemPermanent(ItemIndex i, int count = 1)
        {
            int have = GetItemCountPermanent(i);
            if (have <= 0 || count <= 0) return;
            stacks[(int)i] = Math.Max(0, have - count);
            if (stacks[(int)i] == 0) itemAcquisitionOrder.Remove(i);
            Changed();
        }
        public void RemoveItemPermanent(ItemDef d, int count = 1) { if (d) RemoveItemPermanent(d.itemIndex, count); }
        public void RemoveItem(ItemIndex i, int count = 1) => RemoveItemPermanent(i, count);
        public void RemoveItem(ItemDef d, int count = 1) => RemoveItemPermanent(d, count);

        public void AddItemsFrom(Inventory other)
        {
            if (!other) return;
            foreach (var i in other.itemAcquisitionOrder.ToArray()) GiveItemPermanent(i, other.GetItemCountPermanent(i));
        }
        public void CleanInventory()
        {
            if (itemAcquisitionOrder.Count == 0) return;
            Array.Clear(stacks, 0, stacks.Length);
            itemAcquisitionOrder.Clear();
            Changed();
        }

        public void SetEquipmentIndex(EquipmentIndex newEquipmentIndex, bool isRemovingEquipment)
        {
            if (currentEquipmentIndex == newEquipmentIndex) return;
            currentEquipmentIndex = newEquipmentIndex;
            Changed();
        }
    }
}
