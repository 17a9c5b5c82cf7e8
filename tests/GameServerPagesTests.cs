/*
 * Exercises the partner pages that talk to the game server over WebSocket, covering accepted and
 * failed commands, refused partners, stale timestamps and closed servers. Each test checks the
 * status code of the JSON reply. Where the reply holds a launch path, it also checks the
 * configured URL prefix and the x that the path carries.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Pages that send the game server (the stand-in on port 8095) a command and answer from its
    /// reply. The stand-in answers success only when the command names a uid and a parent.
    /// </summary>
    public class GameServerPagesTests
    {
        [Fact]
        public void EnterGame_gives_the_launch_path_and_makes_an_account_for_an_empty_uid()
        {
            object request = Site.WithPlus("dh", ts => new { action = 14, parent = "agent1", uid = "p1", name = "P", Type = 3, ts });
            JObject reply = Site.Json("EnterGame", "dh", request);
            Assert.Equal("0000", (string)reply["status"]);
            // c=MY and type=3 are the country code and the request's Type, formatted into the
            // GameEnterGameUrl setting.
            Assert.StartsWith("http://127.0.0.1:8080/game/enter.html?c=MY&type=3&x=", (string)reply["path"]);
            Site.AssertCarriesX((string)reply["path"], "dh", request);
            Assert.Equal("0000", (string)Site.Json("EnterGame", "dh", new { action = 14, parent = "agent1", uid = "", Type = 3 })["status"]);
            // An unknown parent has no agent row, and the page answers 1111 instead of a path.
            Assert.Equal("1111", (string)Site.Json("EnterGame", "dh", new { action = 14, parent = "nobody", uid = "p1" })["status"]);
        }

        [Fact]
        public void King_relays_the_rank_command_unless_the_servers_are_closed()
        {
            Assert.Equal("0000", (string)Site.Json("King", "dh", new { action = 2, parent = "agent1", uid = "p1" })["status"]);
            // With an empty uid the game server's Msg is not success, which the page turns into
            // 9999.
            Assert.Equal("9999", (string)Site.Json("King", "dh", new { action = 2, parent = "agent1", uid = "" })["status"]);
            Assert.Equal("", Site.Get("King", "dc2", new { action = 2, parent = "agent1", uid = "p1" }));
            // A timestamp 31 seconds old counts as expired and is refused with 9005.
            Assert.Equal("9005", (string)Site.Json("King", "dh", new { action = 2, parent = "agent1", uid = "p1", ts = Site.Now - 31 })["status"]);
            string closed = Path.Combine(Site.Root, "src/ServersClose.txt");
            // Utility.ServersIsClose reports the servers closed while ServersClose.txt in the site
            // root holds 1. The finally deletes the file so that later tests see open servers.
            File.WriteAllText(closed, "1");
            try
            {
                Assert.Equal("9999", (string)Site.Json("King", "dh", new { action = 2, parent = "agent1", uid = "p1" })["status"]);
            }
            finally
            {
                File.Delete(closed);
            }
        }

        [Fact]
        public void KingRankDemo_answers_the_game_icons_period_and_path()
        {
            object request = Site.WithPlus("dh", ts => new { action = 13, parent = "agent1", uid = "p1", ts });
            JObject reply = Site.Json("KingRankDemo", "dh", request);
            Assert.Equal("0000", (string)reply["status"]);
            // Game id 1 and the seven-day span (7 * 86400 = 604800 seconds) are what the game
            // server sends back for command 3921.
            Assert.Equal(1, (int)reply["gameId"]);
            // The icon URL is the GameKingDemoIcon setting formatted with the country code.
            Assert.Equal("http://127.0.0.1:8080/kingcup2/icon.png?c=MY", (string)reply["iconUrlOnClick"]);
            Assert.Equal(7 * 86400, (long)reply["endTimeStamp"] - (long)reply["startTimeStamp"]);
            Assert.StartsWith("http://127.0.0.1:8080/kingcup/index.html?c=MY&x=", (string)reply["path"]);
            Site.AssertCarriesX((string)reply["path"], "dh", request);
            Assert.Equal("1111", (string)Site.Json("KingRankDemo", "dc2", new { action = 13, parent = "agent1", uid = "p1" })["status"]);
        }

        [Fact]
        public void SetPoints_and_Tr_ChangeV_relay_the_game_servers_answer()
        {
            Assert.Equal("0000", (string)Site.Json("SetPoints", "dh", new { action = 15, parent = "agent1", uid = "p1", points = 5 })["status"]);
            Assert.Equal("", Site.Get("SetPoints", "dc2", new { action = 15, parent = "agent1", uid = "p1", points = 5 }));
            Assert.Equal("0000", (string)Site.Json("Tr_ChangeV", "dh", new { action = 5, parent = "agent1", uid = "p1", serialNo = "S5", allCashOutFlag = "0", amount = 5, remark = "r" })["status"]);
            JObject failed = Site.Json("Tr_ChangeV", "dh", new { action = 5, parent = "agent1", uid = "", serialNo = "S6", amount = 5 });
            // Here too the empty uid makes the game server answer something other than success, so
            // the transfer fails with 9999.
            Assert.Equal("9999", (string)failed["status"]);
        }

        [Fact]
        public void Tr_CreateUser_makes_a_player_that_can_get_a_token_at_once()
        {
            JObject created = Site.Json("Tr_CreateUser", "dh", new { action = 2, parent = "agent1", uid = "newbie", name = "N", credit_allocated = 5 });
            Assert.Equal("newbie", (string)created["uid"]);
            // The token is asked for right after creation, with only uid and gType, so the new
            // player must already be findable by the token page.
            JObject token = Site.Json("Tr_GetToken", "dh", new { action = 1, uid = "newbie", gType = "1" });
            Assert.StartsWith("http://127.0.0.1:8080/game/index.html?gType=1&c=01&x=", (string)token["path"]);
            // Uid 0 makes the page return a generated account instead: eight characters from the
            // lowercase letters and digits that Utility.AutoAccount draws from.
            Assert.Matches("^[a-z0-9]{8}$", (string)Site.Json("Tr_CreateUser", "dh", new { action = 2, parent = "agent1", uid = "0" })["uid"]);
            Assert.Equal("1111", (string)Site.Json("Tr_CreateUser", "dc2", new { action = 2, parent = "agent1", uid = "x" })["status"]);
        }
    }
}
