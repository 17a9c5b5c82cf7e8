/*
 * Builds a per-user win/loss and betting report for a parent agent and one date, for action 6. It
 * reads the parent's users from agent_user in the database that Utility._gameDbConn names. For a
 * date of today or later it takes each user's live daily counters from the parent's game database,
 * and for earlier dates it takes the archived totals for that day from agent_userwl. Every user
 * under the parent produces one entry, with zeros where no figures exist, and the whole list is
 * returned as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Backstage.Core;

using System.Collections.Concurrent;
using System.Data;
 using MySql.Data.MySqlClient;
using Newtonsoft.Json;


namespace houtai
{
    public partial class Se_Report : houtai.Core.Handler.BasePageNoAuth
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
        /// date is parsed with DateTime.Parse for the branch choice and is also passed unchanged as
        /// the Day parameter of the archive query.
        /// </summary>
        public class ReceiveData21
        {
            public int action;
            public long ts;
            public string parent;
            public string date;
            
        }
        //查询佣金
        protected async void Page_Load(object sender, EventArgs e)
        {
           
            Dictionary<string, string> data = GetData();
            string dc = data["dc"];
            string x = data["x"];

            TransCfg cfg = await Utility.FindTransCfg(dc);
            if (cfg == null) return;
            string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            ReceiveData21 reve = JsonConvert.DeserializeObject<ReceiveData21>(plainText);


            bool IsExpire = DateTime.Now.Subtract(Utility.FromUnixTime(reve.ts)).TotalSeconds > 30;
            if (IsExpire)
                IsExpire = await Utility.CheckTime();

            if (IsExpire)
            {

                Response.Write(ResponseData42("9005", "Assertion(SAML) didnt pass the timestamp validation", null));
                return;
            }

            if (reve.action == 6) //佣金报表
            {
                List<object> wlReports = new List<object>();
                Agent agent = await Utility.FindAgent(reve.parent);
                // An unknown parent, or one registered under another dc, ends with an empty body.
                if (agent == null || agent.Dc != dc) return;
                string gameconn =await ServerConn(reve.parent);
                // Compared below with today's midnight to choose between live and archived
                // figures.
                DateTime searchTime = DateTime.Parse(reve.date);
                // This connection serves agent_user and agent_userwl, which are separate from the
                // per-parent game database used for live figures.
                using (MySqlConnection conn = Utility.ObtainConn(Utility._gameDbConn))
                {                 

                    // Every user whose PaDaiLi is the parent becomes one report entry.
                    string sql = "select * from agent_user where PaDaiLi=@parent";
                    DataTable dt = (await MySqlHelper.ExecuteDatasetAsync(conn, sql, new MySqlParameter("@parent", reve.parent))).Tables[0];
                    foreach (DataRow row in dt.Rows)
                    {
                        // These stay at zero when a user has no matching live or archived row, or
                        // when a column is null.
                        decimal wl = 0;
                        decimal bet = 0;
                        decimal count = 0;
                        long id = Convert.ToInt64(row["UserId"]);
                        string userAc = row["Account"].ToString();
                     
                        // Example: when today is the 10th, a date of the 10th or later reads live
                        // counters, and the 9th reads agent_userwl.
                        if (searchTime >= DateTime.Now.Date)
                        {
                            // A separate connection to the parent's game database is opened for
                            // each user in this branch.
                            string coon = await ServerConn(reve.parent);
                            using (MySqlConnection conn1 = Utility.ObtainConn(coon))
                            {
                                // id is the UserId read from agent_user, converted to long before
                                // it is placed in the query text.
                                string sql0 = string.Format("SELECT WlTodayCoin,TodayChip2,TodaySpins2 from userdata11,usercoindata WHERE usercoindata.Id={0} and usercoindata.Id=userdata11.Id",id );
                                DataTable ds0 = (await MySqlHelper.ExecuteDatasetAsync(conn1, sql0)).Tables[0];
                                if (ds0.Rows.Count > 0)
                                {
                                    // Each column is read only when it is not null, so a null
                                    // counter leaves its total at zero.
                                    if (!(ds0.Rows[0]["WlTodayCoin"] is DBNull))
                                    {
                                        wl =  Convert.ToDecimal(ds0.Rows[0]["WlTodayCoin"]);
                                    }
                                    if (!(ds0.Rows[0]["TodayChip2"] is DBNull))
                                    {
                                        bet = Convert.ToDecimal(ds0.Rows[0]["TodayChip2"]) ;
                                    }
                                    if (!(ds0.Rows[0]["TodaySpins2"] is DBNull))
                                    {
                                        count = Convert.ToInt64(ds0.Rows[0]["TodaySpins2"]) ;
                                    }                                  

                                }
                            }

                        }
                        else 
                        {
                            // Matches the archived row by user and by the request's date string
                            // exactly as sent.
                            string sql2 = "select WL,BetV,Count  from agent_userwl where UserId=@id and  Day = @day";
                            DataSet dt2 = await MySqlHelper.ExecuteDatasetAsync(conn, sql2, new MySqlParameter("@id", id), new MySqlParameter("@day", reve.date));
                            if (dt2.Tables.Count > 0 && dt2.Tables[0].Rows.Count > 0)
                            {
                                // Here the columns are converted without null checks; only a
                                // missing row falls back to zeros.
                                wl = Convert.ToDecimal(dt2.Tables[0].Rows[0]["WL"]);
                                bet = Convert.ToDecimal(dt2.Tables[0].Rows[0]["BetV"]);
                                count = Convert.ToInt64(dt2.Tables[0].Rows[0]["Count"]);

                            }
                        }
                        // gGamebet is the bet negated and gWagerscoin is win/loss plus bet.
                        // Example: wl -20 and bet 100 give gGamebet -100, gWagerscoin 80 and
                        // gWinloss -20.
                        wlReports.Add(new
                        {
                            gAcc = userAc,
                            gGamebet =-bet,
                            gWagerscoin =  wl + bet,
                            gWinloss =  wl,
                            gCount =  count
                        });
                    }
                // Written after all users are processed; a parent with no users gets status 0000
                // and an empty list.
                Response.Write(ResponseData42("0000", "", wlReports));
               }

            }
        }



        public static string ResponseData42(string status, string err_text, List<object> data)
        {

            // Shared reply with status, err_text and a data list, which is null for the 9005
            // reply.
            return JsonConvert.SerializeObject(new { status = status, err_text = err_text, data = data });
        }
    }
}
