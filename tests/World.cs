using System;
using System.IO;
using System.Linq;
using BepInEx;
using CraftingAndCookingDecluttered;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Biomes, the databases and Harmony's patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Each test builds a small world and loads it as the host does: the plugin is created once, as
/// BepInEx creates it, and the game's databases wake once their fields are set.
/// </summary>
public abstract class World
{
    static readonly string dir = Path.Combine(Path.GetTempPath(), $"cacd-tests-{Environment.ProcessId}");

    static World()
    {
        Paths.ConfigPath = dir;
        Directory.CreateDirectory(dir);
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    /// <summary>
    /// The last test's world is unloaded, and its files go with it.
    /// </summary>
    protected World()
    {
        foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>())
            if (!go.GetComponent<Plugin>()) Object.Destroy(go);
        File.Delete(ConfigFile("overrides.txt"));
        File.Delete(ConfigFile("dump.csv"));
    }

    protected static string ConfigFile(string kind) => Path.Combine(dir, $"CraftingAndCookingDecluttered.{kind}");

    protected static ItemDrop Item(string name, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material)
    {
        var item = new GameObject(name).AddComponent<ItemDrop>();
        item.m_itemData.m_shared.m_name = name;
        item.m_itemData.m_shared.m_itemType = type;
        return item;
    }

    protected static Recipe Recipe(ItemDrop item, params ItemDrop[] resources) => new()
    {
        m_item = item,
        m_resources = Array.ConvertAll(resources, r => new Piece.Requirement { m_resItem = r, m_amount = 1 }),
    };

    protected static void Spawn(GameObject prefab, Heightmap.Biome biome, bool enabled = true)
        => new GameObject("spawns").AddComponent<SpawnSystemList>().m_spawners.Add(new() { m_prefab = prefab, m_biome = biome, m_enabled = enabled });

    /// <summary>
    /// Where a recipe made of this one ingredient ranks.
    /// </summary>
    protected static string Tier(ItemDrop ingredient) => Biomes.Label(Biomes.OfRecipe(Recipe(Item("Made" + ingredient.name), ingredient)));

    /// <summary>
    /// A world load: ObjectDB holds every item and the recipes, ZNetScene every other object; both
    /// wake after their fields are set. Returns what was logged meanwhile.
    /// </summary>
    protected static string Load(Recipe[] recipes, string overrides = null, bool scene = true)
    {
        if (overrides != null) File.WriteAllText(ConfigFile("overrides.txt"), overrides);
        var prefabs = Resources.FindObjectsOfTypeAll<GameObject>().Where(go => !go.GetComponent<Plugin>()).ToList();
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        var main = new GameObject("_GameMain");
        main.SetActive(false);
        var db = main.AddComponent<ObjectDB>();
        db.m_items.AddRange(prefabs.Where(go => go.GetComponent<ItemDrop>()));
        db.m_recipes.AddRange(recipes);
        if (scene) main.AddComponent<ZNetScene>().m_prefabs.AddRange(prefabs);
        main.SetActive(true);
        Console.SetOut(console);
        return log.ToString();
    }
}
