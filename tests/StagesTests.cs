/*
 * Checks the Stages helpers: Earliest maps a set of biome flags to the first stage among them,
 * with Ocean counted as Swamp and no flag as DeepNorth, and IsRevealed opens a stage once the
 * global key of the boss before it is set.
 */
using Prirotra.Shared;
using Xunit;

public class StagesTests
{
    [Fact]
    public void Earliest_takes_the_first_stage_among_the_flags_set()
    {
        Assert.Equal(Stage.Mountain, Stages.Earliest(Heightmap.Biome.Mountain));
        // The flags' values are not in stage order: BlackForest's is above Swamp's.
        Assert.Equal(Stage.BlackForest, Stages.Earliest(Heightmap.Biome.Swamp | Heightmap.Biome.BlackForest | Heightmap.Biome.Plains));
        Assert.Equal(Stage.Swamp, Stages.Earliest(Heightmap.Biome.Ocean));
        Assert.Equal(Stage.DeepNorth, Stages.Earliest(Heightmap.Biome.None));
    }

    [Fact]
    public void A_stage_is_revealed_once_the_boss_before_it_is_defeated()
    {
        Host.NewWorld();
        Assert.True(Stages.IsRevealed(Stage.Meadows));

        string[] keys = { "defeated_eikthyr", "defeated_gdking", "defeated_bonemass", "defeated_dragon",
                          "defeated_goblinking", "defeated_queen", "defeated_fader" };
        for (int i = 0; i < keys.Length; i++)
        {
            // Key i opens stage i + 1, so defeated_eikthyr opens the stage after Meadows, and each
            // stage stays shut until its key is set.
            var stage = (Stage)(i + 1);
            Assert.False(Stages.IsRevealed(stage));
            ZoneSystem.instance.SetGlobalKey(keys[i]);
            Assert.True(Stages.IsRevealed(stage));
        }
    }
}
