/*
 * Checks how Categories files items under "Group > Sub" paths and station rails. It covers wiki
 * categories renamed or doubled, stat-based filing for unlisted items, food and mead types, and
 * casts for materials a smelter turns into gear. Each test makes items, runs Load with no recipes,
 * then compares Categories.Of, FoodType, RailGroup, AlsoTool or SubLabel with fixed strings.
 */
using CraftingAndCookingDecluttered;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;
using SkillType = Skills.SkillType;

namespace Tests;

public class CategoriesTests : World
{
    /// <summary>
    /// Makes a consumable with the given health, stamina and eitr values; eitr defaults to zero.
    /// </summary>
    static ItemDrop Food(string name, float health, float stamina, float eitr = 0)
    {
        var item = Item(name, ItemType.Consumable);
        var s = item.m_itemData.m_shared;
        (s.m_food, s.m_foodStamina, s.m_foodEitr) = (health, stamina, eitr);
        return item;
    }

    [Fact]
    public void ItemsAreFiledUnderTheirWikiCategory()
    {
        var wood = Item("Wood");
        Load(new Recipe[0]);
        Assert.Equal("Materials > Wood", Categories.Of(wood));
    }

    [Fact]
    public void WikiCategoriesAreRenamedAndSingleLevelsDoubled()
    {
        // Each item shows one rule: either a wiki name mapped to another group or sub label, or a
        // one-level category such as Light or Fish repeated as its own sub label.
        ItemDrop chest = Item("ArmorHarvester1"), offering = Item("AncientSeed"), lantern = Item("Lantern"),
            witch = Item("MeadBugRepellent"), fish = Item("Fish1");
        Load(new Recipe[0]);

        Assert.Equal("Armor > Chest", Categories.Of(chest));
        Assert.Equal("Misc Items > Boss", Categories.Of(offering));
        Assert.Equal("Light > Light", Categories.Of(lantern));
        Assert.Equal("Mead > Utility", Categories.Of(witch));
        Assert.Equal("Fish > Fish", Categories.Of(fish));
    }

    [Fact]
    public void UnlistedOrBareFoodCategoriesComeFromStatsOrTheFermentedProduct()
    {
        ItemDrop armor = Item("ArmorBronzeChest", ItemType.Chest), mushroom = Food("MushroomBlue", 10, 30),
            mead = Item("TestMeadBase"), unlisted = Item("TestNowhere");
        // The fermenter turns TestMeadBase into MeadEitrMinor, so the base, listed nowhere, takes
        // its mead type from that product.
        new UnityEngine.GameObject("fermenter").AddComponent<Fermenter>().m_conversion.Add(new() { m_from = mead, m_to = Item("MeadEitrMinor") });
        Load(new Recipe[0]);

        Assert.Equal("Armor > Chest", Categories.Of(armor));
        // MushroomBlue gives 10 health and 30 stamina, so its food type is Stamina.
        Assert.Equal("Food > Stamina", Categories.Of(mushroom));
        Assert.Equal("Mead > Eitr", Categories.Of(mead));
        Assert.Equal("Materials > Materials", Categories.Of(unlisted));
    }

    [Fact]
    public void MaterialsThatBecomeGearAreFiledAsCasts()
    {
        ItemDrop sword = Item("TestSword", ItemType.OneHandedWeapon), helmet = Item("TestHelmet", ItemType.Helmet),
            shield = Item("TestShield", ItemType.Shield), trophy = Item("TestTrophy", ItemType.Trophy);
        sword.m_itemData.m_shared.m_skillType = SkillType.Swords;
        // Only made to exist: TestPie is food, so TestPieUncooked below stays a plain material.
        // TestTrophyUncooked files as a cast even though no conversion names it.
        Food("TestPie", 30, 30);
        ItemDrop swordMold = Item("TestSwordMold"), helmetMold = Item("TestHelmetMold"), shieldMold = Item("TestShieldMold"),
            trophyUncooked = Item("TestTrophyUncooked"), pieUncooked = Item("TestPieUncooked");
        var smelter = new UnityEngine.GameObject("smelter").AddComponent<Smelter>();
        // Each mold is smelted into one piece of gear, and the output's type picks the cast label:
        // weapon, armor or shield.
        smelter.m_conversion.Add(new() { m_from = swordMold, m_to = sword });
        smelter.m_conversion.Add(new() { m_from = helmetMold, m_to = helmet });
        smelter.m_conversion.Add(new() { m_from = shieldMold, m_to = shield });
        Load(new Recipe[0]);

        Assert.Equal("Materials > Casts: weapons", Categories.Of(swordMold));
        Assert.Equal("Materials > Casts: armor", Categories.Of(helmetMold));
        Assert.Equal("Materials > Casts: shields", Categories.Of(shieldMold));
        Assert.Equal("Materials > Casts: other", Categories.Of(trophyUncooked));
        Assert.Equal("Materials > Materials", Categories.Of(pieUncooked));
    }

