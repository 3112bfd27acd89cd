// Stand-in for the game's own types, which can't be had here: plain data with only the members that
// the plugin and its host call. The databases set their instance when they wake, as in the game.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class Heightmap
{
    [System.Flags]
    public enum Biome
    {
        /// <summary>
        /// The stub numbers these flags in its listed order. The game gives Meadows 1, Swamp 2,
        /// Mountain 4, BlackForest 8, Plains 16, AshLands 32, DeepNorth 64, Ocean 256 and Mistlands
        /// 512, and adds an All value. Comparing raw values can therefore order biomes differently
        /// there.
        /// </summary>
        None = 0, Meadows = 1, BlackForest = 2, Ocean = 4, Swamp = 8, Mountain = 16, Plains = 32,
        Mistlands = 64, AshLands = 128, DeepNorth = 256,
    }
}

public class Skills
{
    public enum SkillType
    {
        /// <summary>
        /// The game's list holds more skills, such as Blocking, Run and Swim, and gives them other
        /// numbers.
        /// </summary>
        None, Swords, Knives, Clubs, Axes, Polearms, Spears, Unarmed, Bows, Crossbows,
        ElementalMagic, BloodMagic, Pickaxes, Fishing,
    }
}

public class Attack
{
    public enum AttackType { Melee, Projectile }

    public AttackType m_attackType;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();

        public enum ItemType
        {
            None, OneHandedWeapon, Bow, TwoHandedWeapon, TwoHandedWeaponLeft, Shield, Helmet, Chest,
            Legs, Shoulder, Hands, Utility, Trinket, Ammo, AmmoNonEquipable, Tool, Torch,
            Consumable, Material, Fish, Trophy,
        }

        public class SharedData
        {
            public string m_name;
            public float m_food, m_foodStamina, m_foodEitr;
            public ItemType m_itemType;
            public Skills.SkillType m_skillType;
            public string m_ammoType;
            public Attack m_attack;
            public DamageTypes m_damages;
        }

        public struct DamageTypes
        {
            public float m_blunt, m_slash, m_pierce, m_fire;

            /// <summary>
            /// Sums only these four kinds; the game's damage total also adds frost, lightning,
            /// poison and spirit.
            /// </summary>
            public float GetTotalDamage() => m_blunt + m_slash + m_pierce + m_fire;
        }
    }
}

public class Piece
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public bool m_upgraderResource;
    }
}

public class CraftingStation : MonoBehaviour { }

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public Piece.Requirement[] m_resources = { };
    public bool m_requireOnlyOneIngredient;
    public CraftingStation m_craftingStation;
    public bool m_enabled = true;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();

    void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();

    void Awake() => instance = this;
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public List<ZoneVegetation> m_vegetation = new();

    public class ZoneVegetation
    {
        public bool m_enable = true;
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
    }

    void Awake() => instance = this;
}

public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnData> m_spawners = new();

    public class SpawnData
    {
        public bool m_enabled = true;
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
    }
}

public class ItemConversion
{
    public ItemDrop m_from, m_to;
}

public class Smelter : MonoBehaviour { public List<ItemConversion> m_conversion = new(); }
public class CookingStation : MonoBehaviour { public List<ItemConversion> m_conversion = new(); }
public class Fermenter : MonoBehaviour { public List<ItemConversion> m_conversion = new(); }

public class DropTable
{
    public List<DropData> m_drops = new();

    public class DropData { public GameObject m_item; }
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new();

    public class Drop { public GameObject m_prefab; }
}

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public DropTable m_extraDrops = new();
}

public class MineRock : MonoBehaviour { public DropTable m_dropItems = new(); }
public class MineRock5 : MonoBehaviour { public DropTable m_dropItems = new(); }
public class DropOnDestroyed : MonoBehaviour { public DropTable m_dropWhenDestroyed = new(); }

public class TreeBase : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new();
    public GameObject m_logPrefab;
}

public class TreeLog : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new();
    public GameObject m_subLogPrefab;
}

public class Destructible : MonoBehaviour { public GameObject m_spawnWhenDestroyed; }

public class Localization
{
    public static readonly Localization instance = new();
    public readonly Dictionary<string, string> m_translations = new();

    /// <summary>
    /// Replaces each $token that has a translation; the rest stays as written.
    /// </summary>
    public string Localize(string text)
        => Regex.Replace(text, @"\$\w+", m => m_translations.TryGetValue(m.Value[1..], out var t) ? t : m.Value);
}
