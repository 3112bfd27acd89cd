/*
 * Checks how Biomes ranks recipes and items, and how it writes its overrides template and
 * dump.csv. Each test builds prefabs, spawners and stations, runs Load with recipes and optional
 * override text, then reads Biomes.Label, Tier or the dump. Together they fix the rules: a wiki
 * tier is a floor that only a later gating ingredient raises, and an override beats both. Natural
 * drops rank at the earliest biome they spawn in, conversions take their input's rank, and cycles
 * or unknown items read Unsorted.
 */
using System.IO;
using CraftingAndCookingDecluttered;
using UnityEngine;
using Xunit;
using Biome = Heightmap.Biome;

namespace Tests;

public class BiomesTests : World
{
    [Fact]
    public void EachWorldLoadRanksAfreshAndDumpsOnceBothDatabasesWake()
    {
        var recipes = new[] { Recipe(Item("TestBar"), Item("Wood")) };
        Load(recipes, "TestBar = Plains");
        // Columns follow the dump header: prefab, localized name, station or (hand) when there is
        // none, enabled, biome and its source, then category and its source.
        Assert.Contains("TestBar,\"TestBar\",(hand),yes,Plains,override,Materials > Materials,derived", File.ReadAllLines(ConfigFile("dump.csv")));

        // Same recipes, new override: Mountain in the rewritten dump shows each load ranks from
        // scratch rather than keeping the first load's result.
        Load(recipes, "TestBar = Mountain");
        Assert.Contains("TestBar,\"TestBar\",(hand),yes,Mountain,override,Materials > Materials,derived", File.ReadAllLines(ConfigFile("dump.csv")));
    }

    [Fact]
    public void FirstRunWritesTheTemplateAndLoadsNothing()
    {
        var club = Recipe(Item("Club"), Item("Wood"));
        Load(new[] { club });
        // With no override text passed, overrides.txt is left as the template. Club still reading
        // its wiki Meadows shows the template itself forces nothing.
        Assert.StartsWith("# Force an item's biome.", File.ReadAllText(ConfigFile("overrides.txt")));
        Assert.Equal("Meadows", Biomes.Label(Biomes.OfRecipe(club)));
    }

    [Fact]
    public void OverrideLinesAreParsedAsDocumented()
    {
        ItemDrop skipped = Item("TestSkipped"), mixedCase = Item("TestMixedCase"), twice = Item("TestTwice");
        var club = Recipe(Item("Club"), Item("Wood"));
        // A comment, a blank line, a bare name and a two-equals line are dropped silently, so
        // TestSkipped keeps no tier. Biome case is ignored, and a repeated item keeps its last
        // line. Only the unknown biome Moon is dropped with a warning.
        var log = Load(new[] { club }, "#TestSkipped = Moon\n\nTestSkipped\nTestSkipped = Plains = Swamp\n"
            + "TestMixedCase = mOUNTAIN\nTestTwice = Swamp\nTestTwice = Plains\nTestBad = Moon\nClub = Ocean\n");

        Assert.Equal("Unsorted", Tier(skipped));
        Assert.Equal("Mountain", Tier(mixedCase));
        Assert.Equal("Plains", Tier(twice));
        Assert.Equal("[Warning:CraftingAndCookingDecluttered] bad override line: TestBad = Moon", log.Trim());
        // Ocean is later than the wiki's Meadows, but an override also beats a later ingredient.
        Assert.Equal("Ocean", Biomes.Label(Biomes.OfRecipe(club)));
    }

    [Fact]
    public void RecipeRanksByItsLatestIngredientThroughDropsAndConversions()
    {
        ItemDrop ore = Item("TestOre"), bar = Item("TestBar");
        var creature = new GameObject("TestCreature");
        creature.AddComponent<CharacterDrop>().m_drops.Add(new() { m_prefab = ore.gameObject });
        Spawn(creature, Biome.Swamp);
        new GameObject("smelter").AddComponent<Smelter>().m_conversion.Add(new() { m_from = ore, m_to = bar });
        // Trace: the creature spawns in Swamp and drops the ore, so ore is Swamp. The smelter
        // makes bar from ore, so bar is Swamp. The sword takes the later of bar and Wood, which is
        // Swamp.
        var sword = Recipe(Item("TestSword"), bar, Item("Wood"));
        Load(new[] { sword });

        Assert.Equal("Swamp", Biomes.Label(Biomes.OfRecipe(sword)));
    }

