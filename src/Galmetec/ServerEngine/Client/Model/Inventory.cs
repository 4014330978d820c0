using System;
using System.Collections.Generic;
using System.Linq;
using Galmetec.ServerEngine.Client.JsonFx;
using UnityEngine;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// The user's out-of-match inventory: items placed on pages (PageNo, PosX, PosY) and the
    /// overflow items that found no place. Pages are rebuilt from Items on the client.
    /// </summary>
    public class Inventory
    {
        /// <summary>
        /// Raised with the items and the overflow items when a refresh asked to notify and when a
        /// page is added.
        /// </summary>
        public static Action<List<Item>, List<Item>> OnUserItemsRecieve = delegate { };

        private readonly List<EquipmentPage> pages = new List<EquipmentPage>();

        public Inventory()
        {
            Items = new List<Item>();
            OverflowItems = new List<Item>();
        }

        public int UserId { get; set; }

        public int PagesCount { get; set; }

        public List<Item> Items { get; set; }

        public List<Item> OverflowItems { get; set; }

        /// <summary>
        /// Built on the client, so no JSON writer takes it (it has no setter).
        /// </summary>
        [JsonIgnore]
        public List<EquipmentPage> Pages
        {
            get { return pages; }
        }

        [JsonIgnore]
        public bool IsInited { get; private set; }

        /// <summary>
        /// Set while a bind or unbind waits for the backend; position saves are then queued.
        /// </summary>
        [JsonIgnore]
        public bool IsEquipmentBlocked { get; set; }

        [JsonIgnore]
        public bool SaveItemsPositionQueued { get; set; }

        [JsonIgnore]
        public bool IsOverflowEmpty
        {
            get { return OverflowItems == null || OverflowItems.Count == 0; }
        }

        /// <summary>
        /// Downloads the inventory and takes its items and page count.
        /// </summary>
        public void RefreshInventory(bool saveToLocalFile, bool notifyListeners = false)
        {
            PersistentSingleton<ServiceManager>.instance.GetCurrentUserInventory((obj, task) =>
            {
                Inventory fresh = obj as Inventory;
                if (fresh == null)
                {
                    Debug.LogError("Couldn't download the inventory!");
                    return;
                }

                UserId = fresh.UserId;
                PagesCount = fresh.PagesCount;
                Items = fresh.Items ?? new List<Item>();
                OverflowItems = fresh.OverflowItems ?? new List<Item>();
                GeneratePages(Items);
                IsInited = true;

                if (saveToLocalFile)
                {
                    PersistentSingleton<ServiceManager>.instance.SaveInventoryToLocalJSON();
                }
                if (notifyListeners)
                {
                    OnUserItemsRecieve(Items, OverflowItems);
                }
            });
        }

        /// <summary>
        /// Sends the positions of the items on the pages; while equipment is blocked the save is
        /// queued for the end of the bind or unbind.
        /// </summary>
        public void SaveItemsPosition(bool saveToLocalFile = true)
        {
            if (IsEquipmentBlocked)
            {
                SaveItemsPositionQueued = true;
                return;
            }

            PersistentSingleton<ServiceManager>.instance.SaveItemsPosition((obj, task) =>
            {
                if (obj == null || !(bool)obj)
                {
                    Debug.LogError("Couldn't save items position!");
                }
                else if (saveToLocalFile)
                {
                    PersistentSingleton<ServiceManager>.instance.SaveInventoryToLocalJSON();
                }
            }, new List<Item>(Items));
        }

        /// <summary>
        /// One page for each of PagesCount, holding the items whose PageNo points at it.
        /// </summary>
        public void GeneratePages(List<Item> items)
        {
            Pages.Clear();
            for (int i = 0; i < PagesCount; i++)
            {
                Pages.Add(new EquipmentPage(i));
            }

            foreach (Item item in items)
            {
                Pages[item.PageNo].AddItem(item);
            }
        }

        public void RefreshGrids()
        {
            GeneratePages(Items);
        }

        public void AddNewPage()
        {
            Pages.Add(new EquipmentPage(Pages.Count));
            PagesCount = Pages.Count;
            OnUserItemsRecieve(Items, OverflowItems);
        }

        /// <summary>
        /// Takes the item (matched by Id) off the pages and out of the items.
        /// </summary>
        public bool RemoveItem(Item item)
        {
            bool removed = Items.RemoveAll(i => i.Id == item.Id) > 0;
            foreach (EquipmentPage page in Pages)
            {
                page.Items.RemoveAll(i => i.Id == item.Id);
            }
            return removed;
        }

        public bool CanPlaceItemInInventory(Vector2 size)
        {
            return Pages.Any(page => page.HasSpaceFor(Mathf.Max(1, (int)size.x), Mathf.Max(1, (int)size.y)));
        }
    }
}
