/*
 * Carries the options this mod sets on its config entries: hiding the default button and the
 * setting name, and drawing the entry with its own code.
 */
using System;
using BepInEx.Configuration;

namespace DevCommandHotkeys
{
    /// Same shape as ConfigurationManager's own class:
    /// https://github.com/BepInEx/BepInEx.ConfigurationManager
    /// Defined here so we don't need a reference to that plugin's DLL.
    internal sealed class ConfigurationManagerAttributes
    {
        public bool? HideDefaultButton;
        public bool? HideSettingName;
        public Action<ConfigEntryBase> CustomDrawer;
    }
}
