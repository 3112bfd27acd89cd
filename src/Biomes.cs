/*
 * Assigns each item and recipe a progression tier, an index into the biome order, with Unknown
 * meaning unsorted. Build runs lazily once after each Reset and reads the recipe list, every
 * smelter, cooking station and fermenter conversion, and the drops of enabled spawners and
 * vegetation, so ObjectDB and ZNetScene must exist by then. OfRecipe and OfItem take a tier from a
 * user override, then the wiki table, then derivation. An item's tier is the lowest of where it is
 * found naturally and what its cheapest recipe or conversion input needs, memoised in cache.
 * DumpOnce writes the results and their sources to a CSV.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CraftingAndCookingDecluttered;

static class Biomes
{
    /// <summary>
    /// Position here is the tier number, so Meadows is 0 and DeepNorth 8; every Min and Max
    /// comparison in the class relies on this order.
    /// </summary>
    static readonly Heightmap.Biome[] progression = {
        Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Ocean,
        Heightmap.Biome.Swamp, Heightmap.Biome.Mountain, Heightmap.Biome.Plains,
        Heightmap.Biome.Mistlands, Heightmap.Biome.AshLands, Heightmap.Biome.DeepNorth,
    };

    /// <summary>
    /// Holds one more entry than progression; the last one, "Unsorted", is the label for Unknown.
    /// </summary>
    static readonly string[] labels = { "Meadows", "Black Forest", "Ocean", "Swamp",
        "Mountain", "Plains", "Mistlands", "Ashlands", "Deep North", "Unsorted" };

    /// <summary>
    /// Equals 9, above every real tier, so a plain Math.Min in OfItem already treats it as "no
    /// information", while MaxKnown and MinKnown have to skip it explicitly.
    /// </summary>
    public static readonly int Unknown = progression.Length;

    static readonly Dictionary<string, int> cache = new();
    static Dictionary<string, int> overrides;
    /// <summary>
    /// Lowest tier at which each item is found in the world; being null also marks that Build has
    /// not run since Reset.
    /// </summary>
    static Dictionary<string, int> natural;
    static Dictionary<string, List<Recipe>> recipesFor;      // product name -> its recipes
    static Dictionary<string, List<string>> conversionsFor;  // product name -> cooked/smelted inputs

    /// <summary>
    /// For these products, a recipe that takes any one of its ingredients gets the earliest
    /// ingredient tier instead of the latest.
    /// </summary>
    static readonly HashSet<string> earliestIngredient = new() { "FishRaw" };

    static readonly Dictionary<string, ItemDrop> fermentsTo = new();
    /// <summary>
    /// Keyed by input name and covers every conversion source; a later conversion of the same input
    /// replaces an earlier one.
    /// </summary>
    static readonly Dictionary<string, ItemDrop> convertsTo = new();
    public static ItemDrop FermentsTo(string name)
    {
        Build();
        return fermentsTo.TryGetValue(name, out var x) ? x : null;
    }

    static bool dumped;

    /// <summary>
    /// Clamps any tier above Unknown to "Unsorted".
    /// </summary>
    public static string Label(int tier) => labels[Math.Min(tier, Unknown)];

    static int RankOfLabel(string label)
    {
        // A missing label and "Unsorted" both give Unknown.
        int i = Array.IndexOf(labels, label);
        return i < 0 || i == Unknown ? Unknown : i;
    }

    public static void Reset()
    {
        // Setting natural to null makes the next public call rebuild everything, including
        // re-reading the overrides file.
        cache.Clear(); fermentsTo.Clear(); convertsTo.Clear(); natural = null; dumped = false;
    }

    /// <summary>
    /// Biome is a flag set, and the first listed biome whose bit is present wins, so a mask of
    /// BlackForest and Mountain ranks 1.
    /// </summary>
    static int Rank(Heightmap.Biome b)
    {
        for (int i = 0; i < progression.Length; i++)
            if ((b & progression[i]) != 0) return i;
        return Unknown;
    }

    /// <summary>
    /// Unknown counts as absent: MaxKnown(9, 3) is 3, MaxKnown(2, 5) is 5, and two Unknowns stay
    /// Unknown.
    /// </summary>
    static int MaxKnown(int a, int b) => a == Unknown ? b : b == Unknown ? a : Math.Max(a, b);
    static int MinKnown(int a, int b) => a == Unknown ? b : b == Unknown ? a : Math.Min(a, b);

    static bool Wiki(string prefab, out int tier)
    {
        tier = WikiData.Items.TryGetValue(prefab, out var e) ? RankOfLabel(e.Tier) : Unknown;
        return tier != Unknown;
    }

    // For dump.csv: tells an override apart from the wiki from a derived value; a wiki tier that
    // ingredients raise counts as derived.
    public static bool FromWiki(Recipe r)
        => Wiki(r.m_item.name, out var w) && !overrides.ContainsKey(r.m_item.name) && w == OfRecipe(r);

    /// <summary>
    /// An override wins outright; otherwise ingredients can only raise a wiki tier (wiki 1 with an
    /// ingredient at 4 gives 4), and without a wiki entry the ingredient tier is used as is.
    /// </summary>
    public static int OfRecipe(Recipe r)
    {
        Build();
        string product = r.m_item.name;
        if (overrides.TryGetValue(product, out var o)) return o;
        int ingredients = Ingredients(r);
        if (!Wiki(product, out var w)) return ingredients;
        return MaxKnown(w, ingredients);
    }

    /// <summary>
    /// Returns the latest tier among the counted ingredients, or Unknown if none count.
    /// </summary>
    static int Ingredients(Recipe r)
    {
        bool earliest = r.m_requireOnlyOneIngredient && earliestIngredient.Contains(r.m_item.name);
        int tier = Unknown;
        foreach (var req in r.m_resources)
        {
            // Upgrade-only resources and zero amounts are skipped because they don't gate the
            // first craft.
            if (!req.m_resItem || req.m_upgraderResource || req.m_amount <= 0) continue;
            int t = OfItem(req.m_resItem.name);
            tier = earliest ? MinKnown(tier, t) : MaxKnown(tier, t);
        }
        return tier;
    }

    static int OfItem(string name)
    {
        if (cache.TryGetValue(name, out var c)) return c;
        if (overrides.TryGetValue(name, out var o) || Wiki(name, out o)) return cache[name] = o;
        cache[name] = Unknown;  // a cycle reads as Unknown rather than recursing forever

        // The easiest route decides: an item found at tier 5 but craftable from tier-2 parts gets
        // 2.
        int t = natural.TryGetValue(name, out var n) ? n : Unknown;
        if (recipesFor.TryGetValue(name, out var rs))
            foreach (var r in rs) t = Math.Min(t, Ingredients(r));
        if (conversionsFor.TryGetValue(name, out var ins))
            foreach (var i in ins) t = Math.Min(t, OfItem(i));
        return cache[name] = t;
    }

    static void Build()
    {
        if (natural != null) return;
        natural = new();
        recipesFor = new(); conversionsFor = new();
        LoadOverrides();

        foreach (var r in ObjectDB.instance.m_recipes)
            if (r && r.m_item) Add(recipesFor, r.m_item.name, r);

        foreach (var prefab in ZNetScene.instance.m_prefabs)
        {
            if (!prefab) continue;
            // The ?? new() turns a missing component into an empty loop.
            foreach (var c in prefab.GetComponent<Smelter>()?.m_conversion ?? new())
                AddConversion(c.m_from, c.m_to);
            foreach (var c in prefab.GetComponent<CookingStation>()?.m_conversion ?? new())
                AddConversion(c.m_from, c.m_to);
            if (prefab.GetComponent<Fermenter>() is { } f)
                foreach (var c in f.m_conversion)
                {
                    AddConversion(c.m_from, c.m_to);
                    // Also recorded per input, so Categories.Of can give a fermenter input its
                    // output's category.
                    if (c.m_from && c.m_to) fermentsTo[c.m_from.name] = c.m_to;
                }
        }

        // Each source's biome mask becomes a single rank through Rank.
        foreach (var list in Resources.FindObjectsOfTypeAll<SpawnSystemList>())
            foreach (var s in list.m_spawners)
                if (s.m_enabled) Drops(s.m_prefab, Rank(s.m_biome), 0);
        if (ZoneSystem.instance)
            foreach (var v in ZoneSystem.instance.m_vegetation)
                if (v.m_enable) Drops(v.m_prefab, Rank(v.m_biome), 0);
    }

    /// <summary>
    /// Stored in both directions: output to inputs for OfItem, and input to output for ProductOf.
    /// </summary>
    static void AddConversion(ItemDrop from, ItemDrop to)
    {
        if (!from || !to) return;
        Add(conversionsFor, to.name, from.name);
        convertsTo[from.name] = to;
    }

    /// <summary>
    /// A known conversion comes first; otherwise a name ending in "Uncooked" maps to the prefab
    /// without that suffix ("FooUncooked" to "Foo"), and null results when neither applies.
    /// </summary>
    public static ItemDrop ProductOf(string name)
    {
        Build();
        if (convertsTo.TryGetValue(name, out var converted)) return converted;
        if (!name.EndsWith("Uncooked", StringComparison.Ordinal) || !ObjectDB.instance) return null;
        var prefab = ObjectDB.instance.GetItemPrefab(name[..^"Uncooked".Length]);
        return prefab ? prefab.GetComponent<ItemDrop>() : null;
    }

    static void Add<T>(Dictionary<string, List<T>> d, string key, T value)
    {
        if (!d.TryGetValue(key, out var l)) d[key] = l = new();
        l.Add(value);
    }

    static void Note(GameObject item, int rank)
    {
        if (!item) return;
        // Keeps the lowest rank seen, so an item found in several biomes belongs to the earliest
        // one.
        if (!natural.TryGetValue(item.name, out var r) || rank < r) natural[item.name] = rank;
    }

    static void Note(DropTable table, int rank)
    {
        if (table?.m_drops == null) return;
        foreach (var d in table.m_drops) Note(d.m_item, rank);
    }

    /// <summary>
    /// Recursion into logs, sub-logs and destroyed spawns stops past depth 3, so at most four
    /// levels are walked; sources with an unknown biome add nothing.
    /// </summary>
    static void Drops(GameObject go, int rank, int depth)
    {
        if (!go || rank == Unknown || depth > 3) return;

        if (go.GetComponent<ItemDrop>()) Note(go, rank);

        if (go.GetComponent<CharacterDrop>() is { } cd)
            foreach (var d in cd.m_drops) Note(d.m_prefab, rank);

        if (go.GetComponent<Pickable>() is { } p) { Note(p.m_itemPrefab, rank); Note(p.m_extraDrops, rank); }

        if (go.GetComponent<MineRock>() is { } mr) Note(mr.m_dropItems, rank);
        if (go.GetComponent<MineRock5>() is { } mr5) Note(mr5.m_dropItems, rank);
        if (go.GetComponent<DropOnDestroyed>() is { } dd) Note(dd.m_dropWhenDestroyed, rank);

        if (go.GetComponent<TreeBase>() is { } t) { Note(t.m_dropWhenDestroyed, rank); Drops(t.m_logPrefab, rank, depth + 1); }
        if (go.GetComponent<TreeLog>() is { } tl) { Note(tl.m_dropWhenDestroyed, rank); Drops(tl.m_subLogPrefab, rank, depth + 1); }
        if (go.GetComponent<Destructible>() is { } de) Drops(de.m_spawnWhenDestroyed, rank, depth + 1);
    }

    static void LoadOverrides()
    {
        overrides = new();
        string f = Path.Combine(Plugin.ConfigDir, "CraftingAndCookingDecluttered.overrides.txt");
        // When the file is missing, a commented template is written and the overrides stay empty.
        if (!File.Exists(f))
        {
            File.WriteAllText(f, "# Force an item's biome. Use the prefab name from CraftingAndCookingDecluttered.dump.csv.\n"
                + "# Biomes: Meadows, BlackForest, Ocean, Swamp, Mountain, Plains, Mistlands, AshLands, DeepNorth\n"
                + "# Example:\n# SomeModdedOre = Mountain\n");
            return;
        }
        foreach (var line in File.ReadAllLines(f))
        {
            var kv = line.Split('=');
            // Blank lines, comment lines and lines without exactly one '=' are skipped silently; a
            // later line for the same name replaces an earlier one.
            if (line.TrimStart().StartsWith("#") || kv.Length != 2) continue;
            // Biome names match case-insensitively, and a parsed biome that is not in the
            // progression ranks as Unknown.
            if (Enum.TryParse<Heightmap.Biome>(kv[1].Trim(), true, out var b)) overrides[kv[0].Trim()] = Rank(b);
            else Plugin.Log.LogWarning($"bad override line: {line}");
        }
    }

    public static void DumpOnce()
    {
        if (dumped || !ObjectDB.instance || !ZNetScene.instance) return;
        // Set before Build, so an exception there still uses up the single dump until Reset.
        dumped = true;
        Build();

        var rows = new List<string> { "prefab,name,station,enabled,biome,biome_source,category,category_source" };
        foreach (var r in ObjectDB.instance.m_recipes)
        {
            if (!r || !r.m_item) continue;
            var shared = r.m_item.m_itemData.m_shared;
            // Matches Categories.Of, which recomputes the category from item stats when the wiki
            // category is empty or "Food".
            bool inWiki = WikiData.Items.TryGetValue(r.m_item.name, out var we) && we.Category != "" && we.Category != "Food";
            // The display name is quoted, with its double quotes changed to single quotes, so
            // commas and quotes in it don't shift the CSV columns.
            rows.Add(string.Join(",",
                r.m_item.name,
                "\"" + Localization.instance.Localize(shared.m_name).Replace("\"", "'") + "\"",
                r.m_craftingStation ? r.m_craftingStation.name : "(hand)",
                r.m_enabled ? "yes" : "no",
                Label(OfRecipe(r)), overrides.ContainsKey(r.m_item.name) ? "override" : FromWiki(r) ? "wiki" : "derived",
                Categories.Of(r.m_item), inWiki ? "wiki" : "derived"));
        }
        File.WriteAllLines(Path.Combine(Plugin.ConfigDir, "CraftingAndCookingDecluttered.dump.csv"), rows);
    }
}
