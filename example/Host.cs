// Plays the host's part, as the game and BepInEx would: loads the mod, sets up a small world through
// the stand-ins, opens the inventory, clicks the Materials button and prints what the window shows.
// The tests reuse its world and its hands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MaterialTracker;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    /// <summary>
    /// The same file the plugin's Config reads and writes, taken relative to the working directory
    /// and built from the same GUID.
    /// </summary>
    public const string ConfigPath = "BepInEx/config/" + MaterialTrackerPlugin.ModGuid + ".cfg";

    /// <summary>
    /// One shared 32 by 32 sprite with a centered pivot. Item gives it to every item, so each item
    /// has an icon at index 0.
    /// </summary>
    private static readonly Sprite s_icon = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
    /// <summary>
    /// Holds the plugin's object so that UnloadMod can destroy it.
    /// </summary>
    private static GameObject s_manager;
    /// <summary>
    /// The parent of every prefab and of the inventory. Destroying it in NewWorld takes all of them
    /// along.
    /// </summary>
    private static GameObject s_world;
    /// <summary>
    /// The spawn list that AddCreature fills. It is replaced along with the world.
    /// </summary>
    private static SpawnSystemList s_spawns;

    /// <summary>
    /// The order matters: AwakeInventory parents its object under s_world, so BuildWorld must run
    /// first. Click only finds a button if the mod was loaded before the inventory woke.
    /// </summary>
    public static void Main()
    {
        LoadMod();
        BuildWorld();
        InventoryGui gui = AwakeInventory();
        gui.Show();
        Click(gui);
        foreach (string line in ReadWindow(gui))
            Console.WriteLine(line);

        // One frame with Escape down, then a report on which of the two closed. The window and the
        // inventory each have their own flag.
        Frame(gui, KeyCode.Escape);
        Console.WriteLine($"After Escape: window {(WindowOpen(gui) ? "open" : "closed")}, inventory {(gui.IsVisible() ? "open" : "closed")}");
        UnloadMod();
    }

    // As BepInEx does: the plugin is a component of its manager object, awake at once.
    public static void LoadMod() => (s_manager = new GameObject("BepInEx_Manager")).AddComponent<MaterialTrackerPlugin>();

    /// <summary>
    /// Destroying the manager takes the plugin component with it.
    /// </summary>
    public static void UnloadMod() => Object.Destroy(s_manager);

    // An empty world: the game's databases, its spawn list and a local player.
    public static void NewWorld()
    {
        // Each call replaces the static instances below, so nothing of an earlier world stays
        // reachable through them.
        if (s_world != null)
            Object.Destroy(s_world);
        s_world = new GameObject("World");
        ObjectDB.instance = s_world.AddComponent<ObjectDB>();
        ZNetScene.instance = s_world.AddComponent<ZNetScene>();
        ZoneSystem.instance = s_world.AddComponent<ZoneSystem>();
        s_spawns = s_world.AddComponent<SpawnSystemList>();
        Player.m_localPlayer = s_world.AddComponent<Player>();
    }

    public static void BuildWorld()
    {
        NewWorld();
        ItemDrop wood = Item("item_wood", "Wood"), stone = Item("item_stone", "Stone"), flint = Item("item_flint", "Flint");
        ItemDrop leather = Item("item_leatherscraps", "Leather scraps"), ymir = Item("item_ymirremains", "Ymir flesh");
        ItemDrop trophy = Item("item_trophy_boar", "Boar trophy", ItemDrop.ItemData.ItemType.Trophy);
        ItemDrop copperOre = Item("item_copperore", "Copper ore"), tinOre = Item("item_tinore", "Tin ore");
        ItemDrop copper = Item("item_copper", "Copper"), tin = Item("item_tin", "Tin"), bronze = Item("item_bronze", "Bronze");

        CraftingStation forge = Prefab("Forge").AddComponent<CraftingStation>();
        forge.m_name = Word("piece_forge", "Forge");
        // A bronze sword made at the forge from bronze, wood and leather scraps. Bronze is itself
        // made at the forge from copper and tin.
        AddRecipe(Item("item_sword_bronze", "Bronze sword"), forge, bronze, wood, leather);
        AddRecipe(bronze, forge, copper, tin);
        // A null station stands for a recipe that needs no station.
        AddRecipe(Item("item_club", "Club"), null, wood, flint);
        // A disabled recipe. Iron appears nowhere else in the world.
        AddRecipe(Item("item_sword_iron", "Iron sword"), forge, Item("item_iron", "Iron")).m_enabled = false;

        // The hammer's build pieces come from this table, found through the item's shared data.
        PieceTable pieces = Prefab("HammerPieces").AddComponent<PieceTable>();
        Item("item_hammer", "Hammer").m_itemData.m_shared.m_buildPieces = pieces;
        AddPiece(pieces, wood);
        AddPiece(pieces, stone, copper, ymir);
        AddPiece(pieces, wood, trophy);
        // A disabled piece. Obsidian is used by nothing else.
        AddPiece(pieces, Item("item_obsidian", "Obsidian")).m_enabled = false;

        // The boar lives in the Meadows and drops leather scraps and its trophy.
        AddCreature("enemy_boar", "Boar", Heightmap.Biome.Meadows, leather, trophy);
        Smelter smelter = Prefab("smelter").AddComponent<Smelter>();
        smelter.m_name = Word("piece_smelter", "Smelter");
        smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = copperOre, m_to = copper });
        smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = tinOre, m_to = tin });
        Drops(Prefab("rock").AddComponent<MineRock>().m_dropItems, stone);
        Drops(Prefab("beech").AddComponent<TreeBase>().m_dropWhenDestroyed, wood);
        Prefab("Pickable_Flint").AddComponent<Pickable>().m_itemPrefab = flint.gameObject;
        Trader trader = Prefab("Haldor").AddComponent<Trader>();
        trader.m_name = Word("npc_haldor", "Haldor");
        trader.m_items.Add(new Trader.TradeItem { m_prefab = ymir });

        // Marks Eikthyr as defeated in this world.
        ZoneSystem.instance.SetGlobalKey("defeated_eikthyr");
        // The entries carry the "$" prefix, the same form that Word puts into m_name, so the
        // lookup matches.
        Player.m_localPlayer.m_knownMaterial.UnionWith(new[] { "$item_wood", "$item_stone", "$item_leatherscraps" });
    }

    // Adds a localized word and gives back its $token.
    public static string Word(string token, string word)
    {
        // For example, Word("piece_forge", "Forge") stores "Forge" under piece_forge and gives
        // back "$piece_forge", which Localize turns back into "Forge".
        Localization.instance.AddWord(token, word);
        return "$" + token;
    }

    // A prefab of the world, known to ZNetScene.
    public static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        // The prefab is parented under the world, so the next NewWorld destroys it.
        prefab.transform.SetParent(s_world.transform);
        ZNetScene.instance.m_prefabs.Add(prefab);
        return prefab;
    }

    public static ItemDrop Item(string token, string word, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material)
    {
        // The prefab takes the display word as its name, for example "Wood".
        ItemDrop item = Prefab(word).AddComponent<ItemDrop>();
        item.m_itemData.m_shared.m_name = Word(token, word);
        item.m_itemData.m_shared.m_itemType = type;
        item.m_itemData.m_shared.m_icons = new[] { s_icon };
        // Each item is registered twice: in ZNetScene by Prefab, and here in ObjectDB's item list.
        ObjectDB.instance.m_items.Add(item.gameObject);
        return item;
    }

    public static Recipe AddRecipe(ItemDrop item, CraftingStation station, params ItemDrop[] parts)
    {
        // Needs gives one requirement for each part. A part passed twice is required twice.
        var recipe = new Recipe { m_item = item, m_craftingStation = station, m_resources = Needs(parts) };
        ObjectDB.instance.m_recipes.Add(recipe);
        return recipe;
    }

    public static Piece AddPiece(PieceTable table, params ItemDrop[] parts)
    {
        // Every piece is named "piece". Pieces are told apart only by their place in the table.
        Piece piece = Prefab("piece").AddComponent<Piece>();
        piece.m_resources = Needs(parts);
        table.m_pieces.Add(piece.gameObject);
        return piece;
    }

    public static SpawnSystem.SpawnData AddCreature(string token, string word, Heightmap.Biome biome, params ItemDrop[] drops)
    {
        GameObject prefab = Prefab(word);
        prefab.AddComponent<Character>().m_name = Word(token, word);
        // One drop for each item passed, in the order given.
        prefab.AddComponent<CharacterDrop>().m_drops.AddRange(drops.Select(d => new CharacterDrop.Drop { m_prefab = d.gameObject }));
        var spawn = new SpawnSystem.SpawnData { m_prefab = prefab, m_biome = biome };
        s_spawns.m_spawners.Add(spawn);
        return spawn;
    }

    public static void Drops(DropTable table, params ItemDrop[] items) =>
        table.m_drops.AddRange(items.Select(i => new DropTable.DropData { m_item = i.gameObject }));

    private static Piece.Requirement[] Needs(ItemDrop[] parts) =>
        parts.Select(p => new Piece.Requirement { m_resItem = p }).ToArray();

    // As the game's scene does: the inventory's fields are set before it wakes.
    public static InventoryGui AwakeInventory(bool withRoot = true)
    {
        // Passing withRoot as false leaves m_inventoryRoot null. That is the case where the window
        // logs an error and adds nothing.
        var holder = new GameObject("InventoryGui");
        holder.transform.SetParent(s_world.transform);
        holder.SetActive(false);
        InventoryGui gui = holder.AddComponent<InventoryGui>();
        if (withRoot)
            (gui.m_inventoryRoot = (RectTransform)new GameObject("root", typeof(RectTransform)).transform).SetParent(holder.transform);
        // The trophies panel starts inactive, so a call to OnOpenTrophies shows up as the panel
        // turning active.
        gui.m_trophiesPanel = new GameObject("Trophies");
        gui.m_trophiesPanel.SetActive(false);
        holder.SetActive(true);
        return gui;
    }

    /// <summary>
    /// Finds the button by the mod's name under the inventory root. If the mod added no button,
    /// Find gives null and this throws.
    /// </summary>
    public static void Click(InventoryGui gui) =>
        gui.m_inventoryRoot.Find(MaterialTrackerPlugin.ModName).GetComponent<Button>().onClick.Invoke();

    // One frame of the game with the key held down.
    public static void Frame(InventoryGui gui, KeyCode key)
    {
        // The key counts as pressed only until EndFrame. Update is sent to each component on the
        // inventory's object in between, so GetKeyDown sees it there.
        Input.PressForFrame(key);
        gui.gameObject.SendMessage("Update");
        Input.EndFrame();
    }

    /// <summary>
    /// This reads activeSelf, so the window's own flag counts, whatever its parents are.
    /// </summary>
    public static bool WindowOpen(InventoryGui gui) => Window(gui).gameObject.activeSelf;

    // What the window shows, as the renderer would draw it: the title, then a line a row with its
    // name, its description, and how its icon looks.
    public static List<string> ReadWindow(InventoryGui gui)
    {
        Transform window = Window(gui);
        var lines = new List<string> { window.Find("Title").GetComponent<Text>().text };
        foreach (Transform row in window.Find("Viewport").Find("Rows"))
        {
            // A hidden row has no Icon child and no Description. It reads "? | no icon", while a
            // missing entry, whose icon alpha is 0.3, reads "Name | Description | dimmed icon".
            Image icon = row.Find("Icon")?.GetComponent<Image>();
            lines.Add(string.Join(" | ", new[] { TextOf(row, "Name"), TextOf(row, "Description"),
                                                 icon == null ? "no icon" : icon.color.a < 1f ? "dimmed icon" : "icon" }
                                         .Where(part => part != null)));
        }
        return lines;
    }

    /// <summary>
    /// The window is found by the name Create gives it: the mod's name followed by "Window".
    /// </summary>
    private static Transform Window(InventoryGui gui) => gui.m_inventoryRoot.Find(MaterialTrackerPlugin.ModName + "Window");

    // Rich text as it reads: tags apply, line breaks show as " / ".
    private static string TextOf(Transform row, string part)
    {
        string text = row.Find(part)?.GetComponent<Text>().text;
        // The lazy pattern strips one tag at a time. For example, "<b>Wood</b>\nFound" reads "Wood
        // / Found".
        return text == null ? null : Regex.Replace(text, "<.*?>", "").Replace("\n", " / ");
    }
}
