/*
 * Declares stage, boss and entry-state enums; declaration order fixes their integer values, so
 * Boss.None is zero, the default.
 */
namespace Prirotra.Shared;

internal enum Stage
{
    Meadows,
    BlackForest,
    Swamp,
    Mountain,
    Plains,
    Mistlands,
    Ashlands,
    DeepNorth,
}

internal enum Boss
{
    None,
    Eikthyr,
    Elder,
    Bonemass,
    Moder,
    Yagluth,
    Queen,
    Fader,
    Kall,
}

internal enum EntryState { Done, Missing, Hidden }
