using System;

namespace Assets._Inventory
{
    /// <summary>
    /// Economy and slot values for a match. InGameSettings.Setup publishes one of these as
    /// currentInstance.
    /// </summary>
    [Serializable]
    public class InventorySettings
    {
        public static InventorySettings currentInstance;

        //cash reward for team on kill [only if player is dead!!]
        public float finishKillingSpree;
        public float teamCashPerPlayerKilled;
        public float perPlayerLevelKillCash = 20f;
        public float perPlayerBaseKillCash = 300f;
        public float perPlayerLevelAssistCash = 10f;
        public float perPlayerBaseAssistCash = 150f;

        public float per2ndKill = 10f;
        public float per3rdKill = 20f;

        //multikil bonus
        public float perDoubleKill = 25f;
        public float perTripleKill = 50f;
        public float perFirstBlood = 100f;
        public float perLowerLevel = -15f;
        public float perUpperLevel = 10f;

        public int chestVendorItemAddCooldown; // If set on 0 players could take one item multiple times!

        // number of slots for replenable items
        public int maxConsumableItemCount = 2;

        // number of non-replenable slots
        public int maxItemCount = 3;

        //number of sum binded slots(in number of items stored from diffrent unbinded slots)
        public int maxBindedItemCount = 2;

        public float cashIncrease = 5f;
        public float cashIncreaseInterval = 5f;
        public float conquestCashIncrease = 0.5f;

        public float cashForSteal = 100f;
        public float baseShopSameTierPriceRatio = 2f;
        public int cash = 320;
        /// <summary>
        /// This is the default number of slots for each item slot type
        /// </summary>
        public int defaultItemSlotCapacity = 5;

        /// <summary>
        /// This is the default number of slots for each binded slot.
        /// </summary>
        public int bindedItemSlotCapacity = 1;

        public int defaultSynergyItemSlotCapacity = 1;
    }
}
