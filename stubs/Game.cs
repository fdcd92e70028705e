// Stand-in for the game's own classes: a plain one, with the fields the mod reads named and typed as
// the game has them, and no game logic. The host (the example, the tests) fills them in.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        /// <summary>
        /// This stub always takes the first icon. The game picks the icon by the item's variant.
        /// </summary>
        public Sprite GetIcon() => m_shared.m_icons[0];

        public enum ItemType { None, Material, Consumable, Tool, Trophy }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Material;
            public PieceTable m_buildPieces;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public bool m_enabled = true;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
    public CraftingStation m_craftingStation;
}

public class Piece : MonoBehaviour
{
    public bool m_enabled = true;
    public Requirement[] m_resources = new Requirement[0];

    public class Requirement
    {
        public ItemDrop m_resItem;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<GameObject> m_items = new List<GameObject>();
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
}

public class Localization
{
    private readonly Dictionary<string, string> _words = new Dictionary<string, string>();

    public static Localization instance { get; } = new Localization();

    // For the host: the word a $token stands for.
    public void AddWord(string token, string word) => _words[token] = word;

    // Each $token becomes its word; one with no word shows as [token].
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)",
                      m => _words.TryGetValue(m.Groups[1].Value, out string word) ? word : "[" + m.Groups[1].Value + "]");
}

public class Character : MonoBehaviour
{
    public string m_name = "";
}

public class Player : Character
{
    public static Player m_localPlayer;
    public HashSet<string> m_knownMaterial = new HashSet<string>();

    public bool IsMaterialKnown(string sharedName) => m_knownMaterial.Contains(sharedName);
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();

    public class Drop
    {
        public GameObject m_prefab;
    }
}

public class DropTable
{
    public List<DropData> m_drops = new List<DropData>();

    public struct DropData
    {
        public GameObject m_item;
    }
}

public class MineRock : MonoBehaviour
{
    public DropTable m_dropItems = new DropTable();
}

public class MineRock5 : MonoBehaviour
{
    public DropTable m_dropItems = new DropTable();
}

public class TreeBase : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class TreeLog : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
}

public class Trader : MonoBehaviour
{
    public string m_name = "";
    public List<TradeItem> m_items = new List<TradeItem>();

    public class TradeItem
    {
        public ItemDrop m_prefab;
    }
}

public class Smelter : MonoBehaviour
{
    public string m_name = "";
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion { public ItemDrop m_from; public ItemDrop m_to; }
}

public class Fermenter : MonoBehaviour
{
    public string m_name = "";
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion { public ItemDrop m_from; public ItemDrop m_to; }
}

public class CookingStation : MonoBehaviour
{
    public string m_name = "";
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion { public ItemDrop m_from; public ItemDrop m_to; }
}

public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class SpawnSystem : MonoBehaviour
{
    public class SpawnData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public Heightmap.Biome m_biome;
    }
}

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    private readonly HashSet<string> _globalKeys = new HashSet<string>();

    public bool GetGlobalKey(string name) => _globalKeys.Contains(name);

    // For the host: a key the world has reached, such as a boss defeated.
    public void SetGlobalKey(string name) => _globalKeys.Add(name);
}

public class UITooltip : MonoBehaviour
{
    public string m_text = "";
}

// The patched methods are kept from inlining, so no caller can run past a patch.
public class InventoryGui : MonoBehaviour
{
    public RectTransform m_inventoryRoot;
    public GameObject m_trophiesPanel;
    private bool _visible;

    /// <summary>
    /// This stub's Awake only clears the visible flag. The game's Awake sets up the whole
    /// inventory.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => _visible = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show() => _visible = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide() => _visible = false;

    public bool IsVisible() => _visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnOpenTrophies() => m_trophiesPanel.SetActive(true);

    // Escape closes the inventory.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        // This stub's Update only closes the inventory on Escape. The game's Update handles much
        // more input.
        if (_visible && Input.GetKeyDown(KeyCode.Escape))
            Hide();
    }
}
