/*
 * Checks three shared partner-page rules against the running site: a stale ts yields status 9005,
 * and an unknown dc or another dc's agent yields an empty body.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rules that the partner pages share: timestamp window, unknown partner, foreign agent.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void An_expired_timestamp_gives_9005()
        {
            // The explicit ts, 31 seconds old, is kept because X only adds ts when missing.
            JObject reply = Site.Json("Tr_userV", "dh", new { action = 11, parent = "agent1", uid = "p1", ts = Site.Now - 31 });
            Assert.Equal("9005", (string)reply["status"]);
        }

        [Fact]
        public void An_unknown_dc_ends_with_an_empty_body()
        {
            // "nope" has keys in Site, so the request encrypts properly and only the dc fails.
            Assert.Equal("", Site.Get("Se_GameList", "nope", new { action = 7, parent = "agent1", lang = "en" }));
        }

        [Fact]
        public void An_agent_of_another_dc_ends_with_an_empty_body()
        {
            // agent1 is sent under dc2's own keys.
            Assert.Equal("", Site.Get("Tr_OnlineUsers", "dc2", new { action = 13, parent = "agent1" }));
        }
    }
}
