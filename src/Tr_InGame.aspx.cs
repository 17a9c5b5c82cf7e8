/*
 * Reports whether one player under a parent account is currently in a game. It shares the
 * decrypt-and-timestamp gate of the other transfer pages and handles only action 7. For that
 * action it reads the player's record from the parent's server database by uid and parent. It
 * replies with the current mode type, last IP, login time and coin balance, or with "7505" when
 * the online flag is null or false.
 */
using Backstage.Core;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace houtai
{
    public class Tr_InGame : houtai.Core.Handler.BasePageNoAuth
    {
        /// <summary>
        /// Copies every request parameter into a dictionary; repeated keys keep the last value.
        /// </summary>
        private Dictionary<string, string> GetData()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            foreach (string key in Request.Params)
            {
                data[key] = Request.Params[key];

            }
            return data;
        }
        /// <summary>
        /// Produces no output for an unknown dc, any action other than 7, an agent from another dc,
        /// or a uid with no matching row.
        /// </summary>
        protected async void Page_Load(object sender, EventArgs e)
        {
            Dictionary<string, string> data = GetData();
            string dc = data["dc"];
            string x = data["x"];
            TransCfg cfg = await Utility.FindTransCfg(dc);
            if (cfg == null) return;
            string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            ReceiveData52 receiveData = JsonConvert.DeserializeObject<ReceiveData52>(plainText);
            // The request is refused only if ts is over 30 seconds old and Utility.CheckTime also
            // returns true.
            bool check = DateTime.Now.Subtract(Utility.FromUnixTime(receiveData.ts)).TotalSeconds > 30;
            if (check)
                check = await Utility.CheckTime();
            if (check)
            {
                Response.Write(ResponseData52("9005", "Assertion(SAML) didnt pass the timestamp validation", null));
                return;
            }
            if (receiveData.action == 7)
            {
                List<object> Listdata = new List<object>();
                Agent agent = await Utility.FindAgent(receiveData.parent);
                if (agent == null || agent.Dc != dc) return;
                string coon = await ServerConn(receiveData.parent);
                using (MySqlConnection conn = Utility.ObtainConn(coon))
                {
                    // Joins a_data1 and data1 on Id and matches both OpUID and OpParent, so a uid
                    // is only found under its own parent.
                    string sql = "SELECT data1.NowMode,LastLoginTime,LastIp,Coin,data1.Online from a_data1,data1 WHERE a_data1.Id=data1.Id  and  a_data1.OpUID=@Uid and a_data1.OpParent=@Parent";
                    DataTableCollection ds = (await MySqlHelper.ExecuteDatasetAsync(conn, sql, new MySqlParameter("@Uid", receiveData.uid), new MySqlParameter("@Parent", receiveData.parent))).Tables;

                    if (ds.Count > 0 && ds[0].Rows.Count > 0)
                    {

                        // Only the first matching row is read.
                        DataRow row = ds[0].Rows[0];

                        // A null Online value is reported the same way as false.
                        if (row["Online"] is System.DBNull)
                        {
                            Response.Write(ResponseData52("7505", "User is not playing", null));
                            return;
                        }
                        if (Convert.ToBoolean(row["Online"]))
                        {
                            // gType is the mode type that Utility.GetModeType returns for the
                            // stored NowMode, and logintime is reformatted as yyyy-MM-dd HH:mm:ss.
                            Response.Write(ResponseData52("0000", "", new
                            {
                                gType = await Utility.GetModeType(row["NowMode"].ToString()),
                                userIp = row["LastIp"],
                                logintime = Convert.ToDateTime(row["LastLoginTime"]).ToString("yyyy-MM-dd HH:mm:ss"),
                                balance = row["Coin"]
                            }));
                            return;
                        }
                        else
                        {
                            Response.Write(ResponseData52("7505", "User is not playing", null));
                            return;
                        }

                    }
                }

            }
        }
        /// <summary>
        /// Takes data as object so it can carry either the player object or null.
        /// </summary>
        public static string ResponseData52(string status, string err_text, object data)
        {
            var jsonData = new
            {
                status = status,
                err_text = err_text,
                data = data
            };
            return JsonConvert.SerializeObject(jsonData);
        }

        public class ReceiveData52
        {
            public int action;
            public long ts;
            public string parent;
            public string uid;
        }
    }
}
