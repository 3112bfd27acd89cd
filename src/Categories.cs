/*
 * Builds a "Group > Sub" category path for an item and maps that path onto the rail groups a
 * station shows. The wiki category is preferred, with a fallback to the item's type, skill and
 * food stats. Of relies on Biomes in two ways: fermenter inputs with no wiki entry take their
 * output's category, and plain materials that turn into weapons, armor or shields get a "Casts"
 * sub-category. RailGroup, the Group and Sub helpers, and the three group arrays let callers sort
 * items into rails.
 */
using System;
using System.Collections.Generic;

namespace CraftingAndCookingDecluttered;

static class Categories
{
    // Tools that are also what you'd swing when gathering
    static readonly HashSet<string> harvestAxes = new() { "AxeStone", "AxeFlint", "AxeBronze", "AxeIron", "AxeSilver_TW", "AxeBlackMetal" };

    public static string Of(ItemDrop item)
    {
        string cat = WikiData.Items.TryGetValue(item.name, out var entry) ? entry.Category : "";
        // The fermented output's full path is returned as is; none of the renames below are
        // applied on top.
        if (cat == "" && Biomes.FermentsTo(item.name) is { } fermented && fermented != item)
            return Of(fermented);
        // A wiki "Food" entry is recomputed from the item's stats, so it gets a Health, Stamina,
        // Eitr or Balanced sub-category.
        if (cat == "" || cat == "Food")
            cat = Fallback(item.m_itemData.m_shared);

        if (cat == "Armor > Body")
            cat = "Armor > Chest";
        // Items that start a boss fight.
        if (cat == "Misc Items > Forsaken offerings")
            cat = "Misc Items > Boss";
        if (cat == "Light sources")
            cat = "Light";
        if (cat == "Mead > Bog Witch")
            cat = "Mead > Utility";

        // Every returned path contains " > ", which Group and Sub depend on; a single-level
        // "Materials" becomes "Materials > Materials".
        string path = cat.Contains(" > ") ? cat : $"{cat} > {cat}";

        // The product's own path decides the cast type. Shields are checked before the Weapons
        // group because they sit in it. A non-food "Uncooked" item counts as "other", and a food
        // product leaves the path unchanged.
        if (path == "Materials > Materials" && Biomes.ProductOf(item.name) is { } product && product != item)
        {
            string productPath = Of(product);
            string productGroup = Group(productPath);
            string what = productPath == "Weapons > Shields" ? "shields"
                : productGroup == "Weapons" ? "weapons"
                : productGroup == "Armor" ? "armor"
                : productGroup != "Food" && item.name.EndsWith("Uncooked", StringComparison.Ordinal) ? "other"
                : null;
            if (what != null)
                path = $"Materials > Casts: {what}";
        }
        return path;
    }

    public static bool AlsoTool(ItemDrop item) => harvestAxes.Contains(item.name);

    /// <summary>
    /// Splits at the first " &gt; ", so "Food &gt; Health" gives Group "Food" and Sub "Health".
    /// </summary>
    public static string Group(string path) => path[..path.IndexOf(" > ", StringComparison.Ordinal)];
    public static string Sub(string path) => path[(path.IndexOf(" > ", StringComparison.Ordinal) + 3)..];
    /// <summary>
    /// True for paths built from a single-level category, such as "Tools &gt; Tools", for which
    /// SubLabel shows just "Tools".
    /// </summary>
    public static bool SingleLevel(string path) => Group(path) == Sub(path);
    public static string SubLabel(string path) => SingleLevel(path) ? Group(path) : Sub(path);

    /// <summary>
    /// RailGroup returns only entries of these arrays or "Misc", and the strings must match
    /// exactly.
    /// </summary>
    public static readonly string[] GearGroups = { "Tools", "Materials", "Weapons", "Armor" };
    public static readonly string[] FoodGroups = { "Health", "Stamina", "Eitr", "Balanced", "Misc" };
    public static readonly string[] MeadGroups = { "Health mead", "Stamina mead", "Eitr mead", "Resistance mead", "Utility mead", "Misc" };

    public static bool IsFood(ItemDrop.ItemData.SharedData s)
        => s.m_food + s.m_foodStamina + s.m_foodEitr > 0;

    /// <summary>
    /// Eitr is checked first and wins when health and stamina are each under half of it (20, 10, 80
    /// gives Eitr). Health wins when stamina is under half of health (40, 15, 0). Stamina wins the
    /// reverse case (10, 30, 0), and anything else is Balanced.
    /// </summary>
    public static string FoodType(ItemDrop.ItemData.SharedData s)
    {
        float h = s.m_food, st = s.m_foodStamina, e = s.m_foodEitr;
        if (h < e / 2 && st < e / 2) return "Eitr";
        if (st < h / 2) return "Health";
        if (h < st / 2) return "Stamina";
        return "Balanced";
    }

