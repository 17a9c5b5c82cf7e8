/*
 * Lists a parent agent's users who are online and hold a positive coin balance, for action 13.
 * After decryption with the per-dc keys, the 30-second timestamp check and the agent and dc match,
 * it queries the parent's game database. Each returned row whose Online flag is set becomes an
 * entry with the operator user id and coin balance. Rows with a null or false Online value are
 * skipped, and the reply is always status 0000 with a list, which may be empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using MySql.Data.MySqlClient;
using Backstage.Core;
 using System.Security.Cryptography;
using Newtonsoft.Json;
using houtai.Core.Handler;
using Backstage.Core;
using System.Data;
namespace houtai
{
    public partial class Tr_OnlineUsers : BasePageNoAuth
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
        /// Decrypted request body; only action, ts and parent are used.
        /// </summary>
        public class ReceiveData61
        {
            public int action;
            public long ts;

            public string parent;          
        }



        //查询在线用户
        protected async void Page_Load(object sender, EventArgs e)
        {
            Dictionary<string, string> data = GetData();
            string dc = data["dc"];
            string x = data["x"];
            TransCfg cfg = await Utility.FindTransCfg(dc);
            if (cfg == null) return;
            string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            ReceiveData61 reve = JsonConvert.DeserializeObject<ReceiveData61>(plainText);

            // A ts more than 30 seconds old fails only when Utility.CheckTime() also returns true.
            bool IsExpire = DateTime.Now.Subtract(Utility.FromUnixTime(reve.ts)).TotalSeconds > 30;
            if (IsExpire)
                IsExpire = await Utility.CheckTime();
            if (IsExpire)
            {

                Response.Write(ResponseData61("9005", "Assertion(SAML) didnt pass the timestamp validation", null));

                return ;
            }


            
            if (reve.action == 13) //查询在线用户
            {
                // Collects one entry for each user that passes the online check.
                List<object> data13 = new List<object>();
                Agent agent = await Utility.FindAgent(reve.parent);
                // An unknown parent or a dc mismatch ends with an empty body.
                if (agent == null || agent.Dc != dc) return;
                string coon = await ServerConn(reve.parent);
                using (MySqlConnection conn = Utility.ObtainConn(coon))
                {
                    // The Coin>0 condition means an online user with zero coins is never listed.
                    string sql = "SELECT a_data1.OpUID,data1.Online,Coin from data1,a_data1 WHERE data1.Id=a_data1.Id and Coin>0 and a_data1.OpParent=@parent";
                    DataTableCollection ds = (await MySqlHelper.ExecuteDatasetAsync(conn, sql, new MySqlParameter("@parent", reve.parent))).Tables;                  
                    if (ds.Count > 0 && ds[0].Rows.Count > 0)
                    {
                        foreach (System.Data.DataRow row in ds[0].Rows)
                        {
                            // A null Online value counts as offline and is skipped.
                            if (row["Online"] is DBNull)
                            {
                                continue;
                            }
                            if (Convert.ToBoolean(row["Online"]))
                            {
                                // gOpuid is the operator-side uid from a_data1, not the internal
                                // Id.
                                data13.Add(new { gOpuid = row["OpUID"], gCash = row["Coin"] });
                            }
                            else
                            {
                                continue;
                            }
                        }
                      
                    }
                    // Written even when no rows match, giving status 0000 with an empty list.
                    Response.Write(ResponseData61("0000", "", data13));
                }

            }
        }



        public static string ResponseData61(string status, string err_text, List<object> data)
        {

            // Shared reply shape whose data member is null for the 9005 reply.
            return JsonConvert.SerializeObject(new { status = status, err_text = err_text, data = data });
        }

    }
}
