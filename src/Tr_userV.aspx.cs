/*
 * Returns a player's score-change history (action 11) between starttime and endtime, after the dc
 * lookup, AES decrypt and 30-second timestamp check. The parent must be an agent of the same dc.
 * Matching agent_addscore2 rows for that parent and child are returned as a list, or code "9015"
 * with an empty list when none match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using MySql.Data.MySqlClient;
using System.Data;
using Backstage.Core;

namespace houtai
{
    public partial class Tr_userV : houtai.Core.Handler.BasePageNoAuth
    {
        public class ReceiveData61
        {
            public int action;
            public long ts;
            public string parent;
            public string uid;
            public string starttime;
            public string endtime;
        }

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
        /// async void handler: failures after an await, such as a failed decrypt, end the request
        /// without a JSON reply.
        /// </summary>
        protected async void Page_Load(object sender, EventArgs e)
        {
            // dc and x must both be present; a missing one throws in the dictionary indexer.
            Dictionary<string, string> data = GetData();
            string dc = data["dc"];
            string x = data["x"];
            TransCfg cfg = await Utility.FindTransCfg(dc);
            if (cfg == null) return;
            string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            ReceiveData61 obj = JsonConvert.DeserializeObject<ReceiveData61>(plainText);

            bool tsExpired = DateTime.Now.Subtract(Utility.FromUnixTime(obj.ts)).TotalSeconds > 30;
            if (tsExpired) tsExpired = await Utility.CheckTime();
            if (tsExpired)
            {
                Response.Write(ResponseData61("9005", "Assertion(SAML) didnt pass the timestamp validation",null));
                return;
            }

            // Any action other than 11 leaves the response empty.
            if (obj.action == 11)
            {

                List<object> list = new List<object>();

                Agent agent = await Utility.FindAgent(obj.parent);
                // An unknown parent, or one registered under another dc, ends the request with an
                // empty body, not an error JSON.
                if (agent == null || agent.Dc != dc)
                    return;

                using (MySqlConnection conn = Utility.ObtainConn(Utility._gameDbConn))
                {
                    // BETWEEN includes both bounds, so a row timestamped exactly at endtime is
                    // returned.
                    string sql = "select * from agent_addscore2 where  PaAccount=@PaAccount and ChildAccount=@ChildAccount and Time between @StartTime and @EndTime";
                    DataSet ds2 = await MySqlHelper.ExecuteDatasetAsync(conn, sql,
                        new MySqlParameter("@PaAccount", obj.parent),
                        new MySqlParameter("@ChildAccount", obj.uid),
                        new MySqlParameter("@StartTime", obj.starttime),
                        new MySqlParameter("@EndTime", obj.endtime));
                    if (ds2.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow dr in ds2.Tables[0].Rows)
                        {
                            // Each row is renamed for the reply: AddScore becomes Score, remark
                            // becomes note and orderid becomes no. Time is reformatted with a
                            // 24-hour clock and no fractional seconds.
                            list.Add(new
                            {
                                Score = dr["AddScore"],
                                preScore = dr["PreScore"],
                                Time = Convert.ToDateTime(dr["Time"]).ToString("yyyy-MM-dd HH:mm:ss"),
                                note = dr["remark"],
                                afterScore = dr["AfterScore"],
                                no = dr["orderid"],
                            });
                        }
                    }
                }

                // An empty result still sends the list, so data is [] rather than null.
                if (list.Count > 0)
                {
                    Response.Write(ResponseData61("0000", "", list));
                }
                else
                {
                    Response.Write(ResponseData61("9015", "Data does not exist", list));
                }
            }
        }
        /// <summary>
        /// Serializes status, err_text and data; the timestamp error passes null, so data is null
        /// there and a list in the other replies.
        /// </summary>
        public static string ResponseData61(string status, string err_text, List<object> data)
        {
            var result = new
            {
                status = status,
                err_text = err_text,
                data = data
            };
            return JsonConvert.SerializeObject(result);
        }
    }
}
