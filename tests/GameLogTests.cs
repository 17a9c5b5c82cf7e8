/*
 * Checks the player game-log page reached through the URL that Se_QueryGameResult returns, and
 * both CSV writers of Extensions: ToCSV on a DataTable and ToCsv on a sequence of objects.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using houtai.Core;
using Xunit;

namespace Tests
{
    public class GameLogTests
    {
        [Fact]
        public void GameLogForPeople_shows_the_player_and_the_modes()
        {
            // The screen's URL as Se_QueryGameResult gives it, for an x that holds a '+'.
            object request = Site.WithPlus("dh", ts => new { action = 10, parent = "agent1", uid = "p1", lang = "th", gType = 2, seqNo = 7, ts });
            string url = (string)Site.Json("Se_QueryGameResult", "dh", request)["data"];
            Site.AssertCarriesX(url, "dh", request);
            // The regex drops the scheme and host, so Site.Get is given only the path and query,
            // relative to the site.
            string html = Site.Get(Regex.Replace(url, "^https?://[^/]+/", ""));
            Assert.Contains("<span id=\"accountSecond\">p1</span>", html);
            Assert.Contains("id=\"userId\" name=\"userId\" value=\"101\"", html);
            Assert.Contains("id=\"hid_lang\" name=\"hid_lang\" value=\"en-th\"", html);
            Assert.Contains("id=\"hide_gameModuleId\" name=\"hide_gameModuleId\" value=\"-1,1,2,3\"", html);
            // Utility's mode list puts All with gType 0 first when asked for it, and value 2
            // carries the th name Pla of that mode.
            Assert.Contains("<option value=\"0\">All</option>", html);
            Assert.Contains("<option value=\"2\">Pla</option>", html);
        }

        [Fact]
        public void ToCSV_writes_0_for_an_empty_number_and_nothing_for_other_empty_cells()
        {
            DataTable table = new DataTable();
            table.Columns.Add("n", typeof(int));
            table.Columns.Add("s", typeof(string));
            table.Rows.Add(DBNull.Value, DBNull.Value);
            table.Rows.Add(3, "a");
            // An empty int cell becomes 0 and an empty string cell becomes nothing, and every row,
            // the last one included, ends with a newline.
            Assert.Equal("n,s\n0,\n3,a\n", table.ToCSV());
        }

        [Fact]
        public void ToCsv_takes_its_header_from_the_first_elements_properties()
        {
            Assert.Equal("A,B\n1,x\n2,y\n", Extensions.ToCsv(new object[] { new { A = 1, B = "x" }, new { A = 2, B = "y" } }));
            Assert.Equal("A,B\n1,\n", Extensions.ToCsv(new object[] { new { A = 1, B = (string)null } }));
            // With no first element there are no properties to name, so not even a header is
            // written and the result is empty.
            Assert.Equal("", Extensions.ToCsv(new object[0]));
        }
    }
}
