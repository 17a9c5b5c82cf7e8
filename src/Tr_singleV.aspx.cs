/*
 * Looks up rows of agent_addscore2 by serial number for a parent agent. After the shared
 * decryption and 30-second timestamp check, action 9 queries the game database for rows whose
 * orderid equals the request's serialNo and whose PaAccount is the parent. It returns each match's
 * ChildAccount, AddScore, PreScore, AfterScore, time and remark. When nothing matches, it answers
 * 9015 instead of 0000.
 */
using Backstage.Core;
using houtai.Core.Entity;
using houtai.Core.Handler;
using log4net;
using MySql.Data;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace houtai
{
    public class Tr_singleV : BasePageNoAuth
    {
        private Dictionary<string, string> GetData()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            foreach (string s in Request.Params)
            {
                data[s] = Request.Params[s];
            }
            return data;
        }
        protected async void Page_Load(object sender, EventArgs e)
        {
            var data = GetData();
            var dc = data["dc"];
            var x = data["x"];
            TransCfg cfg = await Utility.FindTransCfg(dc);
            if (cfg == null) return;
            var datarsa = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            var obj55 = JsonConvert.DeserializeObject<ReceiveData55>(datarsa);
            // Same freshness rule as the sibling pages: a ts over 30 seconds old is rejected only
            // if Utility.CheckTime returns true.
            bool isHacker = ((DateTime.Now.Subtract(Utility.FromUnixTime(obj55.ts))).TotalSeconds > 30);
            if (isHacker)
                isHacker = await Utility.CheckTime();
            if (isHacker)
            {
                Response.Write(ResponseData55("9005", "Assertion(SAML) didnt pass the timestamp validation", null));
                return;
            }
            // Only action 9 is answered; other actions produce an empty response.
            if (obj55.action == 9)
            {
                List<object> data55 = new List<object>();
                Agent agent = await Utility.FindAgent(obj55.parent);
                // A missing parent, or one from another dc, ends with an empty response.
                if (agent == null || agent.Dc != dc) return;
                // Unlike the history page, this query runs on the shared Utility._gameDbConn
                // rather than a per-parent server connection.
                using (MySqlConnection conn = Utility.ObtainConn(Utility._gameDbConn)) {
                    // Both values are bound as parameters, so serialNo and parent never appear in
                    // the SQL text itself.
                    string sql = "select * from agent_addscore2 where orderid= @orderid and PaAccount=@PaAccount";
                    MySqlParameter[] ps = {
                    new MySqlParameter("@orderid",obj55.serialNo),
                    new MySqlParameter("@PaAccount",obj55.parent)
                    };
                    DataSet ds = await MySqlHelper.ExecuteDatasetAsync(conn, sql, ps);
                    // Reads the first result table directly. Every matching row is returned, not
                    // only the first.
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        foreach (DataRow row in ds.Tables[0].Rows)
                        {
                            // Time is reformatted as yyyy-MM-dd HH:mm:ss. The score columns and
                            // remark are passed through as the database typed them.
                            data55.Add(new { ChildAccount = row["ChildAccount"], AddScore = row["AddScore"], PreScore = row["PreScore"], Datetime = Convert.ToDateTime(row["Time"]).ToString("yyyy-MM-dd HH:mm:ss"), remark = row["remark"], AfterScore = row["AfterScore"] });
                        }
                    }
                }

                // No match gives 9015 Data does not exist, still with an empty data array rather
                // than null.
                if (data55.Count > 0)
                {
                    Response.Write(ResponseData55("0000", "", data55));
                }
                else
                {
                    Response.Write(ResponseData55("9015", "Data does not exist", data55));
                }
            }
        }
        public static string ResponseData55(string status, string err_text, List<object> data)
        {
            var obj = new
            {
                status = status,
                err_text = err_text,
                data = data
            };
            string rt123 = JsonConvert.SerializeObject(obj);
            return rt123;
        }

        /// <summary>
        /// serialNo is matched against the orderid column, and parent against PaAccount.
        /// </summary>
        public class ReceiveData55
        {

            public int action;
            public long ts;
            public string parent;
            public string serialNo;

        }
    }
}
