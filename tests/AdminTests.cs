/*
 * The "admin" console command, typed into the console: on the server the user hosts, and from a
 * client of a dedicated server, with and without the mod there.
 */
using Xunit;

namespace Tests
{
    /// <summary>
    /// A user's console command runs on the server the user hosts, from a client of a modded
    /// server, or from a client of a server without the mod.
    /// </summary>
    public class AdminTests
    {
        /// <summary>
        /// On the user's own server each command answers at once in the text Host.Console returns.
        /// A second add or remove of the same name gets its own message instead of a change, and an
        /// unknown subcommand gets the usage line.
        /// </summary>
        [Fact]
        public void OnTheServer_AddsListsAndRemovesAtOnce()
        {
            Host.Start();
            Assert.Contains("[console] Astrid (1002) is now an admin", Host.Console("admin add Astrid"));
            Assert.Contains("Admins: 1002 (Astrid)", Host.Console("admin list"));
            Assert.Contains("Astrid is already an admin.", Host.Console("admin add Astrid"));
            Assert.Contains("Astrid (1002) is no longer an admin.", Host.Console("admin remove Astrid"));
            Assert.Contains("Astrid is not on the admin list.", Host.Console("admin remove Astrid"));
            Assert.Contains("Usage: admin add <player>", Host.Console("admin kick x"));
            Host.Start("offline");
            Assert.Contains("Not in a game.", Host.Console("admin list"));
        }

        [Fact]
        public void FromAClient_TheServerChecksTheSenderChangesAndSharesTheListAndAnswers()
        {
            Host.Start("client", World.MyId);
            // From a client the command returns only the note that it asked. The server's answer
            // shows up within the next two frames.
            string asked = Host.Console("admin add Astrid");
            Assert.Contains("Asking the server...", asked);
            Assert.DoesNotContain("now an admin", asked);
            Assert.Contains("[console] Astrid (1002) is now an admin", Host.Frames(2));
            Host.Console("admin remove Ragnar");
            Assert.Contains("Ragnar (1001) is no longer an admin", Host.Frames(2));
            // At this point the dev-commands switch is refused from this client.
            Assert.Contains("Only an admin can turn on dev commands", Host.Console("devcommands"));
            Host.Console("admin remove Astrid");
            Assert.Contains("You are not an admin on this server", Host.Frames(2));
        }

        [Fact]
        public void FromAClient_OfAServerWithoutTheMod_NoAnswerOnceAfterFiveSeconds()
        {
            Host.Start("unmodded", World.MyId);
            Host.Console("admin list");
            // Forty-nine frames of 0.1 s come to 4.9 s, under the five-second wait, so no notice
            // yet. The next two frames pass it, and ten more seconds bring no second notice.
            Assert.DoesNotContain("No answer", Host.Frames(49, 0.1f));
            Assert.Contains("No answer from the server", Host.Frames(2, 0.1f));
            Assert.DoesNotContain("No answer", Host.Frames(10, 1f));
        }
    }
}