    public static string RailGroup(ItemDrop item, bool foodStation, bool meadStation)
    {
        string p = Of(item);
        string g = Group(p), s = Sub(p);
        if (meadStation)
            return g == "Mead" && Array.IndexOf(MeadGroups, s + " mead") >= 0 ? s + " mead" : "Misc";
        if (foodStation)
        {
            // A listed wiki food sub is used directly; otherwise the rail is recomputed from
            // stats, and non-food items go to Misc.
            if (g == "Food" && Array.IndexOf(FoodGroups, s) >= 0)
                return s;
            var d = item.m_itemData.m_shared;
            return IsFood(d) ? FoodType(d) : "Misc";
        }
        // Other stations fold every group into the four GearGroups, so Food, Fish, Trophies, Misc
        // Items and Mead all land in Materials.
        return g switch
        {
            "Tools" or "Light" or "Bait" => "Tools",
            "Weapons" => "Weapons",
            "Armor" or "Trinket" or "Accessories" => "Armor",
            _ => "Materials",
        };
    }

    /// <summary>
    /// Used for weapons whose skill isn't listed. Projectile attacks are split on "bomb" appearing
    /// in the name, ignoring case, and other attacks count as weapons only if they deal damage.
    /// </summary>
    static string UnknownSkillWeapon(ItemDrop.ItemData.SharedData s)
    {
        if (s.m_attack != null && s.m_attack.m_attackType == Attack.AttackType.Projectile)
            return (s.m_name ?? "").IndexOf("bomb", StringComparison.OrdinalIgnoreCase) >= 0 ? "Weapons > Bombs" : "Weapons > Throwing";
        return s.m_damages.GetTotalDamage() > 0 ? "Weapons > Other" : "Tools";
    }

    static string Fallback(ItemDrop.ItemData.SharedData s)
    {
        // Food stats are checked before item type, so any item with food value files as food
        // whatever its type.
        if (IsFood(s)) return "Food > " + FoodType(s);
        switch (s.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                return s.m_skillType switch
                {
                    Skills.SkillType.Swords     => "Weapons > Swords",
                    Skills.SkillType.Knives     => "Weapons > Knives",
                    Skills.SkillType.Clubs      => "Weapons > Clubs",
                    Skills.SkillType.Axes       => "Weapons > Axes",
                    Skills.SkillType.Polearms   => "Weapons > Polearms",
                    Skills.SkillType.Spears     => "Weapons > Spears",
                    Skills.SkillType.Unarmed    => "Weapons > Unarmed",
                    Skills.SkillType.Bows       => "Weapons > Bows",
                    Skills.SkillType.Crossbows  => "Weapons > Crossbows",
                    Skills.SkillType.ElementalMagic => "Weapons > Elemental Magic",
                    Skills.SkillType.BloodMagic => "Weapons > Blood Magic",
                    Skills.SkillType.Pickaxes   => "Tools",
                    Skills.SkillType.Fishing    => "Tools",
                    _                           => UnknownSkillWeapon(s),
                };
            case ItemDrop.ItemData.ItemType.Shield:       return "Weapons > Shields";
            case ItemDrop.ItemData.ItemType.Helmet:       return "Armor > Head";
            // Of renames this to "Armor > Chest".
            case ItemDrop.ItemData.ItemType.Chest:        return "Armor > Body";
            case ItemDrop.ItemData.ItemType.Legs:         return "Armor > Legs";
            case ItemDrop.ItemData.ItemType.Shoulder:     return "Armor > Capes";
            // Single-level results like this become "Armor > Armor" in Of.
            case ItemDrop.ItemData.ItemType.Hands:        return "Armor";
            case ItemDrop.ItemData.ItemType.Utility:      return "Accessories";
            case ItemDrop.ItemData.ItemType.Trinket:      return "Trinket";
            case ItemDrop.ItemData.ItemType.Ammo:
            case ItemDrop.ItemData.ItemType.AmmoNonEquipable:
                // Ammo is split by its ammo type token, and any type other than arrows or bolts is
                // filed as Missiles.
                return s.m_ammoType == "$ammo_arrows" ? "Weapons > Arrows"
                    : s.m_ammoType == "$ammo_bolts" ? "Weapons > Bolts"
                    : "Weapons > Missiles";
            case ItemDrop.ItemData.ItemType.Tool:         return "Tools";
            case ItemDrop.ItemData.ItemType.Torch:        return "Light";
            case ItemDrop.ItemData.ItemType.Consumable:   return "Food > Mead";
            case ItemDrop.ItemData.ItemType.Material:     return "Materials";
            case ItemDrop.ItemData.ItemType.Fish:         return "Fish";
            case ItemDrop.ItemData.ItemType.Trophy:       return "Trophies";
            default:                                      return "Misc Items";
        }
    }
}
