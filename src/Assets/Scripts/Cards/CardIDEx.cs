/*
 * Maps card IDs between tiers using a fixed offset of 500. Basic troops are 0–499 and their hero
 * versions are 500–999. Basic items are 1000–1499 and their upgraded versions are 1500–1999. The
 * Has checks confirm that the shifted value is a defined CardID before the matching Get method
 * shifts. When no counterpart exists, each Get method returns its input unchanged.
 */
using System;

public static class CardIDEx {

    public static bool IsUpgradedItem(this CardID id)
    {
        if ((int)id >= 1500 && (int)id < 2000)
        { return true; }
        return false;
    }

    public static bool HasUpgradedItem(this CardID id) {
        if ((int)id >= 1000 && (int)id < 1500)
        { return Enum.IsDefined(typeof(CardID), (int)id + 500); }
        return false;
    }

    public static CardID GetBasicItem(this CardID id) {
        if (!IsUpgradedItem(id))
        { return id; }
        // For example, 1503 maps back to 1003; the result is not checked with Enum.IsDefined.
        return (CardID)((int)id - 500);
    }
    public static CardID GetUpgradedItem(this CardID id) {
        if (HasUpgradedItem(id))
        { return (CardID)((int)id + 500); }
        return id;
    }

    //11/15/16 hero troops ABit hard code
    public static bool IsHeroTroop(this CardID id)
    {
        if ((int)id >= 500 && (int)id < 1000)
        { return true; }
        return false;
    }

    public static bool HasHeroTroop(this CardID id)
    {
        if ((int)id >= 0 && (int)id < 500)
        { return Enum.IsDefined(typeof(CardID), (int)id + 500); }
        return false;
    }

    public static CardID GetHeroTroop(this CardID id)
    {
        if (HasHeroTroop(id))
        { return (CardID)((int)id + 500); }
        return id;
    }

    public static CardID GetBasicTroop(this CardID id)
    {
        if (!IsHeroTroop(id))
        { return id; }
        return (CardID)((int)id - 500);
    }
}
