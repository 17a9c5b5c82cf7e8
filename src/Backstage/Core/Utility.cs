using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Dapper;
using houtai.Core.Entity;
using MySql.Data.MySqlClient;
using WebSocketSharp;

namespace Backstage.Core
{
    /// <summary>
    /// Shared lookups of the partner pages: partner, agent and player rows, game servers, game
    /// modes, settings, and the WebSocket link to the game server.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Config database (partners, servers, agents, game lists, modes) and account database.
        /// </summary>
        public static string _gameCfgConn = ConfigurationManager.ConnectionStrings["GameCfgConn"].ConnectionString;
        public static string _gameDbConn = ConfigurationManager.ConnectionStrings["GameDbConn"].ConnectionString;

        public static int D_Coin = int.Parse(ConfigurationManager.AppSettings["D_Coin"]);

        public static MySqlConnection ObtainConn(string conn)
        {
            return new MySqlConnection(conn);
        }

        private static async Task<T> QueryFirst<T>(string conn, string sql, object param)
        {
            using (MySqlConnection c = ObtainConn(conn))
            {
                return await c.QueryFirstOrDefaultAsync<T>(sql, param);
            }
        }

        public static Task<TransCfg> FindTransCfg(string dc)
        {
            return QueryFirst<TransCfg>(_gameCfgConn, "select * from transcfg where Dc=@dc", new { dc });
        }

        public static Task<Agent> FindAgent(string account)
        {
            return QueryFirst<Agent>(_gameCfgConn, "select * from agent where Account=@account", new { account });
        }

        public static Task<User> FindUser(string account)
        {
            return QueryFirst<User>(_gameCfgConn, "select * from agent where Account=@account", new { account });
        }

        public static Task<GameUser> FindGameUser(string uid, string dc)
        {
            return QueryFirst<GameUser>(_gameDbConn, "select * from agent_user where Account=@uid and Dc=@dc", new { uid, dc });
        }

        public static async Task<List<GameListCfg>> FindGameListCfg(string gameList)
        {
            using (MySqlConnection conn = ObtainConn(_gameCfgConn))
            {
                return (await conn.QueryAsync<GameListCfg>("select gType,image,name from gamelist where ListName=@gameList order by gType", new { gameList })).ToList();
            }
        }

        /// <summary>
        /// AES-CBC with PKCS7 padding; key and IV are the UTF-8 bytes of the partner's strings.
        /// </summary>
        public static string AesDecryptBase64(string x, string key, string iv)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = Encoding.UTF8.GetBytes(iv);
                byte[] data = Convert.FromBase64String(x.Replace(' ', '+'));
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static DateTime FromUnixTime(long ts)
        {
            return DateTimeOffset.FromUnixTimeSeconds(ts).LocalDateTime;
        }

        /// <summary>
        /// Setting "CheckTime": true means requests with an expired timestamp are refused.
        /// </summary>
        public static Task<bool> CheckTime()
        {
            return Task.FromResult(bool.Parse(ConfigurationManager.AppSettings["CheckTime"]));
        }

        public static bool IsTestServer()
        {
            return bool.Parse(ConfigurationManager.AppSettings["IsTestServer"]);
        }

        public static List<ServerList> GetGameServerList()
        {
            using (MySqlConnection conn = ObtainConn(_gameCfgConn))
            {
                return conn.Query<ServerList>("select * from serverlist").ToList();
            }
        }

        /// <summary>
        /// The game server whose CountryCode is the parent agent's.
        /// </summary>
        public static async Task<ServerList> ServerInfo(string parent)
        {
            User user = await FindUser(parent);
            return GetGameServerList().FirstOrDefault(o => o.CountryCode == user.CountryCode);
        }

        public static async Task<string> GetServerDbName(string parent)
        {
            return new MySqlConnectionStringBuilder((await ServerInfo(parent)).GameConn).Database;
        }

        /// <summary>
        /// The player's id (a_data1.Id) in the parent's game database, or 0.
        /// </summary>
        public static async Task<long> GetUserIdByUid(string uid, string parent)
        {
            return await QueryFirst<long>((await ServerInfo(parent)).GameConn, "select Id from a_data1 where OpUID=@uid and OpParent=@parent", new { uid, parent });
        }

        public class NewUser
        {
            public string parent;
        }

        /// <summary>
        /// Players created by Tr_CreateUser, by (uid, dc), until the game side writes agent_user.
        /// </summary>
        private static readonly ConcurrentDictionary<Tuple<string, string>, NewUser> newUsers = new ConcurrentDictionary<Tuple<string, string>, NewUser>();

        public static void AddNewUser(string uid, string parent, string dc)
        {
            newUsers[Tuple.Create(uid, dc)] = new NewUser { parent = parent };
        }

        public static NewUser GetNewUser(string uid, string dc)
        {
            NewUser user;
            return newUsers.TryGetValue(Tuple.Create(uid, dc), out user) ? user : new NewUser { parent = "" };
        }

        private static readonly Random random = new Random();

