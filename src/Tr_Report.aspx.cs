/*
 * Builds a one-day betting summary for every user under a parent account. After the shared
 * decrypt-and-timestamp gate, action 42 lists agent_user rows for the parent from the main game
 * database. For each user it reads win/loss, bet and spin count. These come from live daily
 * counters on the parent's server when the requested date is today or later, and from the stored
 * agent_userwl row otherwise. Each user becomes one entry in the list written with status "0000".
 */
using Backstage.Core;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;

namespace houtai
{
    public class Tr_Report : houtai.Core.Handler.BasePageNoAuth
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
        protected async void Page_Load(object sender, EventArgs e)
        {
            Dictionary<string, string> data = GetData();
            string dc = data["dc"];
            string x = data["x"];
            TransCfg cfg = await Utility.FindTransCfg(dc);
            if (cfg == null) return;
            string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            ReceiveData21 receiveData = JsonConvert.DeserializeObject<ReceiveData21>(plainText);
            // Rejects only when ts is over 30 seconds old and Utility.CheckTime also returns true.
            bool check = DateTime.Now.Subtract(Utility.FromUnixTime(receiveData.ts)).TotalSeconds > 30;
            if (check)
                check = await Utility.CheckTime();
            if (check)
            {
                Response.Write(ResponseData42("9005", "Assertion(SAML) didnt pass the timestamp validation", null));
                return;
            }
            if (receiveData.action == 42)
            {
                Agent agent = await Utility.FindAgent(receiveData.parent);
                if (agent == null || agent.Dc != dc) return;
                List<Object> listdata = new List<Object>();
                string gameconn3 = await ServerConn(receiveData.parent);
                DateTime searchTime = DateTime.Parse(receiveData.date);
                using (MySqlConnection conn = Utility.ObtainConn(Utility._gameDbConn))
                {
                    string sql3 = "select * from agent_user where PaDaiLi=@Parent";
                    // Users come from Utility._gameDbConn, not from the parent's server; Tables[0]
                    // assumes the query always returns a table, even an empty one.
                    DataTable dt3 = (await MySqlHelper.ExecuteDatasetAsync(conn, sql3, new MySqlParameter("@Parent", receiveData.parent))).Tables[0];
                    foreach (DataRow row in dt3.Rows)
                    {
                        // The three totals start at zero, so a user with no data row, or with null
                        // columns, is still listed with zeros.
                        decimal wl = 0;
                        decimal bet = 0;
                        decimal count = 0;
                        long UserId = Convert.ToInt64(row["UserId"]);
                        string Account = row["Account"].ToString();
                        // A date of today or later reads the live counters; earlier dates read the
                        // stored daily row. Because DateTime.Parse keeps any time part, a date
                        // later today also counts as today.
                        if (searchTime >= DateTime.Now.Date)
                        {
                            // A new connection to the parent's server is opened for each user on
                            // this path.
                            string coon = await ServerConn(receiveData.parent);
                            using (MySqlConnection conn2 = Utility.ObtainConn(coon))
                            {
                                string sql = string.Format("SELECT WlTodayCoin,TodayChip2,TodaySpins2 from userdata11,usercoindata WHERE usercoindata.Id={0} and usercoindata.Id=userdata11.Id", UserId);
                                DataTable ds = (await MySqlHelper.ExecuteDatasetAsync(conn2, sql)).Tables[0];
                                if (ds.Rows.Count > 0)
                                {
                                    if (!(ds.Rows[0]["WlTodayCoin"] is System.DBNull))
                                    {
                                        wl = Convert.ToDecimal(ds.Rows[0]["WlTodayCoin"]);
                                    }
                                    if (!(ds.Rows[0]["TodayChip2"] is System.DBNull))
                                    {
                                        bet = Convert.ToDecimal(ds.Rows[0]["TodayChip2"]);
                                    }
                                    if (!(ds.Rows[0]["TodaySpins2"] is System.DBNull))
                                    {
                                        count = Convert.ToInt64(ds.Rows[0]["TodaySpins2"]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Matches the stored row by UserId and the raw date string bound as
                            // @Day, so the string's format must match how Day is stored.
                            string sql2 = string.Format("select WL,BetV,Count  from agent_userwl where UserId='{0}' and  Day = @Day", UserId);
                            DataSet ds2 = await MySqlHelper.ExecuteDatasetAsync(conn, sql2, new MySqlParameter("@Day", receiveData.date));

                            if (ds2.Tables.Count > 0 && ds2.Tables[0].Rows.Count > 0)
                            {
                                wl = Convert.ToDecimal(ds2.Tables[0].Rows[0]["WL"]);
                                bet = Convert.ToDecimal(ds2.Tables[0].Rows[0]["BetV"]);
                                count = Convert.ToInt64(ds2.Tables[0].Rows[0]["Count"]);
                            }
                        }
                        // ValidBet negates bet and TotalBet adds wl and bet: bet -200 and wl 50
                        // give ValidBet 200 and TotalBet -150.
                        listdata.Add(new
                        {
                            Account = Account,
                            ValidBet = -bet,
                            TotalBet = wl + bet,
                            WL = wl,
                            GameCount = count
                        });
                    }
                }
                Response.Write(ResponseData42("0000", "", listdata));
            }
        }
        /// <summary>
        /// Serializes the status, error text and per-user list as one JSON object; data is null on
        /// rejection.
        /// </summary>
        public static string ResponseData42(string status, string err_text, List<Object> data)
        {
            var jsonData = new
            {
                status = status,
                err_text = err_text,
                data = data
            };
            return JsonConvert.SerializeObject(jsonData);
        }

        public class ReceiveData21
        {
            public int action;
            public long ts;
            public string parent;
            public string date;
        }
    }
}
