using System.Collections.Generic;

namespace Prirotra.Shared;

/// <summary>
/// Where a biome falls in the progression, and whether a stage is open to the player yet. The boss
/// before a stage has the stage's number in Boss, so Meadows, with none before it, gets Boss.None.
/// </summary>
internal static class Stages
{
    // In stage order, so the first flag found is the earliest. The ocean's materials sit in Swamp.
    private static readonly (Heightmap.Biome Biomes, Stage Stage)[] s_biomeStages =
    {
        (Heightmap.Biome.Meadows, Stage.Meadows),
        (Heightmap.Biome.BlackForest, Stage.BlackForest),
        (Heightmap.Biome.Swamp | Heightmap.Biome.Ocean, Stage.Swamp),
        (Heightmap.Biome.Mountain, Stage.Mountain),
        (Heightmap.Biome.Plains, Stage.Plains),
        (Heightmap.Biome.Mistlands, Stage.Mistlands),
        (Heightmap.Biome.AshLands, Stage.Ashlands),
        (Heightmap.Biome.DeepNorth, Stage.DeepNorth),
    };

    // The game's global key for each boss once defeated.
    private static readonly Dictionary<Boss, string> s_defeatedKeys = new()
    {
        { Boss.Eikthyr, "defeated_eikthyr" },
        { Boss.Elder, "defeated_gdking" },
        { Boss.Bonemass, "defeated_bonemass" },
        { Boss.Moder, "defeated_dragon" },
        { Boss.Yagluth, "defeated_goblinking" },
        { Boss.Queen, "defeated_queen" },
        { Boss.Fader, "defeated_fader" },
    };

    /// <summary>
    /// The earliest stage among the biomes in the mask. A mask with none of them gives the latest,
    /// so it never makes a creature look earlier than it is.
    /// </summary>
    public static Stage Earliest(Heightmap.Biome biome)
    {
        foreach ((Heightmap.Biome biomes, Stage stage) in s_biomeStages)
        {
            if ((biome & biomes) != 0)
                return stage;
        }
        return Stage.DeepNorth;
    }

    /// <summary>Whether the boss before the stage has been defeated in this world.</summary>
    public static bool IsRevealed(Stage stage)
    {
        var boss = (Boss)stage;
        return boss == Boss.None || ZoneSystem.instance.GetGlobalKey(s_defeatedKeys[boss]);
    }
}
