/*
 * Handles a game launch request: dc picks a TransCfg whose AES key and IV decrypt x into a
 * ReceiveData11, and a stale ts is refused unless Utility.CheckTime returns false. For action 1
 * the player's parent agent picks the game database, whose IsWeiHu flag for the game type, with a
 * per-player IgnoreWeiHu override, chooses the reply. Both replies carry the game URL with x and
 * dc; IsWeiHu 1 adds s=1, otherwise a gamecommand row is queued first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Backstage.Core;
using Newtonsoft.Json;
using System.Web.Script.Serialization;
using Dapper;
using MySql.Data.MySqlClient;
using System.Data;

namespace houtai
{
    public partial class Tr_GetToken : houtai.Core.Handler.BasePageNoAuth
    {
        public class ReceiveData11
        {
            public int action;
            public long ts;
            public string uid;
            public string lang;
            public string gType;
            public string windowMode;
            public string lobbyURL;
            public string mute;
        }

        /// <summary>
        /// Copies each Request.Params key, which spans query string, form, cookies and server
        /// variables, into a dictionary.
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
        /// async void handler: an unknown dc ends with an empty body; a failed decrypt throws with no
        /// JSON reply.
        /// </summary>
        protected async void Page_Load(object sender, EventArgs e)
        {
            Dictionary<string, string> data = GetData();
            // Indexing the dictionary throws if the request lacks dc or x.
            string dc = data["dc"];
            string x = data["x"];

            TransCfg cfg =await Utility.FindTransCfg(dc);
            if (cfg == null) return;
            string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            ReceiveData11 obj = JsonConvert.DeserializeObject<ReceiveData11>(plainText);

            // A ts more than 30 seconds behind local server time counts as expired, e.g. a ts sent
            // 45 s ago gives 45 > 30; a ts in the future gives a negative span and passes.
            bool tsExpired = DateTime.Now.Subtract(Utility.FromUnixTime(obj.ts)).TotalSeconds > 30;
            if (tsExpired) tsExpired = await Utility.CheckTime();
            if (tsExpired)
            {
                Response.Write(ResponseData11("", "9005", "Assertion(SAML) didnt pass the timestamp validation"));
                return;
            }

            if (obj.action == 1)
            {
                int IsWeiHu = 0;
                // Default for a player not yet in agent_user; only the value "Indonesia" leads to
                // code "02", anything else to "01".
                string countryCode = "Malaysia";
                GameUser user = await Utility.FindGameUser(obj.uid,dc);
                string parent = "";
                if(user!=null)
                {
                    countryCode = user.Country;
                    parent = user.PaDaiLi;
                }
                else
                {
                    // An unknown player's parent comes from GetNewUser, and the country keeps its
                    // default.
                    Utility.NewUser newNew = Utility.GetNewUser(obj.uid, dc);
                    parent = newNew.parent;
                }
                if (countryCode == "Indonesia")
                {
                    countryCode = "02";
                }
                else
                {
                    countryCode = "01";
                }
                // With no parent nothing is written, so the response body stays empty.
                if (parent!="")
                {
                    string gameconn3 = await ServerConn(parent);
                    using (MySqlConnection conn = Utility.ObtainConn(gameconn3))
                    {
                        string sql = "select IsWeiHu from a_run where Id=@Id";
                        // gType is passed as the a_run Id; with no matching row IsWeiHu stays 0.
                        DataSet ds = await MySqlHelper.ExecuteDatasetAsync(conn, sql, new MySqlParameter("@Id", obj.gType));
                        
                        if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            IsWeiHu = Convert.ToInt32(ds.Tables[0].Rows[0]["IsWeiHu"]);
                        }
                        // A player found in agent_user can override IsWeiHu through IgnoreWeiHu in
                        // data2: true sets 0, false sets 1, and a null value or a missing row
                        // leaves it at 1.
                        if (IsWeiHu == 1)
                        {
                            if (user != null)
                            {
                                string sql2 = "select IgnoreWeiHu from data2 where Id=@Id";
                                DataSet ds3 = await MySqlHelper.ExecuteDatasetAsync(conn, sql2, new MySqlParameter("@Id", user.UserId));
                                if (ds3.Tables.Count > 0 && ds3.Tables[0].Rows.Count > 0)
                                {
                                    if (!(ds3.Tables[0].Rows[0]["IgnoreWeiHu"] is DBNull))
                                        IsWeiHu = Convert.ToBoolean(ds3.Tables[0].Rows[0]["IgnoreWeiHu"])?0:1;
                                }
                            }
                        }
                    }
                    if(IsWeiHu==1)
                    {
                        // x is escaped with Uri.EscapeDataString before being appended, while dc
                        // is appended as is.
                        Response.Write(ResponseData11(await Utility.GameUrl(obj.gType, countryCode)+ "&x=" + Uri.EscapeDataString(x) + "&dc=" + dc + "&s=1", "0000", ""));
                    }
                    else
                    {
                        Dictionary<string, string> param = new Dictionary<string, string> { { "uid", obj.uid }, { "dc", dc }, { "parent", parent } };
                        string sql = "";
                        string json = new JavaScriptSerializer().Serialize(param);
                        string ClassName = "SimpleGame.TangWomen.Tr_GetToken,SimpleGame.TangWomen";
                        // Queues a gamecommand row naming a class and carrying uid, dc and parent
                        // as JSON; ScheduleTime is set a day in the past, so it is never later
                        // than now.
                        sql = "INSERT gamecommand set ClassName = @ClassName, Param = @Param, ScheduleTime = @ScheduleTime, Status = 0";
                        using (MySqlConnection conn = Utility.ObtainConn(gameconn3))
                        {
                            conn.Execute(sql, new
                            {
                                ScheduleTime = DateTime.Now.AddDays(-1),
                                Param = json,
                                ClassName = ClassName
                            }, commandTimeout: 10000);
                        }
                        Response.Write(ResponseData11(await Utility.GameUrl(obj.gType, countryCode)+ "&x=" + Uri.EscapeDataString(x) + "&dc=" + dc, "0000", ""));
                    }
                    
                }
            }
        }
        /// <summary>
        /// Serializes path, status and err_text as one JSON object; here "0000" goes with a game
        /// URL and "9005" with a stale timestamp.
        /// </summary>
        public static string ResponseData11(string path, string status, string err_text)
        {
            var result = new
            {
                path = path,
                status = status,
                err_text = err_text
            };
            return JsonConvert.SerializeObject(result);
        }
    }
}