    [Fact]
    public void WikiTierIsAFloorThatOnlyALaterIngredientRaises()
    {
        var late = Item("TestLate");
        Spawn(late.gameObject, Biome.Plains);
        Load(new Recipe[0]);

        // Club's wiki tier is Meadows, and its Plains ingredient lifts it.
        Assert.Equal("Plains", Biomes.Label(Biomes.OfRecipe(Recipe(Item("Club"), late))));
        // ArmorBronzeChest keeps its wiki Black Forest whether the ingredient is earlier or has no
        // tier, so an unknown ingredient doesn't make a recipe Unsorted.
        Assert.Equal("Black Forest", Biomes.Label(Biomes.OfRecipe(Recipe(Item("ArmorBronzeChest"), Item("Wood")))));
        Assert.Equal("Black Forest", Biomes.Label(Biomes.OfRecipe(Recipe(Item("ArmorBronzeChest"), Item("TestNowhere")))));
    }

    [Fact]
    public void OnlyResourcesThatGateTheFirstCraftCount()
    {
        var late = Item("TestLate");
        Spawn(late.gameObject, Biome.Plains);
        Load(new Recipe[0]);
        // Each of these would read Plains if its second resource counted. The Meadows results
        // below show that upgrade-only resources and zero amounts are left out.
        var upgrade = Recipe(Item("TestUpgraded"), Item("Wood"), late);
        upgrade.m_resources[1].m_upgraderResource = true;
        var zero = Recipe(Item("TestZero"), Item("Wood"), late);
        zero.m_resources[1].m_amount = 0;
        var fishRaw = Recipe(Item("FishRaw"), Item("Fish1"), Item("Fish7"));
        var anyFish = Recipe(Item("TestFishMeal"), Item("Fish1"), Item("Fish7"));
        // Both recipes get the same ingredients and flag, so only the crafted item decides which
        // rule applies.
        fishRaw.m_requireOnlyOneIngredient = anyFish.m_requireOnlyOneIngredient = true;

        Assert.Equal("Meadows", Biomes.Label(Biomes.OfRecipe(upgrade)));
        Assert.Equal("Meadows", Biomes.Label(Biomes.OfRecipe(zero)));
        // FishRaw takes its earliest fish (Meadows), raised to its wiki floor; others the latest.
        Assert.Equal("Black Forest", Biomes.Label(Biomes.OfRecipe(fishRaw)));
        Assert.Equal("Plains", Biomes.Label(Biomes.OfRecipe(anyFish)));
    }

    [Fact]
    public void NaturalDropsRankAtTheirBiome()
    {
        ItemDrop both = Item("TestBoth"), off = Item("TestOff"), veg = Item("TestVeg"), picked = Item("TestPicked"),
            extra = Item("TestExtra"), rock = Item("TestRock"), rock5 = Item("TestRock5"), debris = Item("TestDebris"),
            log = Item("TestLog"), subLog = Item("TestSubLog"), spawned = Item("TestSpawned");
        // One spawner with two biome flags: the item ranks at the earlier one, Meadows. The
        // disabled spawner below leaves its item Unsorted.
        Spawn(both.gameObject, Biome.Plains | Biome.Meadows);
        Spawn(off.gameObject, Biome.Meadows, enabled: false);
        var bush = new GameObject("TestBush").AddComponent<Pickable>();
        bush.m_itemPrefab = picked.gameObject;
        bush.m_extraDrops.m_drops.Add(new() { m_item = extra.gameObject });
        var rocks = new GameObject("TestRocks");
        rocks.AddComponent<MineRock>().m_dropItems.m_drops.Add(new() { m_item = rock.gameObject });
        rocks.AddComponent<MineRock5>().m_dropItems.m_drops.Add(new() { m_item = rock5.gameObject });
        rocks.AddComponent<DropOnDestroyed>().m_dropWhenDestroyed.m_drops.Add(new() { m_item = debris.gameObject });
        var tree = new GameObject("TestTree").AddComponent<TreeBase>();
        tree.m_logPrefab = new GameObject("TestTreeLog");
        var treeLog = tree.m_logPrefab.AddComponent<TreeLog>();
        treeLog.m_dropWhenDestroyed.m_drops.Add(new() { m_item = log.gameObject });
        treeLog.m_subLogPrefab = new GameObject("TestTreeSubLog");
        treeLog.m_subLogPrefab.AddComponent<TreeLog>().m_dropWhenDestroyed.m_drops.Add(new() { m_item = subLog.gameObject });
        var stump = new GameObject("TestStump");
        stump.AddComponent<Destructible>().m_spawnWhenDestroyed = spawned.gameObject;
        // One Swamp spawn per holder. Every item their components give then ranks Swamp, even the
        // sub log two prefabs down the tree.
        foreach (var go in new[] { bush.gameObject, rocks, tree.gameObject, stump }) Spawn(go, Biome.Swamp);
        var zone = new GameObject("_ZoneCtrl");
        // While inactive, the ZoneSystem doesn't wake to set its instance. SetActive(true) wakes
        // it, and the second Load then finds the vegetation.
        zone.SetActive(false);
        zone.AddComponent<ZoneSystem>().m_vegetation.Add(new() { m_prefab = veg.gameObject, m_biome = Biome.Mountain });

        Load(new Recipe[0]);
        Assert.Equal("Unsorted", Tier(veg));  // vegetation is seen only with a ZoneSystem
        zone.SetActive(true);
        Load(new Recipe[0]);

        Assert.Equal("Meadows", Tier(both));
        Assert.Equal("Unsorted", Tier(off));
        Assert.Equal("Mountain", Tier(veg));
        foreach (var item in new[] { picked, extra, rock, rock5, debris, log, subLog, spawned })
            Assert.Equal("Swamp", Tier(item));
    }

