/*
 * Calls each partner page over HTTP, as partner dh or, for refusals, as dc2 or an unknown partner.
 * It checks the JSON answered against rows already in the databases. Pages that queue work for the
 * game are checked through houtai_game.gamecommand, counted by Commands. One test clears that
 * table so that its later counts start from zero. Date-based tests build their ranges from the
 * current day, so today's and yesterday's rows decide which records fall inside, and timestamps 31
 * seconds old are expected to be refused with 9005.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One test per partner page that answers from the databases or queues a game command.
    /// </summary>
    public class PartnerPagesTests
    {
        /// <summary>
        /// Counts queued commands of one kind for one player or agent. ClassName must contain the
        /// type name between a dot and a comma, and Param must contain the id in double quotes, so
        /// p1 does not also match p10. The count comes back as a string, such as "1".
        /// </summary>
        static string Commands(string className, string uid)
        {
            return Convert.ToString(Site.Scalar($"select count(*) from houtai_game.gamecommand where ClassName like '%.{className},%' and Param like '%\"{uid}\"%'"));
        }

        [Fact]
        public void A_TestSea_answers_now_plus_win()
        {
            JObject reply = JObject.Parse(Site.Get("A_TestSea", "dh", new { action = 2, win = 2.5, now = 10 }));
            Assert.Equal("0000", (string)reply["status"]);
            // The page adds win to now: 10 + 2.5 = 12.5.
            Assert.Equal(12.5m, (decimal)reply["balance"]);
        }

        [Fact]
        public void Game_lists_name_their_icons_in_the_language()
        {
            JObject se = Site.Json("Se_GameList", "dh", new { action = 7, parent = "agent1", lang = "th" });
            // With lang th, the second entry has the th icon and the th name Pla.
            Assert.Equal("http://img/fish_th.png", (string)se["data"][1]["gIcon"]);
            Assert.Equal("Pla", (string)se["data"][1]["gName"]);
            JObject tr = Site.Json("Tr_GameList", "dh", new { action = 6, parent = "agent1", lang = "en" });
            // The list is in gType order, so Slot, with gtype 1, comes first.
            Assert.Equal(new[] { "Slot", "Fish" }, tr["data"].Select(o => (string)o["name"]));
            Assert.Equal(1, (int)tr["data"][0]["gtype"]);
        }

        [Fact]
        public void Se_InGame_shows_a_playing_player()
        {
            JObject reply = Site.Json("Se_InGame", "dh", new { action = 8, parent = "agent1", uid = "p1" });
            Assert.Equal("0000", (string)reply["status"]);
            Assert.Equal(2, (int)reply["data"]["gType"]);
            Assert.Equal("10.1.2.3", (string)reply["data"]["gIp"]);
            Assert.Equal(500m, (decimal)reply["data"]["gCash"]);
            // gLogintime is written as yyyy-MM-dd HH:mm:ss.
            Assert.Equal("2020-01-05 13:30:00", (string)reply["data"]["gLogintime"]);
        }

        [Fact]
        public void Tr_InGame_says_an_offline_player_is_not_playing()
        {
            JObject reply = Site.Json("Tr_InGame", "dh", new { action = 7, parent = "agent1", uid = "p2" });
            // p2 is offline, which this page reports as 7505 rather than 0000.
            Assert.Equal("7505", (string)reply["status"]);
            JObject playing = Site.Json("Tr_InGame", "dh", new { action = 7, parent = "agent1", uid = "p1" });
            Assert.Equal("2020-01-05 13:30:00", (string)playing["data"]["logintime"]);
        }

        [Fact]
        public void Kick_pages_queue_the_out_commands()
        {
            Assert.Equal("0000", (string)Site.Json("Se_kick", "dh", new { action = 4, parent = "agent1", uid = "kick1" })["status"]);
            Assert.Equal("0000", (string)Site.Json("Tr_kick", "dh", new { action = 4, parent = "agent1", uid = "kick2" })["status"]);
            // Each kick page queues one Seam_OutUser command for its uid.
            Assert.Equal("1", Commands("Seam_OutUser", "kick1"));
            Assert.Equal("1", Commands("Seam_OutUser", "kick2"));
            // Clearing the table lets the refused calls below be checked against a known count.
            Site.Execute("delete from houtai_game.gamecommand");
            Assert.Equal("0000", (string)Site.Json("Se_KickDownlineUsers", "dh", new { action = 9, parent = "agent1" })["status"]);
            Assert.Equal("0000", (string)Site.Json("Tr_KickDownlineUsers", "dh", new { action = 10, parent = "agent1" })["status"]);
            // Both the Se and the Tr downline kicks queue Se_OutUsers for agent1, hence 2.
            Assert.Equal("2", Commands("Se_OutUsers", "agent1"));
            Assert.Equal("", Site.Get("Tr_kick", "dc2", new { action = 4, parent = "agent1", uid = "kick3" }));
            Assert.Equal("", Site.Get("Tr_KickDownlineUsers", "dc2", new { action = 10, parent = "agent1" }));
            Assert.Equal("", Site.Get("Tr_KickDownlineUsers", "nope", new { action = 10, parent = "agent1" }));
            Assert.Equal("", Site.Get("Se_kick", "dh", new { action = 4, parent = "nobody", uid = "kick4" }));
            // None of the refused calls above (partner dc2, unknown partner nope, unknown parent
            // nobody) queued a command: kick3 has none and the agent1 count is still 2.
            Assert.Equal("0", Commands("Seam_OutUser", "kick3"));
            Assert.Equal("2", Commands("Se_OutUsers", "agent1"));
        }

        [Fact]
        public void Query_game_result_pages_give_the_game_log_url()
        {
            object seRequest = Site.WithPlus("dh", ts => new { action = 10, parent = "agent1", uid = "p1", ts });
            JObject se = Site.Json("Se_QueryGameResult", "dh", seRequest);
            // The URL ends with the partner's dc, placed after the x parameter.
            Assert.Matches(@"/GameLogForPeople\.aspx\?x=.+&dc=dh$", (string)se["data"]);
            Site.AssertCarriesX((string)se["data"], "dh", seRequest);
            object trRequest = Site.WithPlus("dh", ts => new { action = 8, parent = "agent1", uid = "p1", ts });
            JObject tr = Site.Json("Tr_QueryGameResult", "dh", trRequest);
            Assert.Matches(@"/GameLogForPeople\.aspx\?x=.+&dc=dh$", (string)tr["path"]);
            Site.AssertCarriesX((string)tr["path"], "dh", trRequest);
            Assert.Equal("", Site.Get("Se_QueryGameResult", "dh", new { action = 10, parent = "agent1", uid = "nobody" }));
            // p1 belongs to agent1, so asking for it under agent2, like asking for an unknown uid,
            // gets an empty body.
            Assert.Equal("", Site.Get("Tr_QueryGameResult", "dh", new { action = 8, parent = "agent2", uid = "p1" }));
        }

        [Fact]
        public void Reports_read_past_days_from_the_day_totals_and_today_from_the_game()
        {
            JObject past = Site.Json("Se_Report", "dh", new { action = 6, parent = "agent1", date = "2020-01-01" });
            JToken p1 = past["data"].Single(o => (string)o["gAcc"] == "p1");
            // The day's figures fit together: -200 + 170 = -30 for the win/loss.
            Assert.Equal(new[] { -200m, 170m, -30m, 12m }, new[] { "gGamebet", "gWagerscoin", "gWinloss", "gCount" }.Select(k => (decimal)p1[k]));
            JObject today = Site.Json("Tr_Report", "dh", new { action = 42, parent = "agent1", date = DateTime.Now.ToString("yyyy-MM-dd") });
            JToken t1 = today["data"].Single(o => (string)o["Account"] == "p1");
            // Today's figures come from the game records instead, and again -40 + 27.5 = -12.5.
            Assert.Equal(new[] { -40m, 27.5m, -12.5m, 7m }, new[] { "ValidBet", "TotalBet", "WL", "GameCount" }.Select(k => (decimal)t1[k]));
            JObject trPast = Site.Json("Tr_Report", "dh", new { action = 42, parent = "agent1", date = "2020-01-01" });
            // Tr_Report reads the same past-day total as Se_Report, -30 for p1.
            Assert.Equal(-30m, (decimal)trPast["data"].Single(o => (string)o["Account"] == "p1")["WL"]);
            Assert.Equal("9005", (string)Site.Json("Tr_Report", "dh", new { action = 42, parent = "agent1", date = "2020-01-01", ts = Site.Now - 31 })["status"]);
        }

        [Fact]
        public void Launch_pages_queue_the_login_and_mark_maintenance()
        {
            object seRequest = Site.WithPlus("dh", ts => new { action = 5, parent = "agent1", uid = "p1", gType = "2", balance = 10, ts });
            JObject se = Site.Json("Se_token", "dh", seRequest);
            Site.AssertCarriesX((string)se["path"], "dh", seRequest);
            // Only the part before the first x= is compared, since x holds the encrypted request,
            // which the line above checks.
            Assert.Equal("http://127.0.0.1:8080/game/index.html?gType=2&c=01&x=", ((string)se["path"]).Split(new[] { "x=" }, 2, StringSplitOptions.None)[0] + "x=");
            Assert.EndsWith("&dc=dh", (string)se["path"]);
            Assert.Equal("1", Commands("Seam_login", "p1"));
            // p2 does not ignore maintenance, which game 2 is under.
            Assert.EndsWith("&dc=dh&s=1", (string)Site.Json("Se_token", "dh", new { action = 5, parent = "agent1", uid = "p2", gType = "2" })["path"]);

            object trRequest = Site.WithPlus("dh", ts => new { action = 1, uid = "p2", gType = "1", ts });
            JObject tr = Site.Json("Tr_GetToken", "dh", trRequest);
            Assert.StartsWith("http://127.0.0.1:8080/game/index.html?gType=1&c=02&x=", (string)tr["path"]);
            Site.AssertCarriesX((string)tr["path"], "dh", trRequest);
            Assert.Equal("1", Commands("Tr_GetToken", "p2"));
            Assert.EndsWith("&dc=dh", (string)Site.Json("Tr_GetToken", "dh", new { action = 1, uid = "p1", gType = "2" })["path"]);
            Assert.EndsWith("&s=1", (string)Site.Json("Tr_GetToken", "dh", new { action = 1, uid = "p2", gType = "2" })["path"]);
            // The count is still 1: p2's launch into game 2 under maintenance queued no second
            // Tr_GetToken command, and p1's call is not counted because Param must name p2.
            Assert.Equal("1", Commands("Tr_GetToken", "p2"));
        }

        [Fact]
        public void Tr_OnlineUsers_lists_online_players_with_coins()
        {
            JObject reply = Site.Json("Tr_OnlineUsers", "dh", new { action = 13, parent = "agent1" });
            // Only p1 is listed, with 500 coins; p2, who is offline, is left out.
            Assert.Equal(new[] { "p1:500" }, reply["data"].Select(o => o["gOpuid"] + ":" + (decimal)o["gCash"]));
        }

        [Fact]
        public void Tr_UserInfo_gives_score_state_and_stop()
        {
            JToken data = Site.Json("Tr_UserInfo", "dh", new { action = 3, parent = "agent1", uid = "p1" })["data"];
            Assert.Equal(123.45m, (decimal)data["uscore"]);
            Assert.Equal(new object[] { "Player One", "MYR", "Malaysia", 1, 1 }, new object[] { (string)data["name"], (string)data["platform"], (string)data["country"], (int)data["state"], (int)data["stop"] });
            // p1 is not agent2's player, so the page answers 1111.
            Assert.Equal("1111", (string)Site.Json("Tr_UserInfo", "dh", new { action = 3, parent = "agent2", uid = "p1" })["status"]);
        }

        [Fact]
        public void Transfer_pages_find_transfers_or_answer_9015()
        {
            JObject single = Site.Json("Tr_singleV", "dh", new { action = 9, parent = "agent1", serialNo = "SN2" });
            // SN2 took 20 off the balance, shown as -20.
            Assert.Equal(-20m, (decimal)single["data"][0]["AddScore"]);
            Assert.Equal("2020-01-03 10:00:00", (string)single["data"][0]["Datetime"]);
            JObject range = Site.Json("Tr_userV", "dh", new { action = 11, parent = "agent1", uid = "p1", starttime = "2020-01-01 00:00:00", endtime = "2020-01-02 10:00:00" });
            // The range ends before SN2's time, so only SN1 falls inside.
            Assert.Equal(new[] { "SN1" }, range["data"].Select(o => (string)o["no"]));
            Assert.Equal("9015", (string)Site.Json("Tr_singleV", "dh", new { action = 9, parent = "agent1", serialNo = "SN9" })["status"]);
            // Both an unknown serial and a player with no transfers in the range get 9015.
            Assert.Equal("9015", (string)Site.Json("Tr_userV", "dh", new { action = 11, parent = "agent1", uid = "p2", starttime = "2020-01-01", endtime = "2020-02-01" })["status"]);
        }

        [Fact]
        public void Tr_GameResult_gives_all_modes_or_one()
        {
            // details returns the ResultDetail of each record between starttime and endtime for
            // the given gTypes.
            string[] details(int gTypes, string starttime, string endtime) => Site.Json("Tr_GameResult", "dh", new { action = 13, parent = "agent1", starttime, endtime, gTypes })["data"].Select(o => (string)o["ResultDetail"]).ToArray();
            // request spans from two days ago at 00:00 to today at 23:59:59.
            object request(int gTypes) => new { action = 13, parent = "agent1", starttime = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd 00:00:00"), endtime = DateTime.Now.ToString("yyyy-MM-dd 23:59:59"), gTypes };
            JObject all = Site.Json("Tr_GameResult", "dh", request(0));
            // gTypes 0 asks for all modes at once.
            Assert.Equal(new[] { "lose", "fish", "win" }, all["data"].Select(o => (string)o["ResultDetail"]));
            Assert.Equal(30m, (decimal)all["data"][1]["WinLoss"]);
            JObject fish = Site.Json("Tr_GameResult", "dh", request(2));
            Assert.Equal(new[] { "fish" }, fish["data"].Select(o => (string)o["ResultDetail"]));
            // gTypes 2 keeps only the fish record, with the same GameDate as in the all-mode
            // answer.
            Assert.Equal("2", (string)fish["data"][0]["GameType"]);
            Assert.Equal((string)all["data"][1]["GameDate"], (string)fish["data"][0]["GameDate"]);
            // A time just before today's lose record in the slot table, whose name is the prefix
            // slot plus today's date.
            string beforeLose = Site.TimeOf("slot" + Site.Today, "lose", -1);
            // Before the lose record, today holds only the fish record, and none of mode 1.
            Assert.Equal(new[] { "fish" }, details(0, DateTime.Now.ToString("yyyy-MM-dd 00:00:00"), beforeLose));
            Assert.Empty(details(1, DateTime.Now.ToString("yyyy-MM-dd 00:00:00"), beforeLose));
            // From the end of yesterday to now the win record drops out, so it is older than that.
            Assert.Equal(new[] { "lose", "fish" }, details(0, DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 23:59:59"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            Assert.Equal("9005", (string)Site.Json("Tr_GameResult", "dh", new { action = 13, parent = "agent1", ts = Site.Now - 31 })["status"]);
        }

        [Fact]
        public void Tr_QueryGameJsonResult_gives_one_players_records_or_all_in_a_mode()
        {
            // request spans from two days ago at 00:00 to today at 23:59:59, with uid and gtype as
            // given.
            object request(string uid, int gtype) => new { action = 12, parent = "agent1", uid, lang = "en", gtype, starttime = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd 00:00:00"), endtime = DateTime.Now.ToString("yyyy-MM-dd 23:59:59") };
            JObject p1 = Site.Json("Tr_QueryGameJsonResult", "dh", request("p1", 0));
            Assert.Equal(new[] { "Fish:T3", "Slot:T1" }, p1["data"].Select(o => o["ModeName"] + ":" + o["FreeGameNo"]));
            Assert.Equal(-10m, (decimal)p1["data"][1]["Bet"]);
            JObject slot = Site.Json("Tr_QueryGameJsonResult", "dh", request("", 1));
            // An empty uid with gtype 1 gives every player's slot records, p2 before p1.
            Assert.Equal(new[] { "p2", "p1" }, slot["data"].Select(o => (string)o["OpUID"]));
            string[] players(string uid, int gtype, string starttime, string endtime) => Site.Json("Tr_QueryGameJsonResult", "dh", new { action = 12, parent = "agent1", uid, lang = "en", gtype, starttime, endtime })["data"].Select(o => (string)o["OpUID"]).ToArray();
            string beforeLose = Site.TimeOf("slot" + Site.Today, "lose", -1);
            // Today, before the lose record, only p1 has a record, and none of them is in mode 1.
            Assert.Equal(new[] { "p1" }, players("", 0, DateTime.Now.ToString("yyyy-MM-dd 00:00:00"), beforeLose));
            Assert.Empty(players("", 1, DateTime.Now.ToString("yyyy-MM-dd 00:00:00"), beforeLose));
            Assert.Equal(new[] { "p1" }, players("p1", 0, DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 23:59:59"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            JObject free = Site.Json("Tr_QueryGameJsonResult", "dc2", new { action = 12, parent = "agent2", uid = "q1", lang = "en", gtype = 0, starttime = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 00:00:00"), endtime = DateTime.Now.ToString("yyyy-MM-dd 23:59:59") });
            // Under dc2, agent2's player q1 has a free-game record of mode Free with 5 in Rwards.
            Assert.Equal("Free:5", free["data"][0]["ModeName"] + ":" + free["data"][0]["Rwards"]);
        }

        [Fact]
        public void Suggest_stores_the_form()
        {
            Site.Get("Suggest.aspx?Name=ann&Email=ann%40example.org&Subject=lag&Message=too%20slow");
            // The form's Email, Subject and Message, URL-decoded, are stored in the Tel, GameError
            // and Msg columns of the row for the Name.
            Assert.Equal("ann@example.org|lag|too slow", Site.Scalar("select concat(Tel,'|',GameError,'|',Msg) from houtai_account.tousudata where Account='ann'"));
        }
    }
}
