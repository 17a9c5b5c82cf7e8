/*
 * Builds the game record history of one player, or of every player under a parent, over a time
 * range read from per-day MySQL tables. After the shared decryption and 30-second timestamp check,
 * action 12 resolves the parent's game database connection and three lists from Utility: mode
 * table prefixes, mode ids and localized mode names. The code reads these three lists as parallel,
 * by position. For gtype 0 it loops over every mode and every day; otherwise it loops only over
 * the mode whose id matches gtype. Each existing day table adds one SELECT, and the pieces are
 * joined with UNION and ordered by Time descending. The resulting rows become the data array,
 * written with status 0000.
 */
using Backstage.Core;
using houtai.Core.Handler;
using log4net;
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
    public class Tr_QueryGameJsonResult : BasePageNoAuth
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
            var obj29 = JsonConvert.DeserializeObject<ReceiveData29>(datarsa);
            bool isHacker = ((DateTime.Now.Subtract(Utility.FromUnixTime(obj29.ts))).TotalSeconds > 30);
            if (isHacker)
                isHacker = await Utility.CheckTime();
            if (isHacker)
            {
                Response.Write(ResponseData29("9005", "Assertion(SAML) didnt pass the timestamp validation", null));
                return;
            }

            // Only action 12 is handled; any other action writes nothing.
            if (obj29.action == 12)
            {
                List<object> data29 = new List<object>();
                // DateTime.Parse uses the server's culture and throws on text it cannot read. Only
                // the date parts drive the table loop, while the full values bound the first and
                // last day.
                DateTime startTime = DateTime.Parse(obj29.starttime);
                DateTime endTime = DateTime.Parse(obj29.endtime);
                MySqlParameter[] ps = {
                new MySqlParameter("@StartTime",obj29.starttime),
                new MySqlParameter("@EndTime",obj29.endtime)
                };
                // These two parameters are bound to the final UNION query. When uid is empty or
                // "0", the SQL never names @OpUID, so only @OpParent filters.
                MySqlParameter[] queryPs = {
                new MySqlParameter("@OpUID",obj29.uid),
                new MySqlParameter("@OpParent",obj29.parent)
                };
                // The existence checks and the final query both run on this connection, which is
                // obtained for the parent's server.
                string gameconn3 = await ServerConn(obj29.parent);
                // Counts calendar days inclusively. A start on day D at 22:00 and an end on day
                // D+2 at 01:00 give 2 + 1 = 3 days, so tables for D, D+1 and D+2 are considered.
                // An end date before the start date gives zero or fewer days, no tables and an
                // empty result.
                int days = (int)endTime.Date.Subtract(startTime.Date).TotalDays + 1;
                List<string> modeTables = await Utility.GetModeTableList();
                List<string> modeIds = await Utility.GetModeIdList();
                Agent agent = await Utility.FindAgent(obj29.parent);
                // The parent check runs after the lookups above; a missing or foreign parent ends
                // with an empty response.
                if (agent == null || agent.Dc != dc) return;
                // Indexed by the same positions as modeTables and modeIds. A row's j value, or the
                // matched index below, picks its display name.
                List<object> modeObj = await Utility.GetModeListoo(obj29.lang, false, false);
                if (obj29.gtype == 0)//全部查询
                {
                    string sql = "";
                    // One connection is held for every existence check and for the final query.
                    using (MySqlConnection conn = Utility.ObtainConn(gameconn3))
                    {
                        // j walks the modes and i the days, so every existing table of every mode
                        // feeds the same UNION.
                        for (int j = 0; j < modeTables.Count; j++)
                        {
                            string tableM = modeTables[j];
                            string gtype = modeIds[j];
                            for (int i = 0; i < days; i++)
                            {
                                string nowSql = "";
                                // A day table's name is the mode prefix followed by that day's
                                // date in yyyyMMdd form.
                                string tableName = tableM + startTime.Date.AddDays(i).ToString("yyyyMMdd");
                                DateTime sT = startTime;
                                DateTime eT = endTime;
                                // Checks information_schema for this table in the parent's
                                // database, so days without a table are skipped rather than
                                // failing the whole query.
                                string existsSql = string.Format("select t.table_name from information_schema.TABLES t where t.TABLE_SCHEMA = '{0}' and t.TABLE_NAME = '{1}'", await Utility.GetServerDbName(obj29.parent), tableName);
                                DataSet ds = await MySqlHelper.ExecuteDatasetAsync(conn, existsSql);
                                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    // The first day is bounded by both start and end, which also
                                    // covers a one-day range. The last day is bounded only by end,
                                    // and middle days add no time filter. Each variant drops the
                                    // @OpUID condition when uid is empty or "0". The literal j
                                    // column records the mode index for the name lookup.
                                    if (i == 0)
                                    {
                                        nowSql = string.Format("select UserId,Time,TotalD,GetCoin,Bet,'{0}' as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j from {2},a_data1 where Time>='{3}' and Time<='{4}' and a_data1.Id=UserId and a_data1.OpUID=@OpUID and a_data1.OpParent=@OpParent", gtype, j, tableName, sT.ToString("yyyy-MM-dd HH:mm:ss"), eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                        if (obj29.uid == "0" || obj29.uid == "")
                                        {
                                            nowSql = string.Format("select UserId,Time,TotalD,GetCoin,Bet,'{0}' as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j from {2},a_data1 where Time>='{3}' and Time<='{4}' and a_data1.Id=UserId  and a_data1.OpParent=@OpParent", gtype, j, tableName, sT.ToString("yyyy-MM-dd HH:mm:ss"), eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                        }
                                    }
                                    else if (i == (days - 1))
                                    {
                                        nowSql = string.Format("  select   UserId,Time,TotalD,GetCoin,Bet,'{0}' as gtype, Des,Multiple ,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j  from {2},a_data1 where Time<='{3}' and a_data1.Id=UserId and  a_data1.OpUID=@OpUID and a_data1.OpParent=@OpParent", gtype, j, tableName, eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                        if (obj29.uid == "0" || obj29.uid == "")
                                        {
                                            nowSql = string.Format("  select   UserId,Time,TotalD,GetCoin,Bet,'{0}' as gtype, Des,Multiple ,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j  from {2},a_data1 where Time<='{3}' and a_data1.Id=UserId  and a_data1.OpParent=@OpParent", gtype, j, tableName, eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                        }
                                    }
                                    else
                                    {
                                        nowSql = string.Format(" select   UserId,Time,TotalD,GetCoin,Bet,'{0}' as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j from {2},a_data1 where a_data1.Id=UserId and  a_data1.OpUID=@OpUID and a_data1.OpParent=@OpParent", gtype, j, tableName);
                                        if (obj29.uid == "0" || obj29.uid == "")
                                        {
                                            nowSql = string.Format(" select   UserId,Time,TotalD,GetCoin,Bet,'{0}' as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j from {2},a_data1 where a_data1.Id=UserId and   a_data1.OpParent=@OpParent", gtype, j, tableName);
                                        }
                                    }

                                }
                                // The first non-empty piece starts the statement, and later pieces
                                // are joined with UNION, which also drops rows identical in every
                                // column.
                                if (nowSql != "")
                                {
                                    if (sql == "")
                                    {
                                        sql += nowSql;
                                    }
                                    else
                                    {
                                        sql = sql + " union " + nowSql;
                                    }
                                }
                            }
                        }
                        // The assembled SQL is logged before it runs, even when it is empty.
                        LogManager.GetLogger("JLSKxxx").Info(sql);
                        if (sql != "")
                        {
                            // Sorting applies to the union as a whole, so rows from all modes and
                            // days come back newest first.
                            sql = string.Format("select * from ({0}) as a order by a.Time desc", sql);
                            DataSet ds = await MySqlHelper.ExecuteDatasetAsync(conn, sql, queryPs);
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in ds.Tables[0].Rows)
                                {
                                    // The j literal comes back as text and is converted to an
                                    // index into modeObj to get this row's mode name.
                                    object mdname = modeObj[Convert.ToInt32(row["j"])];
                                    // For the mode named Free, Rwards takes the Type column; other
                                    // modes use Des. Bet is negated, so a stored 5 is reported as
                                    // -5.
                                    if (mdname.ToString() == "Free")
                                    {
                                        data29.Add(new { Time = Convert.ToDateTime(row["Time"]).ToString("yyyy-MM-dd HH:mm:ss"), ModeName = mdname, gtype = row["gtype"], Bet = -Convert.ToDecimal(row["Bet"]), GetCoin = row["GetCoin"], BeginV = Convert.ToDecimal(row["BeginV"]), TotalD = Convert.ToDecimal(row["TotalD"]), Rwards = row["Type"], OpUID = row["OpUID"], FreeGameNo = row["TransferId"] });
                                    }
                                    else
                                    {
                                        data29.Add(new { Time = Convert.ToDateTime(row["Time"]).ToString("yyyy-MM-dd HH:mm:ss"), ModeName = mdname, gtype = row["gtype"], Bet = -Convert.ToDecimal(row["Bet"]), GetCoin = row["GetCoin"], BeginV = Convert.ToDecimal(row["BeginV"]), TotalD = Convert.ToDecimal(row["TotalD"]), Rwards = row["Des"], OpUID = row["OpUID"], FreeGameNo = row["TransferId"] });
                                    }

                                }
                            }
                        }
                    }
                }
                else
                {
                    int gtype = obj29.gtype;
                    string sql = "";
                    // IndexOf returns -1 for a gtype not in modeIds, and indexing modeTables with
                    // -1 throws ArgumentOutOfRangeException.
                    int indexx = modeIds.IndexOf(obj29.gtype.ToString());
                    string tableM = modeTables[indexx];
                    // Every row in this branch gets this one mode name.
                    var modenam = modeObj[indexx];
                    using (MySqlConnection conn = Utility.ObtainConn(gameconn3))
                    {
                        for (int i = 0; i < days; i++)
                        {
                            string tableName = tableM + startTime.Date.AddDays(i).ToString("yyyyMMdd");
                            DateTime sT = startTime;
                            DateTime eT = endTime;
                            string existsSql = string.Format("select t.table_name from information_schema.TABLES t where t.TABLE_SCHEMA = '{0}' and t.TABLE_NAME = '{1}'", await Utility.GetServerDbName(obj29.parent), tableName);
                            DataSet ds = await MySqlHelper.ExecuteDatasetAsync(conn, existsSql);
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                // Same day rules as the all-modes branch. Here the j column
                                // carries the day index i, and the display name comes from modenam
                                // instead.
                                if (i == 0)
                                {
                                    if (obj29.uid != "0" && obj29.uid != "")
                                    {
                                        sql += string.Format("select    UserId,Time,TotalD,GetCoin,Bet,'{0}'  as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j     from {2},a_data1 where Time>='{3}' and Time<='{4}' and a_data1.Id=UserId and  a_data1.OpUID=@OpUID and a_data1.OpParent=@OpParent", (int)gtype, i, tableName, sT.ToString("yyyy-MM-dd HH:mm:ss"), eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                    }
                                    else
                                    {
                                        sql += string.Format("select    UserId,Time,TotalD,GetCoin,Bet,'{0}'  as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j     from {2},a_data1 where Time>='{3}' and Time<='{4}' and a_data1.Id=UserId  and a_data1.OpParent=@OpParent", (int)gtype, i, tableName, sT.ToString("yyyy-MM-dd HH:mm:ss"), eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                    }
                                }
                                else if (i == (days - 1))
                                {
                                    // If the first day's table was missing, sql is still empty
                                    // here, so this piece must not begin with union.
                                    if (sql == "")
                                    {
                                        if (obj29.uid != "0" && obj29.uid != "")
                                        {
                                            sql += string.Format("  select    UserId,Time,TotalD,GetCoin,Bet,'{0}'  as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j from {2},a_data1 where Time<='{3}' and a_data1.Id=UserId and  a_data1.OpUID=@OpUID and a_data1.OpParent=@OpParent", (int)gtype, i, tableName, eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                        }
                                        else
                                        {
                                            sql += string.Format("  select    UserId,Time,TotalD,GetCoin,Bet,'{0}'  as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j from {2},a_data1 where Time<='{3}' and a_data1.Id=UserId and  a_data1.OpParent=@OpParent", (int)gtype, i, tableName, eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                        }
                                    }
                                    else
                                    {
                                        if (obj29.uid != "0" && obj29.uid != "")
                                        {
                                            sql += string.Format(" union select    UserId,Time,TotalD,GetCoin,Bet,'{0}' as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j  from {2},a_data1 where Time<='{3}' and a_data1.Id=UserId and  a_data1.OpUID=@OpUID and a_data1.OpParent=@OpParent", (int)gtype, i, tableName, eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                        }
                                        else
                                        {
                                            sql += string.Format(" union select    UserId,Time,TotalD,GetCoin,Bet,'{0}' as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j  from {2},a_data1 where Time<='{3}' and a_data1.Id=UserId and a_data1.OpParent=@OpParent", (int)gtype, i, tableName, eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                        }
                                    }


                                }
                                else
                                {
                                    // Middle days follow the same rule: a leading union is added
                                    // only when an earlier day already produced a piece.
                                    if (sql == "")
                                    {
                                        if (obj29.uid != "0" && obj29.uid != "")
                                        {
                                            sql += string.Format(" select    UserId,Time,TotalD,GetCoin,Bet,'{0}' as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j  from {2},a_data1 where a_data1.Id=UserId and  a_data1.OpUID=@OpUID and a_data1.OpParent=@OpParent", (int)gtype, i, tableName);
                                        }
                                        else
                                        {
                                            sql += string.Format(" select    UserId,Time,TotalD,GetCoin,Bet,'{0}' as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j  from {2},a_data1 where a_data1.Id=UserId and  a_data1.OpParent=@OpParent", (int)gtype, i, tableName);
                                        }
                                    }
                                    else
                                    {
                                        if (obj29.uid != "0" && obj29.uid != "")
                                        {
                                            sql += string.Format(" union select    UserId,Time,TotalD,GetCoin,Bet,'{0}' as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j     from {2},a_data1 where a_data1.Id=UserId and  a_data1.OpUID=@OpUID and a_data1.OpParent=@OpParent", (int)gtype, i, tableName);
                                        }
                                        else
                                        {
                                            sql += string.Format(" union select    UserId,Time,TotalD,GetCoin,Bet,'{0}' as gtype, Des,Multiple,BeginV,OpUID,TransferId,Mode,Type,'{1}' as j     from {2},a_data1 where a_data1.Id=UserId and  a_data1.OpParent=@OpParent", (int)gtype, i, tableName);
                                        }
                                    }
                                }
                            }
                        }
                        // Logged before execution, as in the all-modes branch.
                        LogManager.GetLogger("JLSKxxx").Info(sql);
                        if (sql != "")
                        {
                            sql = string.Format("select * from ({0}) as a order by a.Time desc", sql);
                            DataSet ds = await MySqlHelper.ExecuteDatasetAsync(conn, sql, queryPs);
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                foreach (DataRow row in ds.Tables[0].Rows)
                                {
                                    // Same Free rule as above: Rwards comes from Type for Free and
                                    // from Des otherwise, and Bet is negated.
                                    if (modenam.ToString() == "Free")
                                    {
                                        data29.Add(new { Time = Convert.ToDateTime(row["Time"]).ToString("yyyy-MM-dd HH:mm:ss"), ModeName = modenam, gtype = row["gtype"], Bet = -Convert.ToDecimal(row["Bet"]), GetCoin = row["GetCoin"], BeginV = Convert.ToDecimal(row["BeginV"]), TotalD = Convert.ToDecimal(row["TotalD"]), Rwards = row["Type"], OpUID = row["OpUID"], FreeGameNo = row["TransferId"] });
                                    }
                                    else
                                    {
                                        data29.Add(new { Time = Convert.ToDateTime(row["Time"]).ToString("yyyy-MM-dd HH:mm:ss"), ModeName = modenam, gtype = row["gtype"], Bet = -Convert.ToDecimal(row["Bet"]), GetCoin = row["GetCoin"], BeginV = Convert.ToDecimal(row["BeginV"]), TotalD = Convert.ToDecimal(row["TotalD"]), Rwards = row["Des"], OpUID = row["OpUID"], FreeGameNo = row["TransferId"] });
                                    }
                                }
                            }
                        }
                    }
                }
                // Written with 0000 even when no table or row matched, leaving data empty.
                Response.Write(ResponseData29("0000", "", data29));
            }
        }
        public static string ResponseData29(string status, string err_text, List<object> data)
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
        /// starttime and endtime are date-time text for DateTime.Parse. A gtype of 0 selects every
        /// mode, and a uid that is empty or "0" means every user under parent.
        /// </summary>
        public class ReceiveData29
        {

            public int action;
            public long ts;
            public string parent;
            public string uid;
            public string starttime;
            public string endtime;
            public string lang;
            public int gtype;
        }

    }
}
