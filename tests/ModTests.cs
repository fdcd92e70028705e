/*
 * Drives the MaterialTracker mod end to end through Host: each test starts from a deleted config
 * file, a loaded mod, the example world and a shown inventory, and Dispose unloads the mod. Tests
 * flip the plugin's static settings, open the mod's window with clicks and read it back as text
 * lines. The first line is the title, and each later one is a row whose parts are separated by |.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MaterialTracker;
using Prirotra.Shared;
using UnityEngine;
using Xunit;

// The mod's state is static, as it is in the game: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The mod as the game runs it: loaded from a fresh config file, in the example's world, with the
// inventory awake and shown.
public class ModTests : IDisposable
{
    private InventoryGui _gui;

    public ModTests()
    {
        // Without the file, LoadMod writes the defaults, which the settings test reads back.
        if (File.Exists(Host.ConfigPath))
            File.Delete(Host.ConfigPath);
        Host.LoadMod();
        Host.BuildWorld();
        ShowInventory();
    }

    public void Dispose() => Host.UnloadMod();

    private void ShowInventory()
    {
        _gui = Host.AwakeInventory();
        _gui.Show();
    }

    private List<string> Open()
    {
        // A click on an open window would close it, so an open one is closed first and the last
        // click opens it from closed, which makes the rows read match the current state.
        if (Host.WindowOpen(_gui))
            Host.Click(_gui);
        Host.Click(_gui);
        return Host.ReadWindow(_gui);
    }

    private static string ConsoleOf(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try { action(); }
        finally { Console.SetOut(console); }
        return output.ToString();
    }

    [Fact]
    public void Settings_are_written_to_the_config_file_and_edits_read_back()
    {
        string text = File.ReadAllText(Host.ConfigPath);
        // The pattern fixes the section order and the defaults False, True, True, and $ allows
        // only whitespace after the last entry.
        Assert.Matches(@"^\[1 - Spoilers\]\s+## Show every missing material.*\s+ShowAll = False\s+"
                       + @"\[2 - Display\]\s+## Also list.*\s+ShowFound = True\s+## Show where.*\s+ShowHints = True\s+$", text);

        Host.UnloadMod();
        // Lowercase values must still parse, and the reload writes ShowHints back as False.
        File.WriteAllText(Host.ConfigPath, text.Replace("ShowAll = False", "ShowAll = true").Replace("ShowHints = True", "ShowHints = false"));
        Host.LoadMod();

        Assert.True(MaterialTrackerPlugin.ShowAll.Value);
        Assert.True(MaterialTrackerPlugin.ShowFound.Value);
        Assert.False(MaterialTrackerPlugin.ShowHints.Value);
        Assert.Contains("ShowHints = False", File.ReadAllText(Host.ConfigPath));
    }

    [Fact]
    public void Unloading_removes_the_patches()
    {
        Host.UnloadMod();
        ShowInventory();
        // After unloading, a newly shown inventory has no child named after the mod under its
        // root.
        Assert.Null(_gui.m_inventoryRoot.Find(MaterialTrackerPlugin.ModName));
    }

    [Fact]
    public void Opening_lists_a_row_an_entry_under_the_title_from_fill_made_anew_each_time()
    {
        List<string> lines = Open();
        // Eight materials and the title make nine lines; the count is found over all, and Flint,
        // still missing, adds / Not found yet to its hint.
        Assert.Equal("Materials 3 / 8", lines[0]);
        Assert.Equal(9, lines.Count);
        Assert.StartsWith("Flint | Picked up in the wild / Not found yet", lines[1]);

        // Once Flint is known the count is 4 / 8 with still nine lines, so each opening rebuilds
        // the rows rather than adding to them.
        Player.m_localPlayer.m_knownMaterial.Add("$item_flint");
        lines = Open();
        Assert.Equal("Materials 4 / 8", lines[0]);
        Assert.Equal(9, lines.Count);
        Assert.StartsWith("Flint | Picked up in the wild |", lines[1]);
    }

    [Fact]
    public void Rows_show_done_missing_and_hidden_entries_apart()
    {
        List<string> lines = Open();
        // Found rows end in icon, missing revealed ones in / Not found yet and a dimmed icon, and
        // with ShowAll off the hidden one is ? with no icon.
        Assert.Contains("Wood | Chopped from trees | icon", lines);
        Assert.Contains("Bronze | Crafted at the forge / Not found yet | dimmed icon", lines);
        Assert.Equal("? | no icon", lines.Last());
    }

    [Fact]
    public void The_window_closes_with_the_inventory_the_trophies_and_escape()
    {
        Open();
        Host.Click(_gui);
        Assert.False(Host.WindowOpen(_gui));

        Open();
        _gui.Hide();
        Assert.False(Host.WindowOpen(_gui));

        _gui.Show();
        Open();
        _gui.OnOpenTrophies();
        Assert.False(Host.WindowOpen(_gui));

        Open();
        Host.Frame(_gui, KeyCode.Escape);
        Assert.False(Host.WindowOpen(_gui));
        // The first Escape only closes the window; the second, with none open, hides the
        // inventory.
        Assert.True(_gui.IsVisible());

        Host.Frame(_gui, KeyCode.Escape);
        Assert.False(_gui.IsVisible());
    }

    [Fact]
    public void An_inventory_without_a_root_gets_an_error_and_no_window()
    {
        // An earlier inventory's window, open, is no longer this one's to close.
        Open();
        InventoryGui gui = null;
        // A rootless inventory logs an error rather than throwing, so gui is still assigned.
        Assert.Contains("[Error:MaterialTracker]", ConsoleOf(() => gui = Host.AwakeInventory(withRoot: false)));

        gui.Show();
        Host.Frame(gui, KeyCode.Escape);
        Assert.False(gui.IsVisible());
        gui.Hide();
        Assert.True(Host.WindowOpen(_gui));
    }

    [Fact]
    public void The_catalogue_lists_each_required_material_once_by_stage_and_name_and_follows_the_objectdb()
    {
        // The expected names come in two alphabetical runs that restart at Bronze and at Ymir
        // flesh, where the stage changes.
        MaterialTrackerPlugin.ShowAll.Value = true;
        // Not the trophy, the iron of a disabled recipe, the obsidian of a disabled piece, nor what is
        // crafted and never required.
        Assert.Equal(new[] { "Flint", "Leather scraps", "Stone", "Wood", "Bronze", "Copper", "Tin", "Ymir flesh" },
                     Open().Skip(1).Select(row => row.Split('|')[0].Trim()));

        // Ordered by the localized name, not the token.
        ObjectDB.instance = ObjectDB.instance.gameObject.AddComponent<ObjectDB>();
        // Only this recipe's parts are listed, and the rope, which nothing requires, is not;
        // $item_fish_raw sorts before $item_flint, yet Flint is listed first.
        Host.AddRecipe(Host.Item("item_rope", "Rope"), null, Host.Item("item_fish_raw", "Raw fish"), Host.Item("item_flint", "Flint"));
        Assert.Equal(new[] { "Flint", "Raw fish" }, Open().Skip(1).Select(row => row.Split('|')[0].Trim()));
    }

    [Fact]
    public void A_stage_comes_from_the_table_then_drops_then_parts_then_source_else_plains()
    {
        Host.NewWorld();
        ItemDrop wood = Host.Item("item_wood", "Wood"), hide = Host.Item("item_hide", "Hide");
        ItemDrop pelt = Host.Item("item_pelt", "Pelt"), ingot = Host.Item("item_ingot", "Ingot");
        ItemDrop odd = Host.Item("item_odd", "Odd"), a = Host.Item("item_a", "A"), b = Host.Item("item_b", "B");
        ItemDrop fang = Host.Item("item_fang", "Fang");
        Host.AddCreature("enemy_wide", "Wide", Heightmap.Biome.Plains | Heightmap.Biome.BlackForest, wood, hide);
        // The wolf spawns from two spawners; its earlier one counts.
        GameObject wolf = Host.AddCreature("enemy_wolf", "Wolf", Heightmap.Biome.Mountain, hide, fang).m_prefab;
        Resources.FindObjectsOfTypeAll<SpawnSystemList>()[0].m_spawners.Add(
            new SpawnSystem.SpawnData { m_prefab = wolf, m_biome = Heightmap.Biome.Swamp });
        Host.AddCreature("enemy_never", "Never", Heightmap.Biome.Meadows, pelt).m_enabled = false;
        Host.AddRecipe(pelt, null, wood, hide);
        Smelter smelter = Host.Prefab("smelter").AddComponent<Smelter>();
        smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = Host.Item("item_silverore", "Silver ore"), m_to = ingot });
        Host.AddRecipe(a, null, b);
        Host.AddRecipe(b, null, a);
        Host.AddRecipe(Host.Item("item_thing", "Thing"), null, wood, hide, fang, pelt, ingot, odd, a);

        Dictionary<string, Stage> stages = null;
        string log = ConsoleOf(() => stages = Materials.All.ToDictionary(m => m.Name, m => m.Stage));

        // Wood is Meadows although Wide drops it in Plains and Black Forest; hide is the earlier
        // of Wide's Black Forest and the wolf's Mountain.
        Assert.Equal(Stage.Meadows, stages["$item_wood"]);
        Assert.Equal(Stage.BlackForest, stages["$item_hide"]);
        // Fang comes only from the wolf, whose added Swamp spawner is earlier than Mountain.
        Assert.Equal(Stage.Swamp, stages["$item_fang"]);
        // The disabled creature is ignored, so pelt follows its recipe: the later of wood's
        // Meadows and hide's Black Forest.
        Assert.Equal(Stage.BlackForest, stages["$item_pelt"]);
        // Ingot follows its silver ore, and odd, with no source, falls back to Plains with a debug
        // line.
        Assert.Equal(Stage.Mountain, stages["$item_ingot"]);
        Assert.Equal(Stage.Plains, stages["$item_odd"]);
        Assert.Contains("[Debug:MaterialTracker] No stage known for $item_odd; using Plains.", log);
        // A and B require each other, and the cycle settles at Meadows.
        Assert.Equal(Stage.Meadows, stages["$item_a"]);
    }

    [Fact]
    public void Hints_tell_where_each_material_comes_from()
    {
        // Beside the example's sources: three creatures, a recipe by hand, a pot to break, and none.
        ItemDrop hide = Host.Item("item_hide", "Hide"), rope = Host.Item("item_rope", "Rope");
        ItemDrop shard = Host.Item("item_shard", "Shard"), dust = Host.Item("item_dust", "Dust");
        Host.AddRecipe(rope, null, shard);
        Host.AddRecipe(Host.Item("item_net", "Net"), null, hide, rope, dust);
        // With three creatures dropping hide, the hint names two of them and adds and others.
        foreach (string name in new[] { "Anna", "Bert", "Cleo" })
            Host.AddCreature("enemy_" + name, name, Heightmap.Biome.Meadows, hide);
        // Rope's recipe has no station, shard only breaks out of the pot, and dust, needed but
        // from nowhere, gets the catch-all hint.
        Host.Drops(Host.Prefab("pot").AddComponent<DropOnDestroyed>().m_dropWhenDestroyed, shard);
        // Keeping the first two parts split on | and / leaves name and hint; the rows are sorted
        // because stage order is tested elsewhere.
        MaterialTrackerPlugin.ShowAll.Value = true;

        Assert.Equal(new[] {
            "Bronze | Crafted at the forge", "Copper | Made in a smelter from Copper ore", "Dust | Found somewhere in the world",
            "Flint | Picked up in the wild", "Hide | Dropped by Anna, Bert and others", "Leather scraps | Dropped by Boar",
            "Rope | Crafted by hand", "Shard | Found by breaking things in the world", "Stone | Mined from rocks and deposits",
            "Tin | Made in a smelter from Tin ore", "Wood | Chopped from trees", "Ymir flesh | Sold by Haldor",
        }, Open().Skip(1).Select(row => string.Join("|", row.Split('|', '/').Take(2)).Trim()).OrderBy(row => row));
    }

    [Fact]
    public void The_settings_reveal_all_leave_out_the_found_and_drop_the_hints()
    {
        MaterialTrackerPlugin.ShowAll.Value = true;
        // With ShowAll on, the last row, hidden by default, turns out to be Ymir flesh.
        Assert.Equal("Ymir flesh | Sold by Haldor / Not found yet | dimmed icon", Open().Last());

        MaterialTrackerPlugin.ShowAll.Value = false;
        // Leaving out found materials keeps the title at 3 / 8 but lists only the missing rows and
        // the hidden one.
        MaterialTrackerPlugin.ShowFound.Value = false;
        Assert.Equal(new[] { "Materials 3 / 8", "Flint", "Bronze", "Copper", "Tin", "?" },
                     Open().Select(row => row.Split('|')[0].Trim()));

        MaterialTrackerPlugin.ShowFound.Value = true;
        // Without hints the middle part holds just the status, which is empty for a found row.
        MaterialTrackerPlugin.ShowHints.Value = false;
        List<string> lines = Open();
        Assert.Contains("Flint | Not found yet | dimmed icon", lines);
        Assert.Contains("Wood |  | icon", lines);
    }
}
