/*
 * Answers a user-info query (action 3). After the same dc lookup, AES decrypt and 30-second
 * timestamp check as Tr_GetToken, it confirms that the parent names an agent and that the player
 * in agent_user belongs to that parent. It then reads coin score, address and login times from the
 * game database chosen by the parent, and kick time and name from Utility._gameDbConn, and replies
 * with one JSON object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Backstage.Core;
using Newtonsoft.Json;
using MySql.Data.MySqlClient;
using System.Data;

namespace houtai
{
    public partial class Tr_UserInfo : houtai.Core.Handler.BasePageNoAuth
    {
        public class ReceiveData15
        {
            public int action;
            public long ts;
            public string parent;
            public string uid;
        }

        /// <summary>
        /// Same Request.Params copy as in Tr_GetToken.
        /// </summary>
        private Dictionary<string, string> GetData()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (string key in Request.Params)
            {
                dic[key] = Request.Params[key];
            }
            return dic;
        }

        /// <summary>
        /// async void handler: an exception after the first await is not caught by the page
        /// pipeline, so a missing "dc" or "x" key ends the request without a JSON reply; an unknown
        /// dc ends it with an empty body.
        /// </summary>
        protected async void Page_Load(object sender, EventArgs e)
        {
            Dictionary<string, string> data = GetData();
            string dc = data["dc"];
            string x = data["x"];
            TransCfg cfg = await Utility.FindTransCfg(dc);
            if (cfg == null) return;
            string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            ReceiveData15 obj = JsonConvert.DeserializeObject<ReceiveData15>(plainText);

            bool tsExpired = DateTime.Now.Subtract(Utility.FromUnixTime(obj.ts)).TotalSeconds > 30;
            if (tsExpired) tsExpired = await Utility.CheckTime();
            if (tsExpired)
            {
                Response.Write(ResponseData15("9005", "Assertion(SAML) didnt pass the timestamp validation", ""));
                return;
            }

            // Only action 3 gets a reply; any other action leaves the body empty.
            if (obj.action == 3)
            {
                Agent agent = await Utility.FindAgent(obj.parent);
                if (agent == null)
                {
                    Response.Write(ResponseData15("1111", "wrong parameter", ""));
                    return;
                }
                GameUser user = await Utility.FindGameUser(obj.uid,dc);
                // Both an unknown uid and a player under another parent get the same "1111" reply,
                // so callers cannot tell which check failed.
                if (user == null || user.PaDaiLi != obj.parent)
                {
                    Response.Write(ResponseData15("1111", "wrong parameter", ""));
                    return;
                }

                string country = "";
                // Score and the other reply fields keep these defaults when the game database has
                // no row for the player.
                decimal Score = new decimal();
                int state = 0;
                int stop = 0;
                string name = "";

                string coon2 = await ServerConn(obj.parent);
                using (MySqlConnection conn = Utility.ObtainConn(coon2))
                {
                    // Coin is divided by Utility.D_Coin in SQL, so uscore is already scaled, e.g.
                    // Coin 150000 with D_Coin 10000 yields 15; gamerole and usercoindata are
                    // joined on Id.
                    string sql = string.Format("SELECT LastLoginTime,DisconnectTime,Coin/{0} as Score,Address from gamerole,usercoindata WHERE gamerole.Id=usercoindata.Id and gamerole.Id=@Id", Utility.D_Coin);
                    DataSet ds = await MySqlHelper.ExecuteDatasetAsync(conn, sql, new MySqlParameter("@Id", user.UserId));
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        DataRow row = ds.Tables[0].Rows[0];
                        country = row["Address"].ToString();
                        Score = Convert.ToDecimal(row["Score"]);
                        // A missing login or disconnect time defaults to now; if both are missing
                        // the values are nearly equal and state is usually 0.
                        DateTime LastLoginTime=DateTime.Now;
                        DateTime DisconnectTime=DateTime.Now;
                        if (!(row["LastLoginTime"] is DBNull))
                        {
                             LastLoginTime = Convert.ToDateTime(row["LastLoginTime"]);
                        }
                        if (!(row["DisconnectTime"] is DBNull))
                        {
                             DisconnectTime = Convert.ToDateTime(row["DisconnectTime"]);
                        }
                        // state is 1 only when the last login is later than the last disconnect,
                        // e.g. login 10:05 after disconnect 09:40; equal times give 0.
                        if (LastLoginTime>DisconnectTime)
                        {
                            state = 1;
                        }
                        else
                        {
                            state = 0;
                        }
                    }
                }

                using (MySqlConnection conn = Utility.ObtainConn(Utility._gameDbConn))
                {
                    string kickSql = "select KickTime from gameaccount where Account=@Account";
                    // gameaccount is looked up by the request's uid as Account, not by the numeric
                    // user id.
                    DataSet ds3 = await MySqlHelper.ExecuteDatasetAsync(conn, kickSql, new MySqlParameter("@Account", obj.uid));
                    if (ds3.Tables.Count > 0 && ds3.Tables[0].Rows.Count > 0)
                    {
                        // stop is 1 only while KickTime lies in the future; a null or past
                        // KickTime gives 0.
                        if (!(ds3.Tables[0].Rows[0]["KickTime"] is DBNull) && Convert.ToDateTime(ds3.Tables[0].Rows[0]["KickTime"]) > DateTime.Now)
                        {
                            stop = 1;
                        }
                        else
                        {
                            stop = 0;
                        }
                    }
                    // Reads Name from agent_user for this uid and dc; with no row, name stays
                    // empty.
                    string sql1 = "select * from agent_user where Account=@Account and Dc=@Dc";
                    DataSet ds1 = await MySqlHelper.ExecuteDatasetAsync(conn, sql1, new MySqlParameter("@Account", obj.uid), new MySqlParameter("@Dc", dc));
                    if (ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0)
                    {
                        DataRow row = ds1.Tables[0].Rows[0];
                        name = row["Name"].ToString();

                    }
                }

                // platform is the partner's Currency from TransCfg, and account echoes the parent
                // from the request.
                Response.Write(ResponseData15("0000", "",new{
                    useraccount = obj.uid,
                    uscore = Score,
                    account = obj.parent,
                    name = name,
                    platform = cfg.Currency,
                    country = country,
                    state = state,
                    stop = stop
                }));
            }
        }
        /// <summary>
        /// Wraps data, status and err_text in one JSON object; on every error reply here data is an
        /// empty string, not null.
        /// </summary>
        public static string ResponseData15(string status,string err_text, object data)
        {
            var result = new
            {
                data = data,
                status = status,
                err_text = err_text
            };
            return JsonConvert.SerializeObject(result);
        }
    }
}
