// Stand-in for Harmony.UnpatchSelf, a member of the HarmonyX fork that the game's mod loader ships;
// Lib.Harmony, the real package the mod builds with, lacks it.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        // Only the patches made under this instance's id; UnpatchAll() with no id removes everyone's.
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