        /// <summary>
        /// A new account of the given length that no player of this parent has yet.
        /// </summary>
        public static async Task<string> AutoAccount(string parent, int length)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            while (true)
            {
                string account;
                lock (random)
                {
                    account = new string(Enumerable.Range(0, length).Select(i => chars[random.Next(chars.Length)]).ToArray());
                }
                bool used = newUsers.Any(o => o.Key.Item1 == account && o.Value.parent == parent)
                    || await QueryFirst<int>(_gameDbConn, "select count(*) from agent_user where Account=@account and PaDaiLi=@parent", new { account, parent }) > 0;
                if (!used) return account;
            }
        }

        public static string IPAddress
        {
            get { return HttpContext.Current.Request.UserHostAddress; }
        }

        public static object lockObj = new object();
        public static int MsgId = 0;

        public class MessageWeb
        {
            public string Result;
        }

        /// <summary>
        /// Replies of the game server, by MsgId, as the page's process function made them.
        /// </summary>
        public static ConcurrentDictionary<int, MessageWeb> ResultListNew = new ConcurrentDictionary<int, MessageWeb>();

        /// <summary>
        /// Sends msg to the game server at url; its first reply, passed through process, is stored
        /// in ResultListNew under id. A server that cannot be reached leaves no reply.
        /// </summary>
        public static Task SendWebSocket(string id, string url, string msg, Func<string, string> process)
        {
            return Task.Run(() =>
            {
                WebSocket ws = new WebSocket(url);
                ws.OnMessage += (sender, e) =>
                {
                    ResultListNew[int.Parse(id)] = new MessageWeb { Result = process(e.Data) };
                    ws.CloseAsync();
                };
                ws.Connect();
                ws.Send(msg);
            });
        }

        /// <summary>
        /// Game modes, ordered by gType, with their names in lang when translate is set; withAll
        /// puts "All" (gType 0) first.
        /// </summary>
        private static List<(int gType, string name)> Modes(string lang, bool withAll, bool translate)
        {
            using (MySqlConnection conn = ObtainConn(_gameCfgConn))
            {
                List<(int gType, string name)> modes = conn.Query<(int, string)>(
                    "select m.gType, coalesce(l.Text, m.Name) from gamemode m left join gamemodelang l on l.Name=m.Name and l.Lang=@lang order by m.gType",
                    new { lang = translate ? lang : null }).ToList();
                if (withAll) modes.Insert(0, (0, "All"));
                return modes;
            }
        }

        /// <summary>
        /// "gType_name" of each mode.
        /// </summary>
        public static List<string> GetModeList(string lang, bool withAll, bool translate)
        {
            return Modes(lang, withAll, translate).Select(o => o.gType + "_" + o.name).ToList();
        }

        /// <summary>
        /// The name of each mode, in the order of GetModeIdList.
        /// </summary>
        public static Task<List<object>> GetModeListoo(string lang, bool withAll, bool translate)
        {
            return Task.FromResult(Modes(lang, withAll, translate).Select(o => (object)o.name).ToList());
        }

        public static Task<List<string>> GetModeIdList()
        {
            return Task.FromResult(Modes(null, false, false).Select(o => o.gType.ToString()).ToList());
        }

        /// <summary>
        /// Prefix of each mode's per-day record tables (prefix + yyyyMMdd), in gType order.
        /// </summary>
        public static async Task<List<string>> GetModeTableList()
        {
            using (MySqlConnection conn = ObtainConn(_gameCfgConn))
            {
                return (await conn.QueryAsync<string>("select TablePrefix from gamemode order by gType")).ToList();
            }
        }

        public static async Task<string> GetModeName(string lang, string name)
        {
            return await QueryFirst<string>(_gameCfgConn, "select Text from gamemodelang where Name=@name and Lang=@lang", new { name, lang }) ?? name;
        }

        /// <summary>
        /// gType of the mode with that name (data1.NowMode), or 0.
        /// </summary>
        public static Task<int> GetModeType(string nowMode)
        {
            return QueryFirst<int>(_gameCfgConn, "select gType from gamemode where Name=@nowMode", new { nowMode });
        }

        private static Task<string> SettingUrl(string name, params object[] args)
        {
            return Task.FromResult(string.Format(ConfigurationManager.AppSettings[name], args));
        }

        public static Task<string> GameUrl(string gType, string countryCode)
        {
            return SettingUrl("GameUrl", gType, countryCode);
        }

        public static Task<string> GameEnterGameUrl(string countryCode, int type)
        {
            return SettingUrl("GameEnterGameUrl", countryCode, type);
        }

        public static Task<string> GameKingDemoUrl(string countryCode)
        {
            return SettingUrl("GameKingDemoUrl", countryCode);
        }

        public static Task<string> GameKingDemoIcon(string countryCode)
        {
            return SettingUrl("GameKingDemoIcon", countryCode);
        }

        /// <summary>
        /// The servers are closed while ServersClose.txt in the site root holds "1".
        /// </summary>
        public static bool ServersIsClose(string rootPath)
        {
            string path = Path.Combine(rootPath, "ServersClose.txt");
            return File.Exists(path) && File.ReadAllText(path).Trim() == "1";
        }
    }
}
