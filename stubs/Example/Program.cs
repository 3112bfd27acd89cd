// Stand-in for the host's part of a start: BepInEx creating the plugin, then the game loading a
// small world. Usage: dotnet run --project stubs/Example -- <config folder>
using System.IO;
using BepInEx;
using CraftingAndCookingDecluttered;
using UnityEngine;

// In a real start BepInEx sets Paths.ConfigPath itself before any plugin wakes. Here it is taken
// from the first argument, so running without one throws IndexOutOfRangeException.
Paths.ConfigPath = Path.GetFullPath(args[0]);
Directory.CreateDirectory(Paths.ConfigPath);
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

ItemDrop Item(string name, string shown, ItemDrop.ItemData.ItemType type)
{
    var item = new GameObject(name).AddComponent<ItemDrop>();
    item.m_itemData.m_shared.m_name = "$item_" + name;
    Localization.instance.m_translations["item_" + name] = shown;
    item.m_itemData.m_shared.m_itemType = type;
    return item;
}

var wood = Item("Wood", "Wood", ItemDrop.ItemData.ItemType.Material);
var ore = Item("GlowOre", "Glow ore", ItemDrop.ItemData.ItemType.Material);
var bar = Item("GlowBar", "Glow bar", ItemDrop.ItemData.ItemType.Material);
var sword = Item("GlowSword", "Glow sword", ItemDrop.ItemData.ItemType.OneHandedWeapon);
sword.m_itemData.m_shared.m_skillType = Skills.SkillType.Swords;
var club = Item("Club", "Club", ItemDrop.ItemData.ItemType.OneHandedWeapon);
club.m_itemData.m_shared.m_skillType = Skills.SkillType.Clubs;

var smelter = new GameObject("smelter");
smelter.AddComponent<Smelter>().m_conversion.Add(new() { m_from = ore, m_to = bar });
var golem = new GameObject("Golem");
golem.AddComponent<CharacterDrop>().m_drops.Add(new() { m_prefab = ore.gameObject });
new GameObject("_ZoneCtrl").AddComponent<SpawnSystemList>().m_spawners.Add(new() { m_prefab = golem, m_biome = Heightmap.Biome.Swamp });

var workbench = new GameObject("piece_workbench").AddComponent<CraftingStation>();
var forge = new GameObject("forge").AddComponent<CraftingStation>();
Recipe Recipe(ItemDrop item, CraftingStation station, params (ItemDrop item, int amount)[] resources)
    => new() { name = "Recipe_" + item.name, m_item = item, m_craftingStation = station,
        m_resources = System.Array.ConvertAll(resources, r => new Piece.Requirement { m_resItem = r.item, m_amount = r.amount }) };

// The game's databases wake once their fields are set.
var main = new GameObject("_GameMain");
main.SetActive(false);
var db = main.AddComponent<ObjectDB>();
db.m_items.AddRange(new[] { wood.gameObject, ore.gameObject, bar.gameObject, sword.gameObject, club.gameObject });
db.m_recipes.Add(Recipe(club, workbench, (wood, 6)));
db.m_recipes.Add(Recipe(sword, forge, (bar, 2), (wood, 3)));
var scene = main.AddComponent<ZNetScene>();
scene.m_prefabs.AddRange(db.m_items);
scene.m_prefabs.AddRange(new[] { smelter, golem });
main.SetActive(true);

System.Console.WriteLine($"Config folder: {Paths.ConfigPath}");
