/*
 * Makes the game's ZInput.GetKeyDown report Z, B, K and L as not pressed while debug mode is on,
 * OverrideDebugKeys is set and that key is the main key of one of this mod's hotkeys.
 */
using HarmonyLib;
using UnityEngine;

namespace DevCommandHotkeys
{
    /// Developer commands put debug mode's own keys to use - Z (fly), B (free
    /// build), K (kill) and L (remove drops) - which clash with anyone who has
    /// given one of them a hotkey here. When OverrideDebugKeys is on those keys
    /// stop doing their debug-mode action, and the hotkeys can be used instead.
    /// The ban only applies while you are in debug mode, so anyone on a server
    /// without debug mode is not banned from using those keys normally.
    [HarmonyPatch(typeof(ZInput), "GetKeyDown", new[] { typeof(KeyCode), typeof(bool) })]
    internal static class ZInput_GetKeyDown_Patch
    {
        // This changes what every ZInput caller sees for those keys. Plugin's own Pressed reads
        // Unity's Input, so it still sees them.
        private static bool Prefix(KeyCode key, ref bool __result)
        {
            if (!Player.m_debugMode || !Plugin.OverrideDebugKeys.Value) return true;

            if ((key == KeyCode.Z || key == KeyCode.B || key == KeyCode.K || key == KeyCode.L)
                && Plugin.IsBound(key))
            {
                __result = false;
                return false;
            }
            return true;
        }
    }
}
