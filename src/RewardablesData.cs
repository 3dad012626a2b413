/*
 * Page holding unlockable and givable reward lists, plus one mini-level gift item. OnEnable builds
 * Id lookup dictionaries from the lists, and the Get methods read those dictionaries. The Add
 * methods update a dictionary first and then its list, so the two stay in step. UnlockableItem can
 * convert itself to a GivableItem through a type mapping, and returns null when its type has no
 * givable counterpart.
 */
using System.Collections.Generic;

public class RewardablesData : DataPage
{
    public List<UnlockableItem> Unlockables = new List<UnlockableItem>();
    public UnlockableItem MiniLevelGift = new UnlockableItem();
    public List<GivableItem> Givables = new List<GivableItem>();
    private Dictionary<string, UnlockableItem> _nameToItemMapUnlockables;
    private Dictionary<string, UnlockableItem> _nameToItemMiniMapGifts;
    private Dictionary<string, GivableItem> _nameToItemMapGivables;

    protected override void OnEnable()
    {
        base.OnEnable();

        _nameToItemMapUnlockables = new Dictionary<string, UnlockableItem>();

        foreach (var item in Unlockables)
        {
            // Items with a null or empty Id stay in the list but cannot be looked up by Id.
            if (string.IsNullOrEmpty(item.Id))
                continue;

            // The indexer lets a later duplicate Id replace an earlier one in the map, while the
            // list keeps both.
            _nameToItemMapUnlockables[item.Id] = item;
        }

        _nameToItemMapGivables = new Dictionary<string, GivableItem>();

        foreach (var item in Givables)
        {
            if (string.IsNullOrEmpty(item.Id))
                continue;

            _nameToItemMapGivables[item.Id] = item;
        }
    }

    public UnlockableItem GetUnlockableItemByName(string name)
    {
        UnlockableItem item = null;

        // Returns null for an unknown Id; a null name makes TryGetValue throw. The map exists only
        // once OnEnable has run.
        _nameToItemMapUnlockables.TryGetValue(name, out item);

        return item;
    }

    public GivableItem GetGivableItemByName(string name)
    {
        GivableItem item = null;

        _nameToItemMapGivables.TryGetValue(name, out item);

        return item;
    }

    public void AddUnlockableItem(RewardablesData.UnlockableItem item)
    {
        // Add throws on a duplicate or null Id before the list is touched, so a failed call leaves
        // both collections unchanged.
        _nameToItemMapUnlockables.Add(item.Id, item);
        Unlockables.Add(item);
    }

    public void AddGivableItem(RewardablesData.GivableItem item)
    {
        _nameToItemMapGivables.Add(item.Id, item);
        Givables.Add(item);
    }

    public void AddMiniMapGiftsLevel(int lastLevelNumber)
    {
        // The level is stored as a string, for example 25 becomes "25".
        MiniLevelGift.LevelNumber = lastLevelNumber.ToString();
    }

    /// <summary>
    /// Replaces the gift with the passed object itself, keeping the previous LevelNumber and
    /// forcing IsGift on. An item carrying LevelNumber "3" ends with "25" if that was set before.
    /// </summary>
    public void AddMiniMapGifts(RewardablesData.UnlockableItem item)
    {
        var currentLvlNumber = MiniLevelGift.LevelNumber;
        MiniLevelGift = item;
        MiniLevelGift.IsGift = true;
        MiniLevelGift.LevelNumber = currentLvlNumber;
    }

    [System.Serializable]
    public class RewardableItem
    {
        public string Id;
        public string SpriteName;
        public int Amount;
        public bool IsGift;
    }

    [System.Serializable]
    public class UnlockableItem : RewardableItem
    {
        public string LevelNumber;
        public int CollectedStars;
        public Type ItemType;

        public UnlockableItem()
        {
            IsGift = false;
            // -1 stands apart from any real count of zero or more.
            CollectedStars = -1;
        }

        /// <summary>
        /// Shared fields are copied, and IsGift overrides the GivableItem default of true. Types
        /// without an equivalent, such as Booster or MysteryBox, give null.
        /// </summary>
        public GivableItem ToGivableItem()
        {
            GivableItem result = new GivableItem();

            result.ItemType = GetGivableTypeEquivalent(ItemType);

            if (result.ItemType == GivableItem.Type.None)
            {
                return null;
            }

            result.Id = Id;
            result.SpriteName = SpriteName;
            result.Amount = Amount;
            result.IsGift = IsGift;
            result.IsMysteryGift = false;

            return result;
        }

        /// <summary>
        /// The mapping goes by member name, because the numeric values differ between the enums.
        /// Casting Coins (6) directly would give AllPowerUps (6).
        /// </summary>
        public static GivableItem.Type GetGivableTypeEquivalent(UnlockableItem.Type ItemType)
        {
            switch (ItemType)
            {
                case UnlockableItem.Type.Coins: return GivableItem.Type.Coin;
                case UnlockableItem.Type.Life: return GivableItem.Type.Life;

                case UnlockableItem.Type.RainbowfyPowerUp: return GivableItem.Type.RainbowfyPowerUp;
                case UnlockableItem.Type.CrossClearPowerUp: return GivableItem.Type.CrossClearPowerUp;
                case UnlockableItem.Type.MagneticPowerUp: return GivableItem.Type.MagneticPowerUp;

                case UnlockableItem.Type.AllPowerUps: return GivableItem.Type.AllPowerUps;
                case UnlockableItem.Type.OhBoovMove: return GivableItem.Type.OhBoovMove;
                case UnlockableItem.Type.TipBoovMove: return GivableItem.Type.TipBoovMove;
                case UnlockableItem.Type.SmekBoovMove: return GivableItem.Type.SmekBoovMove;
                case UnlockableItem.Type.LucyBoovMove: return GivableItem.Type.LucyBoovMove;
                case UnlockableItem.Type.PigBoovMove: return GivableItem.Type.PigBoovMove;

                default:
                    return GivableItem.Type.None;
            }
        }

        public enum Type
        {
            None = 0,
            PowerUP,
            CharacterBoovMove,
            Booster,
            Character,
            WheelOfSmek,
            Coins,
            MysteryBox,
            Life,

            RainbowfyPowerUp,
            CrossClearPowerUp,
            MagneticPowerUp,

            AllPowerUps,
            OhBoovMove,
            TipBoovMove,
            SmekBoovMove,
            LucyBoovMove,
            PigBoovMove
        }
    }

    [System.Serializable]
    public class GivableItem : RewardableItem
    {
        public Type ItemType;
        public bool IsMysteryGift;

        /// <summary>
        /// Givables default to gifts, unlike unlockables.
        /// </summary>
        public GivableItem()
        {
            IsGift = true;
            IsMysteryGift = false;
        }

        /// <summary>
        /// The numbers are explicit and not in declaration order. WheelOfSmekSpin and
        /// UnlimitedLifeHour have no unlockable counterpart in the mapping.
        /// </summary>
        public enum Type
        {
            None = 0,
            Coin,
            Life,

            RainbowfyPowerUp,
            CrossClearPowerUp,
            MagneticPowerUp,

            AllPowerUps,
            OhBoovMove,
            TipBoovMove,
            SmekBoovMove,
            LucyBoovMove = 11,
            PigBoovMove = 13,

            WheelOfSmekSpin = 10,
            UnlimitedLifeHour = 12,
        }
    }
}
