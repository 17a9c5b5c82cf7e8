using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Calls the running site (start.sh) as a partner does, on the data of data.sql plus the
    /// per-day record tables of today and yesterday.
    /// </summary>
    public static class Site
    {
        public const string Url = "http://127.0.0.1:8080/";
        public const string Db = "server=127.0.0.1;uid=houtai;pwd=houtai;Charset=utf8;SslMode=None;";
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        static readonly Dictionary<string, string[]> keys = new Dictionary<string, string[]>
        {
            { "dh", new[] { "abcdefghijklmnop", "1234567890abcdef" } },
            { "dc2", new[] { "ponmlkjihgfedcba", "fedcba0987654321" } },
            { "nope", new[] { "abcdefghijklmnop", "1234567890abcdef" } },
        };
        public static readonly string Today = DateTime.Now.ToString("yyyyMMdd");
        public static readonly string Yesterday = DateTime.Now.AddDays(-1).ToString("yyyyMMdd");

        static Site()
        {
            Execute(File.ReadAllText(Path.Combine(Root, "tests/data.sql")));
            string columns = "(UserId BIGINT, Time DATETIME, TotalD DECIMAL(18,2), GetCoin DECIMAL(18,2), Bet DECIMAL(18,2), BeginV DECIMAL(18,2), Des VARCHAR(255), Multiple INT, Mode INT, Type INT, TransferId VARCHAR(64))";
            foreach (string table in new[] { "slot" + Today, "slot" + Yesterday, "fish" + Today, "free" + Today })
                Execute($"DROP TABLE IF EXISTS houtai_game.{table}; CREATE TABLE houtai_game.{table} {columns};");
            Execute($@"INSERT houtai_game.slot{Yesterday} VALUES (101, NOW() - INTERVAL 1 DAY, 110, 20, 10, 100, 'win', 1, 1, 0, 'T1');
                INSERT houtai_game.slot{Today} VALUES (102, NOW() - INTERVAL 1 MINUTE, 95, 0, 5, 100, 'lose', 1, 1, 0, 'T2');
                INSERT houtai_game.fish{Today} VALUES (101, NOW() - INTERVAL 2 MINUTE, 130, 30, 0, 100, 'fish', 2, 2, 0, 'T3');
                INSERT houtai_game.free{Today} VALUES (201, NOW() - INTERVAL 3 MINUTE, 70, 0, 0, 70, 'free', 1, 3, 5, 'F1');");
        }

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// The request as JSON (with the current ts unless it has one), AES-CBC encrypted with the
        /// partner's key and IV, Base64-coded.
        /// </summary>
        public static string X(string dc, object request)
        {
            JObject json = JObject.FromObject(request);
            if (json["ts"] == null) json["ts"] = Now;
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(keys[dc][0]);
                aes.IV = Encoding.UTF8.GetBytes(keys[dc][1]);
                byte[] plain = Encoding.UTF8.GetBytes(json.ToString());
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// The request with its ts stepped back until its x holds a '+', which a URL must escape.
        /// </summary>
        public static object WithPlus(string dc, Func<long, object> request)
        {
            long ts = Now;
            while (!X(dc, request(ts)).Contains("+")) ts--;
            return request(ts);
        }

        /// <summary>
        /// Asserts that the URL's x parameter, read as a URL is read, is the request's x.
        /// </summary>
        public static void AssertCarriesX(string url, string dc, object request)
        {
            Assert.Equal(X(dc, request), HttpUtility.ParseQueryString(new Uri(url).Query)["x"]);
        }

        /// <summary>
        /// A record time in a per-day table, moved by the seconds given, as the pages take it.
        /// </summary>
        public static string TimeOf(string table, string des, int seconds)
        {
            return ((DateTime)Scalar($"select Time from houtai_game.{table} where Des='{des}'")).AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string Get(string page, string dc, object request)
        {
            return Get($"{page}.aspx?dc={dc}&x={Uri.EscapeDataString(X(dc, request))}");
        }

        public static string Get(string pathAndQuery)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(Url + pathAndQuery);
            }
        }

        public static JObject Json(string page, string dc, object request)
        {
            return JObject.Parse(Get(page, dc, request));
        }

        public static void Execute(string sql)
        {
            using (MySqlConnection conn = new MySqlConnection(Db))
            {
                conn.Open();
                new MySqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql)
        {
            using (MySqlConnection conn = new MySqlConnection(Db))
            {
                conn.Open();
                return new MySqlCommand(sql, conn).ExecuteScalar();
            }
        }
    }
}
