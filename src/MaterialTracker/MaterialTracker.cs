/*
 * Builds a list of every item that appears as a crafting or building cost in the game's ObjectDB,
 * works out for each the earliest stage in which it can be had and a short hint about where it
 * comes from, and shows the list in an inventory side window. Materials.All rebuilds the list
 * lazily whenever ObjectDB.instance changes. Build first fills a set of shared static lookup
 * dictionaries through ReadSources, then gathers requirements from recipes and build pieces, then
 * derives each stage and hint from those dictionaries. MaterialsPanel hooks InventoryGui through
 * Harmony to create, close and fill the window, and Fill compares the list with what the local
 * player knows, following the three switches that the plugin's Awake binds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Prirotra.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace MaterialTracker
{
    // One material, found on the way.
    internal struct MaterialInfo
    {
        public ItemDrop Item;   // For icon and localized name.
        public string Name;     // The raw shared name, used to ask the player.
        public string Hint;     // Where it is found.
        /// <summary>
        /// Compared with &lt; and &gt; and sorted by OrderBy, so a lower Stage value counts as an
        /// earlier stage throughout.
        /// </summary>
        public Stage Stage;     // The earliest stage in which it can be obtained.
    }

    /// <summary>Every crafting material, and where to find it.</summary>
    internal static class Materials
    {
        /// <summary>
        /// Null until All is first read; Build replaces it as a whole rather than editing it.
        /// </summary>
        private static List<MaterialInfo> s_all;
        /// <summary>
        /// Compared by reference. It is set even when the instance is null, so the empty list built
        /// then is kept until ObjectDB.instance changes.
        /// </summary>
        private static ObjectDB s_db; // Needed for when recipes are reloaded.

        internal static List<MaterialInfo> All
        {
            get
            {
                // The recipe list is rebuilt together with the ObjectDB, so
                // anything built from it goes stale with it.
                if (s_all == null || s_db != ObjectDB.instance)
                    Build();

                return s_all;
            }
        }

        /// <summary>
        /// ReadSources must run before StageOf and HintFor, because both only read the dictionaries
        /// it fills. An enabled recipe or piece can name the same item many times, but the
        /// dictionary keeps one entry per shared name.
        /// </summary>
        private static void Build()
        {
            s_all = new List<MaterialInfo>();
            // ReadSources reads s_db.m_recipes, so this assignment must come before that call.
            s_db = ObjectDB.instance;

            ObjectDB db = ObjectDB.instance;
            // If either is missing, All returns an empty list, and Fill then shows a count of 0 /
            // 0.
            if (db == null || ZNetScene.instance == null)
                return;

            ReadSources();

            // Keyed by shared name.
            var items = new Dictionary<string, ItemDrop>();

            foreach (Recipe recipe in db.m_recipes)
            {
                if (recipe != null && recipe.m_enabled && recipe.m_item != null)
                    AddRequirements(items, recipe.m_resources);
            }

            // Buildings are pieces, not items: their costs only live on the
            // Piece component, and no recipe points at them.
            foreach (GameObject prefab in db.m_items)
            {
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                // Only items that carry a build piece table, such as build tools, reach the inner
                // loop.
                PieceTable pieceTable = drop?.m_itemData.m_shared.m_buildPieces;
                if (pieceTable == null)
                    continue;

                foreach (GameObject pieceObject in pieceTable.m_pieces)
                {
                    Piece piece = pieceObject != null ? pieceObject.GetComponent<Piece>() : null;
                    if (piece != null && piece.m_enabled)
                        AddRequirements(items, piece.m_resources);
                }
            }

            foreach (KeyValuePair<string, ItemDrop> entry in items)
            {
                // Each material gets a fresh visiting set, so the cycle guard in StageOf covers a
                // single top-level lookup. The s_stages cache is shared across all of them.
                s_all.Add(new MaterialInfo{
                    Name = entry.Key,
                    Item = entry.Value,
                    Stage = StageOf(entry.Value, new HashSet<string>()),
                    Hint = HintFor(entry.Key),
                });
            }

            // Earliest stage first, then alphabetically by localized name.
            s_all = s_all.OrderBy(m => m.Stage)
                         .ThenBy(m => Localization.instance.Localize(m.Name))
                         .ToList();
        }

        private static void AddRequirements(
            Dictionary<string, ItemDrop> items, Piece.Requirement[] requirements)
        {
            if (requirements == null)
                return;

            foreach (Piece.Requirement req in requirements)
            {
                ItemDrop drop = req?.m_resItem;
                if (drop == null)
                    continue;

                // Trophies are not listed as materials.
                if (drop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
                    continue;

                // A later requirement for the same shared name overwrites the earlier one, which
                // leaves a single entry per material.
                items[drop.m_itemData.m_shared.m_name] = drop;
            }
        }

        // How each material is obtained, keyed by the item's shared name.
        private static readonly Dictionary<string, List<string>> s_droppedBy =
            new Dictionary<string, List<string>>();   // Creature name per item.

        /// <summary>
        /// The first enabled recipe found for each result item wins, and later ones are ignored.
        /// </summary>
        private static readonly Dictionary<string, Recipe> s_recipes =
            new Dictionary<string, Recipe>();

        /// <summary>
        /// Key is the station's name, or an empty string; Value is the input item. The first
        /// conversion seen for an output wins.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<string, ItemDrop>> s_converted =
            new Dictionary<string, KeyValuePair<string, ItemDrop>>();

        /// <summary>
        /// The first description recorded for an item is kept, so the order of the checks in
        /// ReadSources decides which way of finding it is shown.
        /// </summary>
        private static readonly Dictionary<string, string> s_found =
            new Dictionary<string, string>();

        /// <summary>
        /// Keyed by the character's display name, so several prefabs sharing one name merge into
        /// the lowest stage among them.
        /// </summary>
        private static readonly Dictionary<string, Stage> s_creatureStage =
            new Dictionary<string, Stage>();

        // Stages already worked out, per shared name.
        private static readonly Dictionary<string, Stage> s_stages =
            new Dictionary<string, Stage>();

        /// <summary>
        /// Returns null when the prefab is null or has no ItemDrop, and callers skip such entries.
        /// </summary>
        private static string NameOf(GameObject prefab)
        {
            return prefab != null ? prefab.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_name : null;
        }

        private static void Found(GameObject prefab, string how)
        {
            string name = NameOf(prefab);
            if (name != null && !s_found.ContainsKey(name))
                s_found[name] = how;
        }

        private static void FoundAll(DropTable table, string how)
        {
            if (table?.m_drops == null)
                return;

            foreach (DropTable.DropData drop in table.m_drops)
                Found(drop.m_item, how);
        }

        /// <summary>
        /// Clears every lookup first, so that after a reload no entries from the previous ObjectDB
        /// survive.
        /// </summary>
        private static void ReadSources()
        {
            s_droppedBy.Clear();
            s_recipes.Clear();
            s_converted.Clear();
            s_found.Clear();
            s_creatureStage.Clear();
            s_stages.Clear();

            foreach (Recipe recipe in s_db.m_recipes)
            {
                string name = recipe?.m_item != null ? recipe.m_item.m_itemData.m_shared.m_name : null;
                if (name != null && recipe.m_enabled && !s_recipes.ContainsKey(name))
                    s_recipes[name] = recipe;
            }

            // The earliest stage each creature prefab spawns in.
            var spawnedIn = new Dictionary<string, Stage>();
            // FindObjectsOfTypeAll also returns loaded assets that are not in the scene. Across
            // all lists the lowest stage per prefab name is kept.
            foreach (SpawnSystemList list in Resources.FindObjectsOfTypeAll<SpawnSystemList>())
            {
                foreach (SpawnSystem.SpawnData data in list.m_spawners)
                {
                    if (data?.m_prefab == null || !data.m_enabled)
                        continue;

                    Stage stage = Stages.Earliest(data.m_biome);
                    if (!spawnedIn.TryGetValue(data.m_prefab.name, out Stage previous) || stage < previous)
                        spawnedIn[data.m_prefab.name] = stage;
                }
            }

            foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
            {
                if (prefab == null)
                    continue;

                // Creatures.
                var character = prefab.GetComponent<Character>();
                var creatureDrop = prefab.GetComponent<CharacterDrop>();
                if (character != null && creatureDrop != null)
                {
                    // A creature whose prefab never appears in a spawn list gets no stage here,
                    // even though its drops are still recorded.
                    if (spawnedIn.TryGetValue(prefab.name, out Stage stage)
                        && (!s_creatureStage.TryGetValue(character.m_name, out Stage known) || stage < known))
                        s_creatureStage[character.m_name] = stage;

                    foreach (CharacterDrop.Drop drop in creatureDrop.m_drops)
                    {
                        string name = NameOf(drop.m_prefab);
                        if (name == null)
                            continue;

                        if (!s_droppedBy.TryGetValue(name, out List<string> killers))
                            s_droppedBy[name] = killers = new List<string>();

                        if (!killers.Contains(character.m_name))
                            killers.Add(character.m_name);
                    }
                }

                // Things made from something else.
                var smelter = prefab.GetComponent<Smelter>();
                // Projecting each station's conversions into (from, to) tuples lets three
                // unrelated conversion types share AddConversions.
                if (smelter != null) AddConversions(smelter.m_conversion?.Select(c => (c.m_from, c.m_to)), smelter.m_name);

                var fermenter = prefab.GetComponent<Fermenter>();
                if (fermenter != null) AddConversions(fermenter.m_conversion?.Select(c => (c.m_from, c.m_to)), fermenter.m_name);

                var station = prefab.GetComponent<CookingStation>();
                if (station != null) AddConversions(station.m_conversion?.Select(c => (c.m_from, c.m_to)), station.m_name);

                // Mined, chopped, picked up, broken.
                FoundAll(prefab.GetComponent<MineRock>()?.m_dropItems, "Mined from rocks and deposits");
                FoundAll(prefab.GetComponent<MineRock5>()?.m_dropItems, "Mined from rocks and deposits");
                FoundAll(prefab.GetComponent<TreeBase>()?.m_dropWhenDestroyed, "Chopped from trees");
                FoundAll(prefab.GetComponent<TreeLog>()?.m_dropWhenDestroyed, "Chopped from trees");

                Pickable pickable = prefab.GetComponent<Pickable>();
                if (pickable != null)
                    Found(pickable.m_itemPrefab, "Picked up in the wild");

                FoundAll(prefab.GetComponent<DropOnDestroyed>()?.m_dropWhenDestroyed, "Found by breaking things in the world");

                // Bought.
                Trader trader = prefab.GetComponent<Trader>();
                if (trader != null)
                {
                    foreach (Trader.TradeItem trade in trader.m_items)
                        Found(trade.m_prefab != null ? trade.m_prefab.gameObject : null,
                              "Sold by " + Localization.instance.Localize(trader.m_name));
                }
            }
        }

        /// <summary>
        /// Skips pairs with a missing side and keeps only the first station seen for each output
        /// name.
        /// </summary>
        private static void AddConversions(IEnumerable<(ItemDrop from, ItemDrop to)> conversions, string station)
        {
            if (conversions == null)
                return;

            foreach ((ItemDrop from, ItemDrop to) in conversions)
            {
                if (from == null || to == null)
                    continue;

                string name = to.m_itemData.m_shared.m_name;
                if (!s_converted.ContainsKey(name))
                    s_converted[name] = new KeyValuePair<string, ItemDrop>(station ?? "", from);
            }
        }

        // The stage a material first becomes obtainable in: taken from the
        // fixed table if listed there, otherwise from the creatures that drop
        // it, what it is crafted from, or what it is made from.
        private static Stage StageOf(ItemDrop item, HashSet<string> visiting)
        {
            string name = item.m_itemData.m_shared.m_name;
            if (s_stages.TryGetValue(name, out Stage cached))
                return cached;

            // Table entries are cached and returned before the cycle guard, so they end any
            // recursion.
            if (StageTable.Raw.TryGetValue(name, out Stage deliberate))
                return s_stages[name] = deliberate;

            // For example, if A is crafted from B and B from A, StageOf(A) recurses into B, and
            // B's lookup of A returns Meadows here. B's result, worked out from that Meadows, is
            // then cached in s_stages.
            if (!visiting.Add(name))
                return Stage.Meadows; // Being worked out already; fall back rather than loop.

            Stage? stage = null;

            // Dropped by a creature: where that creature turns up.
            if (s_droppedBy.TryGetValue(name, out List<string> killers))
            {
                foreach (string killer in killers)
                {
                    if (!s_creatureStage.TryGetValue(killer, out Stage creature))
                        continue;

                    if (stage == null || creature < stage)
                        stage = creature;
                }
            }

            // Crafted: the hardest of what it is made from.
            if (stage == null && s_recipes.TryGetValue(name, out Recipe recipe))
            {
                // Takes the highest stage among the ingredients: one from Meadows and one from
                // Swamp give Swamp. A recipe with no usable requirements yields Meadows.
                Stage hardest = Stage.Meadows;
                foreach (Piece.Requirement req in recipe.m_resources)
                {
                    if (req?.m_resItem == null) continue;
                    Stage part = StageOf(req.m_resItem, visiting);
                    if (part > hardest) hardest = part;
                }
                stage = hardest;
            }

            // Made from something else: the stage of its source.
            if (stage == null && s_converted.TryGetValue(name, out KeyValuePair<string, ItemDrop> convert))
                stage = StageOf(convert.Value, visiting);

            // Reached for items known only as mined, picked, bought or broken, because s_found
            // plays no part in the stage.
            if (stage == null)
            {
                MaterialTrackerPlugin.Log.LogDebug("No stage known for " + name + "; using Plains.");
                stage = Stage.Plains;
            }

            // Fallback results and results built on a cycle's Meadows are cached as well, so later
            // lookups return them directly.
            return s_stages[name] = stage.Value;
        }

        /// <summary>
        /// The first source found in this order sets the hint: drops, conversion, recipe, then
        /// s_found. With three killers the hint names the first two and adds " and others".
        /// </summary>
        private static string HintFor(string name)
        {
            Localization loc = Localization.instance;

            if (s_droppedBy.TryGetValue(name, out List<string> killers))
            {
                string where = string.Join(", ", killers.Take(2).Select(c => loc.Localize(c)));
                return "Dropped by " + where + (killers.Count > 2 ? " and others" : "");
            }

            if (s_converted.TryGetValue(name, out KeyValuePair<string, ItemDrop> conversion))
            {
                return "Made in a " + loc.Localize(conversion.Key).ToLowerInvariant()
                    + " from " + loc.Localize(conversion.Value.m_itemData.m_shared.m_name);
            }

            if (s_recipes.TryGetValue(name, out Recipe recipe))
            {
                return recipe.m_craftingStation != null
                    ? "Crafted at the " + loc.Localize(recipe.m_craftingStation.m_name).ToLowerInvariant()
                    : "Crafted by hand";
            }

            if (s_found.TryGetValue(name, out string how))
                return how;

            return "Found somewhere in the world";
        }
    }

    /// <summary>
    /// Passed as a delegate to the InventoryWindow below, which decides when to call it.
    /// </summary>
    internal static class BarIcon
    {
        public static Sprite Get()
        {
            return IconToolbox.TextGlyph("M", "<color=#8fd6ff>", "</color>");
        }
    }

    [HarmonyPatch(typeof(InventoryGui))]
    internal static class MaterialsPanel
    {
        private const string Title = "Materials";

        /// <summary>
        /// A single static window shared by every InventoryGui. Fill is the callback that adds the
        /// entries and returns the title text.
        /// </summary>
        private static readonly InventoryWindow Window = new InventoryWindow(
            MaterialTrackerPlugin.ModName, Title,
            "Every crafting material, and where to find it",
            BarIcon.Get, Fill);

        [HarmonyPostfix]
        [HarmonyPatch("Awake")]
        private static void Create(InventoryGui __instance)
        {
            // Postfix on InventoryGui.Awake, so the window is built after the inventory UI exists.
            Window.Create(__instance, MaterialTrackerPlugin.Log);
        }

        [HarmonyPostfix]
        [HarmonyPatch("Hide")]
        private static void AfterHide()
        {
            // The side window closes whenever the inventory is hidden.
            Window.Close();
        }

        [HarmonyPostfix]
        [HarmonyPatch("OnOpenTrophies")]
        private static void AfterOpenTrophies()
        {
            // Opening the trophy panel closes this window too.
            Window.Close();
        }

        [HarmonyPrefix]
        [HarmonyPatch("Update")]
        private static bool BeforeUpdate()
        {
            // When HandleEscape returns true, this prefix returns false and Harmony skips
            // InventoryGui.Update for that frame.
            return !Window.HandleEscape();
        }

        /// <summary>
        /// Adds one entry per listed material and returns the title. Materials.All may trigger a
        /// full rebuild on the first call after ObjectDB changes.
        /// </summary>
        private static string Fill(List<WindowEntry> entries)
        {
            Player player = Player.m_localPlayer;
            List<MaterialInfo> all = Materials.All;

            int found = 0;

            foreach (MaterialInfo info in all)
            {
                // Matched by raw shared name, the same key used in the material list.
                bool known = player.IsMaterialKnown(info.Name);
                // Counted before the ShowFound filter, so the title total includes materials that
                // are hidden from the list.
                if (known) found++;

                if (known && !MaterialTrackerPlugin.ShowFound.Value)
                    continue;

                string hint = MaterialTrackerPlugin.ShowHints.Value ? info.Hint : "";
                // An unknown material shows as Missing if ShowAll is on or its stage is revealed;
                // otherwise it shows as Hidden.
                bool revealed = known || MaterialTrackerPlugin.ShowAll.Value
                                      || Stages.IsRevealed(info.Stage);

                entries.Add(new WindowEntry{
                    Icon = info.Item.m_itemData.GetIcon(),
                    Name = Localization.instance.Localize(info.Name),
                    Description = known ? hint
                                        : (hint.Length > 0 ? hint + "\n" : "") + "<i>Not found yet</i>",
                    State = known ? EntryState.Done : revealed ? EntryState.Missing : EntryState.Hidden,
                });
            }

            // For example, 12 known out of 80 gives "Materials 12 / 80".
            return $"{Title} {found} / {all.Count}";
        }
    }

    [BepInPlugin(ModGuid, ModName, PluginInfo.Version)]
    public class MaterialTrackerPlugin : BaseUnityPlugin
    {
        public const string ModGuid = "com.prirotra.materialtracker";
        public const string ModName = "MaterialTracker";
        public const string ModVersion = "1.0.0";

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> ShowAll;
        internal static ConfigEntry<bool> ShowFound;
        internal static ConfigEntry<bool> ShowHints;

        private Harmony _harmony;

        private void Awake()
        {
            // Assigned before PatchAll, so patched methods and Materials already have a logger
            // when they run.
            Log = Logger;

            ShowAll = Config.Bind("1 - Spoilers", nameof(ShowAll), false,
                "Show every missing material right away. Off = materials of a biome show once you defeated the boss before it; later ones show as '?'.");
            ShowFound = Config.Bind("2 - Display", nameof(ShowFound), true,
                "Also list the materials you have already found. Off = only the missing ones.");
            ShowHints = Config.Bind("2 - Display", nameof(ShowHints), true,
                "Show where each material comes from (dropped by, crafted at, mined...).");

            _harmony = new Harmony(ModGuid);
            // Applies every [HarmonyPatch] class in this assembly, which includes MaterialsPanel.
            _harmony.PatchAll(typeof(MaterialTrackerPlugin).Assembly);
        }

        private void OnDestroy()
        {
            // Removes only the patches made under this Harmony id. The ?. covers a plugin
            // destroyed before Awake ran.
            _harmony?.UnpatchSelf();
        }
    }
}