    [Fact]
    public void ConversionsRankAsTheirInput()
    {
        var raw = Item("TestRaw");
        Spawn(raw.gameObject, Biome.Mistlands);
        ItemDrop smelted = Item("TestSmelted"), cooked = Item("TestCooked"), fermented = Item("TestFermented");
        var stations = new GameObject("TestStations");
        // One raw input feeds all three station kinds, and each output ranks Mistlands with it.
        stations.AddComponent<Smelter>().m_conversion.Add(new() { m_from = raw, m_to = smelted });
        stations.AddComponent<CookingStation>().m_conversion.Add(new() { m_from = raw, m_to = cooked });
        stations.AddComponent<Fermenter>().m_conversion.Add(new() { m_from = raw, m_to = fermented });
        Load(new Recipe[0]);

        foreach (var item in new[] { smelted, cooked, fermented })
            Assert.Equal("Mistlands", Tier(item));
    }

    [Fact]
    public void CyclesAndItemsWithNoTierReadUnsorted()
    {
        ItemDrop a = Item("TestCycleA"), b = Item("TestCycleB");
        // Each item is the other's only ingredient, so neither reaches a biome.
        Load(new[] { Recipe(a, b), Recipe(b, a) });

        Assert.Equal("Unsorted", Tier(a));
        Assert.Equal("Unsorted", Tier(Item("Acorn")));  // the wiki gives it no biome
    }

    [Fact]
    public void DumpWritesARowPerRecipeWithItsSources()
    {
        var quoted = Item("TestQuoted");
        quoted.m_itemData.m_shared.m_name = "$item_testquoted";
        // The name is localized, and its double quotes come out as single quotes inside the quoted
        // CSV field.
        Localization.instance.m_translations["item_testquoted"] = "The \"Big\" One";
        var station = new GameObject("forge").AddComponent<CraftingStation>();
        var forged = Recipe(Item("TestForged"), Item("Wood"));
        forged.m_craftingStation = station;
        forged.m_enabled = false;
        var late = Item("TestLate");
        Spawn(late.gameObject, Biome.Plains);
        // There is one row per recipe in database order, so Club appears twice. The second Club
        // row reads derived because its Plains ingredient lifted it above the wiki tier.
        Load(new[] { Recipe(Item("Club"), Item("Wood")), forged, Recipe(quoted, Item("Wood")), Recipe(Item("Club"), late) }, "TestForged = Swamp");

        Assert.Equal(new[] {
            "prefab,name,station,enabled,biome,biome_source,category,category_source",
            "Club,\"Club\",(hand),yes,Meadows,wiki,Weapons > Clubs,wiki",
            "TestForged,\"TestForged\",forge,no,Swamp,override,Materials > Materials,derived",
            "TestQuoted,\"The 'Big' One\",(hand),yes,Meadows,derived,Materials > Materials,derived",
            "Club,\"Club\",(hand),yes,Plains,derived,Weapons > Clubs,wiki",
        }, File.ReadAllLines(ConfigFile("dump.csv")));
    }

    [Fact]
    public void DumpWaitsForBothDatabasesAndIsWrittenOncePerReset()
    {
        new GameObject("_scene").AddComponent<ZNetScene>();
        // A woken ZNetScene alone writes no dump; the file appears only after Load.
        Assert.False(File.Exists(ConfigFile("dump.csv")));
        Load(new Recipe[0], scene: false);
        Assert.True(File.Exists(ConfigFile("dump.csv")));

        File.Delete(ConfigFile("dump.csv"));
        // After the first dump, DumpOnce does nothing, even with the file gone, until Reset.
        Biomes.DumpOnce();
        Assert.False(File.Exists(ConfigFile("dump.csv")));
        Biomes.Reset();
        Biomes.DumpOnce();
        Assert.True(File.Exists(ConfigFile("dump.csv")));
    }
}
