/*
 * Reports whether one operator user is currently in a game. The request is decrypted with the
 * per-dc TransCfg and checked against the 30-second timestamp window, then the parent agent is
 * checked against dc for action 8. The user's row is then read from the game database chosen by
 * ServerConn for that parent. An online user gets status 0000 with the current mode's game type,
 * last IP, last login time and coin balance. A user who is offline or has a null Online flag gets
 * status 7505.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MySql.Data.MySqlClient;
using Backstage.Core;
using Newtonsoft.Json;
using houtai.Core.Handler;
using Backstage.Core;
 using System.Security.Cryptography;
using System.Data;
namespace houtai
{
    public partial class Se_InGame : BasePageNoAuth
    {
        Dictionary<string, string> GetData()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            foreach (string key in Request.Params)
            {
                data[key] = Request.Params[key];
            }

            return data;
        }

        /// <summary>
        /// Decrypted request body: action must be 8, and uid and parent identify the user on the
        /// operator's side.
        /// </summary>
        public class ReceiveData52
        {
            public int action;
            public long ts;
            public string parent;
            public string uid;
        }

       //用户是否在游戏中
        protected async void Page_Load(object sender, EventArgs e)
        {
            Dictionary<string, string> data = GetData();
            string dc = data["dc"];
            string x = data["x"];

            TransCfg cfg = await Utility.FindTransCfg(dc);
            if (cfg == null) return;
            string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            ReceiveData52 reve = JsonConvert.DeserializeObject<ReceiveData52>(plainText);

            bool IsExpire = DateTime.Now.Subtract(Utility.FromUnixTime(reve.ts)).TotalSeconds > 30;
            // A stale timestamp only fails the request when Utility.CheckTime() also returns true.
            if (IsExpire)
                IsExpire = await Utility.CheckTime();
            if (IsExpire)
            {

                Response.Write(ResponseData52("9005", "Assertion(SAML) didnt pass the timestamp validation", null));
                return;
            }

          
            if (reve.action == 8) //查询游戏数据
            {
               
                Agent agent = await Utility.FindAgent(reve.parent);
                // An unknown parent or one registered under a different dc ends the request with
                // an empty body.
                if (agent == null || agent.Dc != dc) return;
                // The connection string comes from ServerConn for this parent, so the query runs
                // against that parent's game database and not a shared one.
                string gameconn = await ServerConn( reve.parent);
                using (MySqlConnection conn = Utility.ObtainConn(gameconn))
                {
                   
                    // a_data1 maps the operator's uid and parent to the internal Id used by data1;
                    // NowMode, LastLoginTime, LastIp, Coin and Online come from that join.
                    string sql = "SELECT data1.NowMode,LastLoginTime,LastIp,Coin,data1.Online from a_data1,data1 WHERE  data1.Id=a_data1.Id and  a_data1.OpUID=@uid and a_data1.OpParent=@parent";
                    DataTableCollection ds = (await MySqlHelper.ExecuteDatasetAsync(conn, sql, new MySqlParameter("@uid", reve.uid), new MySqlParameter("@parent", reve.parent))).Tables;
                   
                    // When no row matches, nothing is written, so an unknown user gets an empty
                    // body rather than 7505.
                    if (ds.Count > 0 && ds[0].Rows.Count > 0)
                    {
                       
                        // Only the first matching row is used when the uid and parent pair has
                        // more than one.
                        System.Data.DataRow row = ds[0].Rows[0];
                         // A null Online column is reported the same way as an offline user.
                         if (row["Online"] is DBNull )
                        {
                            Response.Write(ResponseData52("7505", "User is not playing", null));
                            return;
                        }
                        if (Convert.ToBoolean(row["Online"]))
                        {
                            // gType is the game type that Utility.GetModeType gives for the stored
                            // NowMode. The login time is formatted as yyyy-MM-dd HH:mm:ss, and IP
                            // and coin are passed through as the database returned them.
                            Response.Write(ResponseData52("0000", "", new { gType= await Utility.GetModeType(row["NowMode"].ToString()), gIp = row["LastIp"], gLogintime = Convert.ToDateTime(row["LastLoginTime"]).ToString("yyyy-MM-dd HH:mm:ss"), gCash = row["Coin"] }));
                        }
                        else
                        {
                            Response.Write(ResponseData52("7505", "User is not playing", null));
                        }                       
                       
                    }        
             
                 
             }

              
            }
             
        }



        public static string ResponseData52(string status, string err_text, object data)
        {

            // Unlike the list endpoints, data is a single object here, or null for 7505 and 9005
            // replies.
            return JsonConvert.SerializeObject(new { status = status, err_text = err_text, data = data });
        }
    }
}