    /// <summary>
    /// 10/10/30 reads Eitr but 10/20/30 reads Balanced, so the largest stat alone doesn't decide
    /// the type.
    /// </summary>
    [Theory]
    [InlineData(10, 10, 30, "Eitr")]
    [InlineData(30, 10, 0, "Health")]
    [InlineData(10, 30, 0, "Stamina")]
    [InlineData(10, 20, 30, "Balanced")]
    public void FoodTypeIsTheStatThatDominates(float health, float stamina, float eitr, string type)
        => Assert.Equal(type, Categories.FoodType(Food("TestFood", health, stamina, eitr).m_itemData.m_shared));

    [Theory]
    [InlineData(ItemType.TwoHandedWeapon, SkillType.Swords, false, "", 0, "Weapons > Swords")]
    [InlineData(ItemType.Bow, SkillType.Fishing, false, "", 0, "Tools > Tools")]
    [InlineData(ItemType.OneHandedWeapon, SkillType.None, true, "Fire Bomb", 0, "Weapons > Bombs")]
    [InlineData(ItemType.OneHandedWeapon, SkillType.None, true, null, 0, "Weapons > Throwing")]
    [InlineData(ItemType.OneHandedWeapon, SkillType.None, false, "", 5, "Weapons > Other")]
    [InlineData(ItemType.OneHandedWeapon, SkillType.None, false, "", 0, "Tools > Tools")]
    [InlineData(ItemType.Hands, SkillType.None, false, "", 0, "Armor > Armor")]
    [InlineData(ItemType.Ammo, SkillType.None, false, "$ammo_arrows", 0, "Weapons > Arrows")]
    [InlineData(ItemType.AmmoNonEquipable, SkillType.None, false, "$ammo_bolts", 0, "Weapons > Bolts")]
    [InlineData(ItemType.Ammo, SkillType.None, false, "$ammo_stones", 0, "Weapons > Missiles")]
    [InlineData(ItemType.None, SkillType.None, false, "", 0, "Misc Items > Misc Items")]
    public void UnlistedItemsAreFiledByTheirStats(ItemType type, SkillType skill, bool thrown, string text, float damage, string path)
    {
        var item = Item("TestGear", type);
        var s = item.m_itemData.m_shared;
        // The one text then fills both the name and the ammo type, so the bomb, throwing and ammo
        // rows each need one parameter; the null row leaves both null.
        s.m_skillType = skill;
        (s.m_name, s.m_ammoType) = (text, text);
        s.m_attack = new() { m_attackType = thrown ? Attack.AttackType.Projectile : Attack.AttackType.Melee };
        // Slash is the only damage set, which splits the armed no-skill row (Other) from the
        // harmless one (Tools).
        s.m_damages.m_slash = damage;
        Load(new Recipe[0]);
        Assert.Equal(path, Categories.Of(item));
    }

    [Fact]
    public void StationsListItemsUnderTheirRails()
    {
        var mead = Item("MeadEitrMinor");
        Load(new Recipe[0]);
        // A mead station lists MeadEitrMinor under its mead rail rather than its category path.
        Assert.Equal("Eitr mead", Categories.RailGroup(mead, foodStation: false, meadStation: true));
    }

    [Fact]
    public void EachKindOfStationHasItsOwnRails()
    {
        ItemDrop wood = Item("Wood"), berries = Item("Blueberries"), feast = Food("FeastMeadows", 40, 40),
            axe = Item("AxeBronze"), lantern = Item("Lantern"), helmet = Item("TestHelmet", ItemType.Helmet), fish = Item("Fish1");
        Load(new Recipe[0]);

        // Arguments are the item, then whether the station is a food station, then whether it is a
        // mead station; wood falls to Misc on both kinds.
        Assert.Equal("Misc", Categories.RailGroup(wood, false, true));
        Assert.Equal("Stamina", Categories.RailGroup(berries, true, false));
        Assert.Equal("Balanced", Categories.RailGroup(feast, true, false));
        Assert.Equal("Misc", Categories.RailGroup(wood, true, false));
        // With neither flag the rails are gear groups, and Fish1, filed Fish > Fish, sits on the
        // Materials rail.
        Assert.Equal("Tools", Categories.RailGroup(lantern, false, false));
        Assert.Equal("Weapons", Categories.RailGroup(axe, false, false));
        Assert.Equal("Armor", Categories.RailGroup(helmet, false, false));
        Assert.Equal("Materials", Categories.RailGroup(fish, false, false));
        Assert.True(Categories.AlsoTool(axe));
        Assert.False(Categories.AlsoTool(wood));
        // SubLabel keeps the part after " > ": Fish for a doubled level, Wood for a two-level
        // path.
        Assert.Equal("Fish", Categories.SubLabel("Fish > Fish"));
        Assert.Equal("Wood", Categories.SubLabel("Materials > Wood"));
    }
}
