/*
 * Removes a 0 or 1 tamed field from "spawn" commands before the game parses them, and for 1 tames
 * the new creatures the command produced. Prefix rewrites the text and takes a snapshot of every
 * existing character. Postfix, after the game's command handling, tames the characters missing
 * from that snapshot. _before is the only state passed from one to the other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;

namespace DevCommandHotkeys
{
    /// Adds a tamed field to the "spawn" command. When the command has four or
    /// more numbers, the 4th is the tamed field; with exactly three, the 3rd is.
    /// A 1 there spawns the creatures tamed, a 0 spawns them wild. The field is
    /// removed before the game sees the command.
    [HarmonyPatch(typeof(Terminal), "TryRunCommand")]
    internal static class Terminal_TryRunCommand_Patch
    {
        /// The characters that exist before we spawn something tamed,
        /// so the new ones can be tamed afterwards.
        private static HashSet<Character> _before;

        private static bool IsNumber(string token, out float value)
        {
            return float.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private static void Prefix(ref string text)
        {
            // Cleared first, so this command's Postfix never uses a snapshot from an earlier
            // command.
            _before = null;
            if (!Plugin.SpawnTamedField.Value || string.IsNullOrEmpty(text)) return;

            var parts = new List<string>(text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            // A tamed field needs "spawn", a name and at least two more tokens.
            if (parts.Count < 4 || parts[0].ToLowerInvariant() != "spawn") return;

            // The positions of the numbers after the name. The tamed field is the
            // 4th number when there are four or more, otherwise the 3rd.
            var numbers = new List<int>();
            for (int i = 2; i < parts.Count; i++)
            {
                float v;
                if (IsNumber(parts[i], out v)) numbers.Add(i);
            }

            // "spawn Wolf 2 1 1" has numbers at positions 2, 3 and 4, so the third one (index 4)
            // is the field; it is removed and "spawn Wolf 2 1" runs. Only an exact 0 or 1 is
            // accepted, and any other value leaves the text unchanged.
            int field = -1;
            if (numbers.Count >= 4) field = numbers[3];
            else if (numbers.Count == 3) field = numbers[2];
            if (field < 0) return;

            float tamed;
            if (!IsNumber(parts[field], out tamed) || (tamed != 0f && tamed != 1f)) return;

            parts.RemoveAt(field);
            text = String.Join(" ", parts.ToArray());

            // A 0 only removes the field. No snapshot is taken, so Postfix returns at once.
            if (tamed == 1f)
            {
                _before = new HashSet<Character>(Character.GetAllCharacters());
            }
        }

        private static void Postfix()
        {
            if (_before == null) return;
            var before = _before;
            _before = null;

            // Only new characters that are not players and have a Tameable component are tamed.
            // Any other new characters are left as they are.
            foreach (Character c in Character.GetAllCharacters())
            {
                if (before.Contains(c) || c.IsPlayer()) continue;
                if (c.GetComponent<Tameable>() != null) c.SetTamed(true);
            }
        }
    }
}
