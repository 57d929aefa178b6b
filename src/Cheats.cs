/*
 * Adds Harmony patches that act only for the local player and only while the matching static
 * toggle in Cheats is on, covering stamina, melee slash damage, carry weight, rock, tree and log
 * damage, and terrain editing limits. Each damage patch first asks Cheats.Pops. Cheats.Crush then
 * raises the hit and stamps its tool tier with PopMarker, and the tree RPC, SpawnLog and
 * TreeLog.Destroy patches read that stamp to replace log splitting with an immediate drop of all
 * the wood through TreeToWood. The terrain patches rewrite the game's limit constants when the
 * patches are applied; while the toggle is off, they snapshot the delta arrays before each edit
 * and clamp them back afterwards. TreeBase_RPC_Damage_Patch.Popping and the TerrainLimit snapshots
 * are shared static state that lasts only for one patched call.
 */
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace DevCommandHotkeys
{
    /// <summary>
    /// Holds the toggles read by every patch, plus the checks that decide whether a hit belongs to
    /// the local player.
    /// </summary>
    internal static class Cheats
    {
        internal static bool InfiniteStamina;
        internal static bool CheatDamage;
        internal static bool NoCarryLimit;
        internal static bool PopRocks;
        internal static bool UnlimitedTerrain;

        internal const float CheatSwordDamage = 10000f;
        internal const float NoLimitWeight = 100000f;

        /// <summary>
        /// Remembers which local player the toggles belong to, so ResetIfNewPlayer can notice a
        /// change.
        /// </summary>
        private static Player _player;

        // Tool tier written by Crush, so later patches can tell a popping hit apart.
        internal const short PopMarker = 1000;

        // Turns every toggle off when the local player changes, so a newly loaded
        // character does not inherit them.
        internal static void ResetIfNewPlayer()
        {
            // The comparison uses Unity's equality, so a destroyed player object counts as
            // null. Because of this, a character that unloads and then becomes null is
            // also treated as a change.
            if (Player.m_localPlayer == _player)
            {
                return;
            }
            _player = Player.m_localPlayer;
            UnlimitedTerrain = false;
            PopRocks = false;
            NoCarryLimit = false;
            CheatDamage = false;
            InfiniteStamina = false;
        }

        /// <summary>
        /// The explicit null check matters: with no local player loaded, a null character would
        /// otherwise equal the null m_localPlayer and count as "me".
        /// </summary>
        internal static bool IsMe(Character c)
        {
            return c != null && c == Player.m_localPlayer;
        }

        internal static bool Pops(HitData hit)
        {
            // A null hit or a hit without an attacker never pops, so the patches fall back to the
            // game's own damage.
            return PopRocks && hit != null && IsMe(hit.GetAttacker());
        }

        /// <summary>
        /// Gives the same answer as Pops(hit), and also writes a debug line about the target's
        /// network state; a null target only skips the log.
        /// </summary>
        internal static bool Pops(HitData hit, Component target)
        {
            if (!Pops(hit))
            {
                return false;
            }
            if (target != null)
            {
                ZNetView view = target.GetComponent<ZNetView>();
                string how = view == null || !view.IsValid() ? "no network" : view.IsOwner() ? "owned here" : "owned elsewhere";
                Plugin.Log.LogDebug(string.Format("Pop rocks hit {0} '{1}' at {2:F1} ({3})", target.GetType().Name, target.gameObject.name, target.transform.position, how));
            }
            return true;
        }

        // Raises the hit far enough to break what it reaches in one blow.
        internal static HitData Crush(HitData hit)
        {
            // All three damage kinds are set outright rather than raised, so a weak or zero hit
            // becomes just as large as a strong one.
            hit.m_damage.m_pickaxe = 1000000f;
            hit.m_damage.m_chop = 1000000f;
            hit.m_damage.m_damage = 1000000f;
            hit.m_toolTier = PopMarker;
            hit.m_itemWorldLevel = byte.MaxValue;
            // Returns the same object it was given. The rock patches pass a clone so that the
            // caller's hit stays unchanged, while the tree and destructible patches change the hit
            // in place.
            return hit;
        }
    }

    [HarmonyPatch(typeof(Player), "UseStamina")]
    internal static class Player_UseStamina_Patch
    {
        /// <summary>
        /// Returning false skips the game's UseStamina entirely, so the local player is charged
        /// nothing; other characters always run the original.
        /// </summary>
        private static bool Prefix(Player __instance)
        {
            return !Cheats.InfiniteStamina || !Cheats.IsMe(__instance);
        }
    }

    [HarmonyPatch(typeof(Player), "HaveStamina")]
    internal static class Player_HaveStamina_Patch
    {
        /// <summary>
        /// Runs after the game's check and only overrides a false result for the local player.
        /// </summary>
        private static void Postfix(Player __instance, ref bool __result)
        {
            if (Cheats.InfiniteStamina && Cheats.IsMe(__instance))
            {
                __result = true;
            }
        }
    }

    [HarmonyPatch(typeof(Character), "Damage")]
    internal static class Character_Damage_Patch
    {
        /// <summary>
        /// Only non-player targets are affected, so hitting another player is never boosted.
        /// </summary>
        private static void Prefix(Character __instance, HitData hit)
        {
            if (!Cheats.CheatDamage || hit == null || __instance == null || __instance.IsPlayer())
            {
                return;
            }
            if (!Cheats.IsMe(hit.GetAttacker()))
            {
                return;
            }
            // Only slash is raised, and Max keeps a bigger hit: for example, slash 35 becomes
            // 10000 and slash 12000 stays as it is. Other damage types pass through unchanged.
            hit.m_damage.m_slash = Mathf.Max(hit.m_damage.m_slash, Cheats.CheatSwordDamage);
        }
    }

    [HarmonyPatch(typeof(Player), "GetMaxCarryWeight")]
    internal static class Player_GetMaxCarryWeight_Patch
    {
        /// <summary>
        /// Max means the limit is only ever raised: a vanilla 300 becomes 100000, and a value
        /// already above that is kept.
        /// </summary>
        private static void Postfix(Player __instance, ref float __result)
        {
            if (Cheats.NoCarryLimit && Cheats.IsMe(__instance))
            {
                __result = Mathf.Max(__result, Cheats.NoLimitWeight);
            }
        }
    }

    // Sends a crushing hit to every hit area of the rock, stopping once the rock
    // reports all of its areas destroyed.
    [HarmonyPatch(typeof(MineRock5), "Damage")]
    internal static class MineRock5_Damage_Patch
    {
        /// <summary>
        /// Private fields of the rock are reached through these accessors.
        /// </summary>
        private static readonly AccessTools.FieldRef<MineRock5, ZNetView> NView = AccessTools.FieldRefAccess<MineRock5, ZNetView>("m_nview");
        /// <summary>
        /// Read as a plain IList through FieldInfo, and the null-conditional below covers a lookup
        /// that found no field.
        /// </summary>
        private static readonly FieldInfo Areas = AccessTools.Field(typeof(MineRock5), "m_hitAreas");
        private static readonly AccessTools.FieldRef<MineRock5, bool> AllDestroyed = AccessTools.FieldRefAccess<MineRock5, bool>("m_allDestroyed");

        /// <summary>
        /// Returning true hands the hit back to the game whenever popping is off or the rock's
        /// network view or areas can't be read.
        /// </summary>
        private static bool Prefix(MineRock5 __instance, HitData hit)
        {
            if (!Cheats.Pops(hit, __instance))
            {
                return true;
            }
            ZNetView nview = NView(__instance);
            IList areas = Areas?.GetValue(__instance) as IList;
            if (nview == null || !nview.IsValid() || areas == null)
            {
                return true;
            }

            // One cloned crushing hit is sent per area index. The flag is read after each call, so
            // the loop ends as soon as the rock reports that it is fully destroyed.
            for (int area = 0; area < areas.Count; area++)
            {
                nview.InvokeRPC("RPC_Damage", Cheats.Crush(hit.Clone()), area);
                if (AllDestroyed(__instance))
                {
                    break;
                }
            }
            // Returning false skips the game's own single-area damage, because every area has
            // already been hit.
            return false;
        }
    }

    // Sends a crushing hit to every active hit area of the rock.
    [HarmonyPatch(typeof(MineRock), "Damage")]
    internal static class MineRock_Damage_Patch
    {
        private static readonly AccessTools.FieldRef<MineRock, ZNetView> NView = AccessTools.FieldRefAccess<MineRock, ZNetView>("m_nview");
        private static readonly AccessTools.FieldRef<MineRock, Collider[]> Areas = AccessTools.FieldRefAccess<MineRock, Collider[]>("m_hitAreas");

        private static bool Prefix(MineRock __instance, HitData hit)
        {
            if (!Cheats.Pops(hit, __instance))
            {
                return true;
            }
            ZNetView nview = NView(__instance);
            Collider[] areas = Areas(__instance);
            if (nview == null || !nview.IsValid() || areas == null)
            {
                return true;
            }

            // Null colliders and inactive areas are skipped, while the index still matches the
            // array position that the RPC receives.
            for (int area = 0; area < areas.Length; area++)
            {
                if (areas[area] != null && areas[area].gameObject.activeInHierarchy)
                {
                    nview.InvokeRPC("Hit", Cheats.Crush(hit.Clone()), area);
                }
            }
            // Skips the original Damage, because the crushing hits replace it.
            return false;
        }
    }

    [HarmonyPatch(typeof(Destructible), "Damage")]
    internal static class Destructible_Damage_Patch
    {
        private static readonly AccessTools.FieldRef<Destructible, bool> Destroyed = AccessTools.FieldRefAccess<Destructible, bool>("m_destroyed");

        private static bool Prefix(Destructible __instance, HitData hit)
        {
            if (!Cheats.Pops(hit, __instance))
            {
                return true;
            }
            // The hit is raised in place, and the game's Damage then runs with it unless the stuck
            // case below applies.
            Cheats.Crush(hit);

            // An owned destructible that sits at 0 health but was never destroyed
            // is broken here directly.
            ZNetView nview = __instance.GetComponent<ZNetView>();
            // All five conditions must hold: a valid network view, local ownership, not already
            // destroyed, and a stored health of 0 or less. A missing health value reads as 1,
            // which lets the normal path run.
            if (nview != null && nview.IsValid() && nview.IsOwner()
                && !Destroyed(__instance) && nview.GetZDO().GetFloat(ZDOVars.s_health, 1f) <= 0f)
            {
                Debug.Log("[DevCommandHotkeys] '" + __instance.gameObject.name + "' was stuck at 0 health; breaking it now");
                // Breaks the object with the crushed hit and skips the original Damage for this
                // call.
                __instance.Destroy(hit);
                return false;
            }
            return true;
        }
    }

    [HarmonyPatch(typeof(TreeBase), "Damage")]
    internal static class TreeBase_Damage_Patch
    {
        /// <summary>
        /// Only raises the hit; the game's own Damage still runs and decides what breaks.
        /// </summary>
        private static void Prefix(TreeBase __instance, HitData hit)
        {
            if (Cheats.Pops(hit, __instance))
            {
                Cheats.Crush(hit);
            }
        }
    }

    [HarmonyPatch(typeof(TreeLog), "Damage")]
    internal static class TreeLog_Damage_Patch
    {
        /// <summary>
        /// Raises the hit in place; because Crush stamps PopMarker, TreeLog_Destroy_Patch can later
        /// recognise the blow that destroys this log.
        /// </summary>
        private static void Prefix(TreeLog __instance, HitData hit)
        {
            if (Cheats.Pops(hit, __instance))
            {
                Cheats.Crush(hit);
            }
        }
    }

    // Drops everything a log and its sub-logs would give, at once, instead of
    // letting the log break into pieces.
    internal static class TreeToWood
    {
        // Gathers the item drops of a log and of its sub-logs, down to a fixed depth.
        private static void Collect(TreeLog log, HitData hit, Dictionary<GameObject, int> drops, int depth)
        {
            // The depth cap stops the recursion when a sub-log prefab leads back to itself, so the
            // result is always finite.
            if (log == null || depth > 6)
            {
                return;
            }
            // Each entry in the drop list counts as one item before conversion, and equal prefabs
            // are added up under one key.
            foreach (GameObject drop in log.m_dropWhenDestroyed.GetDropList())
            {
                GameObject item = drop;
                int amount = 1;
                ItemDrop itemDrop = drop.GetComponent<ItemDrop>();
                if (itemDrop != null && Game.instance != null)
                {
                    // The game may swap the dropped prefab and change the amount depending on the
                    // hit, so the converted prefab is what gets tallied.
                    item = Game.instance.CheckDropConversion(hit, itemDrop, drop, ref amount);
                }
                drops.TryGetValue(item, out int held);
                drops[item] = held + amount;
            }
            if (log.m_subLogPrefab != null)
            {
                TreeLog child = log.m_subLogPrefab.GetComponent<TreeLog>();
                // Counts the child log's drops once for each sub-log point. For example, two
                // points on a log whose child has three points give 2 + 2×3 child collections
                // below this log.
                for (int i = 0; i < log.m_subLogPoints.Length; i++)
                {
                    Collect(child, hit, drops, depth + 1);
                }
            }
        }

        /// <summary>
        /// Gathers every drop first and then spawns the whole total at once, instead of one object
        /// per drop entry.
        /// </summary>
        internal static void Drop(TreeLog log, HitData hit, Vector3 position)
        {
            Dictionary<GameObject, int> drops = new Dictionary<GameObject, int>();
            Collect(log, hit, drops, 0);
            foreach (KeyValuePair<GameObject, int> drop in drops)
            {
                ItemDrop itemDrop = drop.Key.GetComponent<ItemDrop>();
                // Prefabs without an ItemDrop get a stack size of 1, so one object is spawned for
                // each counted unit.
                int stack = itemDrop != null ? Mathf.Max(1, itemDrop.m_itemData.m_shared.m_maxStackSize) : 1;
                int left = drop.Value;
                while (left > 0)
                {
                    Vector2 around = UnityEngine.Random.insideUnitCircle * 0.7f;
                    // Each stack lands at a random spot within 0.7 of the position, 0.5 higher,
                    // and turned by a random angle around the vertical axis.
                    GameObject spawned = UnityEngine.Object.Instantiate(drop.Key, position + new Vector3(around.x, 0.5f, around.y), Quaternion.Euler(0.0f, UnityEngine.Random.Range(0, 360), 0.0f));
                    ItemDrop item = spawned.GetComponent<ItemDrop>();
                    if (item != null)
                    {
                        item.SetStack(Mathf.Min(left, stack));
                        ItemDrop.OnCreateNew(item, false);
                    }
                    // A total of 120 wood with a stack size of 50 spawns stacks of 50, 50 and 20,
                    // and then the remainder drops below zero.
                    left -= stack;
                }
            }
        }
    }

    [HarmonyPatch(typeof(TreeBase), "RPC_Damage")]
    internal static class TreeBase_RPC_Damage_Patch
    {
        /// <summary>
        /// Non-null only between this prefix and the finalizer, so SpawnLog acts only when it is
        /// called during a damage RPC that carries the pop marker.
        /// </summary>
        internal static HitData Popping;

        private static void Prefix(HitData hit)
        {
            Popping = hit != null && hit.m_toolTier == Cheats.PopMarker ? hit : null;
        }

        /// <summary>
        /// A Harmony finalizer runs even when RPC_Damage throws, so Popping can never leak into a
        /// later, normal call.
        /// </summary>
        private static void Finalizer()
        {
            Popping = null;
        }
    }

    [HarmonyPatch(typeof(TreeBase), "SpawnLog")]
    internal static class TreeBase_SpawnLog_Patch
    {
        private static bool Prefix(TreeBase __instance)
        {
            HitData hit = TreeBase_RPC_Damage_Patch.Popping;
            // Without a popping hit or a log prefab, the tree spawns its log as usual.
            if (hit == null || __instance.m_logPrefab == null)
            {
                return true;
            }

            Vector3 at = __instance.m_logSpawnPoint != null ? __instance.m_logSpawnPoint.position : __instance.transform.position;
            // The height is always taken from the tree's base plus 0.5, even when a spawn point
            // sets the horizontal position.
            at.y = __instance.transform.position.y + 0.5f;
            // The log is never instantiated; only its drops, and those of its sub-logs, are
            // produced.
            TreeToWood.Drop(__instance.m_logPrefab.GetComponent<TreeLog>(), hit, at);

            if (__instance.m_stubPrefab != null)
            {
                GameObject stub = UnityEngine.Object.Instantiate(__instance.m_stubPrefab, __instance.transform.position, __instance.transform.rotation);
                // The stub is scaled to match the tree before it is broken.
                stub.GetComponent<ZNetView>()?.SetLocalScale(__instance.transform.localScale);
                // The stub is broken at once as well.
                Destructible destructible = stub.GetComponent<Destructible>();
                if (destructible != null)
                {
                    destructible.Destroy(hit);
                }
            }
            // Skips the game's SpawnLog, so no log object appears.
            return false;
        }
    }

    [HarmonyPatch(typeof(TreeLog), "Destroy", new Type[] { typeof(HitData), typeof(bool) })]
    internal static class TreeLog_Destroy_Patch
    {
        // The parameter name must match the original's for Harmony to pass the hit in.
        private static bool Prefix(TreeLog __instance, HitData hitData)
        {
            if (hitData == null || hitData.m_toolTier != Cheats.PopMarker)
            {
                return true;
            }
            // The position is captured first, so the effect and the drops still have a place after
            // the log is destroyed.
            Vector3 at = __instance.transform.position;
            ZNetScene.instance.Destroy(__instance.gameObject);
            __instance.m_destroyedEffect.Create(at, __instance.transform.rotation, __instance.transform);
            TreeToWood.Drop(__instance, hitData, at);
            // Skips the original Destroy, so the log never splits into sub-logs; their wood has
            // already been dropped.
            return false;
        }
    }

    // Widens the terrain editing limits in the game's code; while the toggle is
    // off, the changes are held back to the vanilla limits afterwards.
    internal static class TerrainLimit
    {
        /// <summary>
        /// Vanilla is the constant matched in the game's code; Wide replaces it.
        /// </summary>
        internal const float Vanilla = 8.0f;
        internal const float Wide = 256.0f;

        /// <summary>
        /// These delta arrays are the per-vertex terrain changes that Before and After compare.
        /// </summary>
        internal static readonly AccessTools.FieldRef<TerrainComp, float[]> LevelDelta = AccessTools.FieldRefAccess<TerrainComp, float[]>("m_levelDelta");
        internal static readonly AccessTools.FieldRef<TerrainComp, float[]> SmoothDelta = AccessTools.FieldRefAccess<TerrainComp, float[]>("m_smoothDelta");

        internal static IEnumerable<CodeInstruction> Widen(IEnumerable<CodeInstruction> instructions, string where)
        {
            int changed = 0;
            foreach (CodeInstruction instruction in instructions)
            {
                // Matches only literal 8 or -8 loads and swaps them for 256 or -256, whichever
                // sign they had. Every match in the method is changed.
                if (instruction.opcode == OpCodes.Ldc_R4 && instruction.operand is float value && (value == Vanilla || value == -Vanilla))
                {
                    instruction.operand = value > 0.0f ? Wide : -Wide;
                    changed++;
                }
                yield return instruction;
            }
            // The count is known only after the whole method has been read, so the warning comes
            // at the end of the iteration.
            if (changed == 0)
            {
                Plugin.Log.LogWarning("UnlimitedTerrain: no " + Vanilla + " m limit found in " + where + " (the game may have changed); this part does nothing.");
            }
        }

        // SmoothTerrain's limit is a -1/+1 pair, which Widen above does not match.
        internal static IEnumerable<CodeInstruction> WidenSmooth(IEnumerable<CodeInstruction> instructions, string where)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            int changed = 0;
            for (int i = 0; i + 1 < code.Count; i++)
            {
                // Only a load of -1 directly followed by a load of 1 is treated as the limit pair;
                // a lone 1 or -1 is left alone.
                if (code[i].opcode == OpCodes.Ldc_R4 && code[i].operand is float low && low == -1.0f && code[i + 1].opcode == OpCodes.Ldc_R4 && code[i + 1].operand is float high && high == 1.0f)
                {
                    code[i].operand = -Wide;
                    code[i + 1].operand = Wide;
                    changed++;
                }
            }
            if (changed == 0)
            {
                Plugin.Log.LogWarning("UnlimitedTerrain: no 1 m smoothing limit found in " + where + " (the game may have changed); Level Ground stays limited.");
            }
            // Unlike Widen, this copies every instruction into a list first, because it has to
            // look one instruction ahead.
            return code;
        }

        /// <summary>
        /// Clones the arrays, so that the edit that follows can't alter the snapshot. It must run
        /// before the edit, and After must run on the same component.
        /// </summary>
        internal static void Before(TerrainComp comp)
        {
            float[] level = LevelDelta(comp);
            _before = level != null ? (float[])level.Clone() : null;
            float[] smooth = SmoothDelta(comp);
            _beforeSmooth = smooth != null ? (float[])smooth.Clone() : null;
        }

        /// <summary>
        /// The snapshots are cleared first, so a later call never reuses stale arrays, even when
        /// the toggle is on and nothing is clamped.
        /// </summary>
        internal static void After(TerrainComp comp)
        {
            float[] before = _before;
            float[] beforeSmooth = _beforeSmooth;
            _before = null;
            _beforeSmooth = null;
            if (Cheats.UnlimitedTerrain)
            {
                return;
            }
            // With the toggle off, the widened code still runs, and the result is then pulled back
            // to 8 for level deltas and 1 for smooth deltas.
            Hold(before, LevelDelta(comp), Vanilla);
            Hold(beforeSmooth, SmoothDelta(comp), 1.0f);
        }

        // A vertex is cut back only if this attempt changed it and pushed it past
        // both the limit and what it was already holding.
        private static void Hold(float[] before, float[] delta, float limit)
        {
            // Nothing is done when either snapshot is missing or the array sizes differ.
            if (before == null || delta == null || before.Length != delta.Length)
            {
                return;
            }
            for (int i = 0; i < delta.Length; i++)
            {
                if (delta[i] != before[i])
                {
                    // Example with a limit of 8: a vertex going from 3 to 20 is cut to 8. A vertex
                    // already at 10 that is pushed to 12 stays at 10. A vertex pushed from 10 down
                    // to 5 is kept at 5.
                    delta[i] = Mathf.Clamp(delta[i], Mathf.Min(-limit, before[i]), Mathf.Max(limit, before[i]));
                }
            }
        }

        /// <summary>
        /// Shared between a Prefix and its Postfix, so only one edit can be in progress at a time.
        /// </summary>
        private static float[] _before;
        private static float[] _beforeSmooth;
    }

    [HarmonyPatch(typeof(TerrainComp), "LevelTerrain")]
    internal static class TerrainComp_LevelTerrain_Patch
    {
        /// <summary>
        /// Applied once when patching, so these limits stay widened whether or not the toggle is
        /// on.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            return TerrainLimit.Widen(instructions, "LevelTerrain");
        }

        private static void Prefix(TerrainComp __instance)
        {
            TerrainLimit.Before(__instance);
        }

        private static void Postfix(TerrainComp __instance)
        {
            TerrainLimit.After(__instance);
        }
    }

    [HarmonyPatch(typeof(TerrainComp), "RaiseTerrain")]
    internal static class TerrainComp_RaiseTerrain_Patch
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            return TerrainLimit.Widen(instructions, "RaiseTerrain");
        }

        /// <summary>
        /// Prefix and Postfix wrap the edit so that After can clamp exactly the vertices this call
        /// changed.
        /// </summary>
        private static void Prefix(TerrainComp __instance)
        {
            TerrainLimit.Before(__instance);
        }

        private static void Postfix(TerrainComp __instance)
        {
            TerrainLimit.After(__instance);
        }
    }

    [HarmonyPatch(typeof(TerrainComp), "SmoothTerrain")]
    internal static class TerrainComp_SmoothTerrain_Patch
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            // Smoothing uses the paired ±1 limit rather than ±8, so WidenSmooth is used here.
            return TerrainLimit.WidenSmooth(instructions, "SmoothTerrain");
        }

        private static void Prefix(TerrainComp __instance)
        {
            TerrainLimit.Before(__instance);
        }

        private static void Postfix(TerrainComp __instance)
        {
            TerrainLimit.After(__instance);
        }
    }

    /// <summary>
    /// Without a Prefix or Postfix this stays widened at all times, so deltas beyond 8 that were
    /// stored while the toggle was on are still applied.
    /// </summary>
    [HarmonyPatch(typeof(TerrainComp), "ApplyToHeightmap")]
    internal static class TerrainComp_ApplyToHeightmap_Patch
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            return TerrainLimit.Widen(instructions, "ApplyToHeightmap");
        }
    }
}
