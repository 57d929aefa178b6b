/*
 * The cheat toggles, switched by the hotkeys that the user gave them in the .cfg file (F2 infinite
 * stamina, F3 cheat damage, F4 pop rocks, F6 unlimited terrain, F7 no carry limit), acting through
 * the game's own methods; the spawn command's tamed field.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CheatTests
    {
        /// <summary>
        /// A second Player, not the one Host.Start returns, shows that each toggle touches only the
        /// local player.
        /// </summary>
        private static Player Other() { return new GameObject("Other").AddComponent<Player>(); }

        [Fact]
        public void InfiniteStamina_TheLocalPlayerUsesNoneAndAlwaysHasEnough()
        {
            Player me = Host.Start(), other = Other();
            // Each Host.Press of a hotkey flips its toggle. With stamina on, the local player's 60
            // is not taken. The other player drops from 100 to 40 and cannot afford 500.
            Host.Press(KeyCode.F2);
            me.UseStamina(60f);
            other.UseStamina(60f);
            Assert.True(me.m_stamina == 100f && me.HaveStamina(500f));
            Assert.True(other.m_stamina == 40f && !other.HaveStamina(500f));
            // A second F2 turns it off, so the same use now takes the local player down to 40 as
            // well.
            Host.Press(KeyCode.F2);
            me.UseStamina(60f);
            Assert.True(me.m_stamina == 40f && !me.HaveStamina(500f));
        }

        [Fact]
        public void CheatDamage_OnlyTheLocalPlayersHitsOnCreatures()
        {
            Player me = Host.Start(), other = Other();
            Host.Press(KeyCode.F3);
            Character wolf = World.Find("Wolf").GetComponent<Character>(), wolf2 = Host.Place<Character>("Wolf");
            // With cheat damage on, the local player's 35 kills the scene's wolf. The other
            // player's hit takes the second wolf from 50 to 15, and the local player's hit on the
            // other player takes 100 to 65.
            wolf.Damage(Host.Hit(me, 35f));
            wolf2.Damage(Host.Hit(other, 35f));
            other.Damage(Host.Hit(me, 35f));
            Assert.True(wolf.IsDead());
            Assert.Equal((15f, 65f), (wolf2.GetHealth(), other.GetHealth()));
        }

        [Fact]
        public void NoCarryLimit_RaisesTheLocalPlayersMaxWeight()
        {
            Player me = Host.Start();
            Host.Press(KeyCode.F7);
            Assert.Equal((100000f, 300f), (me.GetMaxCarryWeight(), Other().GetMaxCarryWeight()));
            Host.Press(KeyCode.F7);
            Assert.Equal(300f, me.GetMaxCarryWeight());
        }

        [Fact]
        public void PopRocks_BreaksWholeRocksInOneHitWhateverTheToolTier()
        {
            Player me = Host.Start();
            MineRock5 rock = World.Find("Rock").GetComponent<MineRock5>();
            MineRock ore = World.Find("Ore").GetComponent<MineRock>();
            HitData pickaxe = Host.Hit(me, tool: 60f);
            pickaxe.m_toolTier = 2;
            rock.Damage(pickaxe);
            ore.Damage(pickaxe);
            // Object.Destroy only takes effect at the end of a frame, so a frame must pass before
            // a broken object compares equal to null. A tier-2 tool's 60 leaves both rocks
            // standing.
            Host.Frames(1);
            Assert.False(rock == null || ore == null);
            Host.Press(KeyCode.F4);
            rock.Damage(Host.Hit(me));
            ore.Damage(Host.Hit(me));
            Host.Frames(1);
            Assert.True(rock == null && ore == null);
        }

        [Fact]
        public void PopRocks_BreaksADestructibleStuckAtZeroHealthButNotForOthers()
        {
            Player me = Host.Start();
            Destructible bush = World.Find("Bush").GetComponent<Destructible>(), stuck = Host.Place<Destructible>("Bush");
            // With its stored health at 0, Destructible.Damage returns before doing anything, so
            // only the toggle can break this bush.
            stuck.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_health, 0f);
            Host.Press(KeyCode.F4);
            bush.Damage(Host.Hit(Other(), tool: 1f));
            Host.Frames(1);
            Assert.False(bush == null);
            stuck.Damage(Host.Hit(me));
            bush.Damage(Host.Hit(me));
            Host.Frames(1);
            Assert.True(stuck == null && bush == null);
        }

        [Fact]
        public void PopRocks_TurnsATreeAndALogStraightIntoStacksOfWood()
        {
            Player me = Host.Start();
            Host.Press(KeyCode.F4);
            World.Find("Tree").GetComponent<TreeBase>().Damage(Host.Hit(me));
            Host.Frames(1);
            // Felling the tree leaves stacks of 10 and 50 and no standing tree.
            Assert.Equal(new[] { 10, 50 }, UnityEngine.Object.FindObjectsOfType<ItemDrop>().Select(d => d.m_itemData.m_stack).OrderBy(n => n));
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<TreeBase>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType<TreeLog>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType<Destructible>());
            World.Find("Log").GetComponent<TreeLog>().Damage(Host.Hit(me));
            Host.Frames(1);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<TreeLog>());
            // The log's drops raise the total from 60 to 120.
            Assert.Equal(120, UnityEngine.Object.FindObjectsOfType<ItemDrop>().Sum(d => d.m_itemData.m_stack));
        }

        [Fact]
        public void UnlimitedTerrain_EditsPassTheLimitsOnlyWhileOn()
        {
            Host.Start();
            TerrainComp ground = World.Find("Ground").GetComponent<TerrainComp>();
            ground.RaiseTerrain(new Vector3(2f, 0f, 2f), 0.5f, 12f);
            Host.Press(KeyCode.F6);
            ground.RaiseTerrain(new Vector3(1f, 0f, 2f), 0.5f, 12f);
            ground.LevelTerrain(new Vector3(3f, 12f, 2f), 0.5f);
            ground.SmoothTerrain(new Vector3(1f, 30f, 2f), 0.5f, 1f);
            Host.Press(KeyCode.F6);
            ground.RaiseTerrain(new Vector3(1f, 0f, 2f), 0.5f, 5f);
            ground.LevelTerrain(new Vector3(4f, 12f, 2f), 0.5f);
            ground.SmoothTerrain(new Vector3(0f, 30f, 2f), 0.5f, 1f);
            ground.ApplyToHeightmap();
            // The five values are the row at z = 2 of a 5-wide grid, x = 0 to 4. The raise at x =
            // 2 and the level at x = 4, made while off, stop at 8, and the smooth at x = 0 stops
            // at 1. Yet x = 1 (raised to 12, smoothed to 30) and x = 3 (levelled to 12) keep what
            // was set while on, even after the later raise at x = 1.
            Assert.Equal(new[] { 1f, 30f, 8f, 12f, 8f }, ground.m_heights.Skip(10).Take(5));
        }

        [Fact]
        public void Toggles_TurnOffWhenTheLocalPlayerChanges()
        {
            Host.Start();
            foreach (KeyCode key in new[] { KeyCode.F2, KeyCode.F3, KeyCode.F4, KeyCode.F6, KeyCode.F7 }) Host.Press(key);
            // With all five toggles on, F1 shows five ON buttons. The second F1 closes the panel,
            // and after a new local player it shows none.
            Assert.Equal(5, System.Text.RegularExpressions.Regex.Matches(Host.Press(KeyCode.F1), ": ON]").Count);
            Host.Press(KeyCode.F1);
            World.NewPlayer();
            Assert.Equal(0, System.Text.RegularExpressions.Regex.Matches(Host.Press(KeyCode.F1), ": ON]").Count);
        }

        [Fact]
        public void SpawnTamedField_IsTakenOutAndTamesOnOne()
        {
            Host.Start();
            Host.Console("devcommands");
            // A fourth number after the name is taken out of the command before it runs, whether
            // it is 1 or 0. A three-number command is passed on as typed.
            Assert.Contains("> spawn Wolf 2 1\n", Host.Console("spawn Wolf 2 1 1"));
            Assert.Contains("> spawn Wolf 2 1\n", Host.Console("spawn Wolf 2 1 0"));
            Assert.Contains("> spawn Wolf 1 1 7\n", Host.Console("spawn Wolf 1 1 7"));
            Assert.Contains("> spawn Wolf 1 1 5\n", Host.Console("spawn Wolf 1 1 5 1"));
            Assert.Contains("> spawn Rat 1 1\n", Host.Console("spawn Rat 1 1 1"));
            Assert.Equal(7, Character.GetAllCharacters().Count(c => c.name == "Wolf(Clone)"));
            Assert.Equal(3, Character.GetAllCharacters().Count(c => c.IsTamed()));
        }
    }
}
