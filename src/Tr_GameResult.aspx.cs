/*
 * Answers an encrypted partner request for per-player game records between two times under one
 * parent account. The request carries a config key dc and an encrypted payload x, which is
 * decrypted with that config's AES key and IV, parsed into ReceiveData29 and rejected if its
 * timestamp fails the age check. For action 13 the handler builds one UNION query over per-day
 * tables: one table per mode and calendar day when gTypes is 0, or only the requested mode's
 * tables otherwise. Tables absent from the parent's server database are skipped. The merged rows,
 * newest first, are mapped to result objects and written through ResponseData29 with status
 * "0000".
 */
using System;
using System.Collections.Generic;
using Backstage.Core;
using MySql.Data.MySqlClient;
using System.Web.UI;
using Newtonsoft.Json;
using System.Data;
using log4net;

namespace houtai
{
  public class Tr_GameResult : houtai.Core.Handler.BasePageNoAuth
    {
        /// <summary>
        /// Flattens Request.Params (query string, form, cookies and server variables) into a
        /// dictionary; a key seen again overwrites the earlier value, and reading a key that was
        /// not sent, such as dc or x below, throws KeyNotFoundException.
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
        /// Writes JSON only in three cases: a stale timestamp, or action 13 with a known agent
        /// whose Dc matches. An unknown dc, any other action or a mismatched agent ends the request
        /// with an empty body.
        /// </summary>
        protected async void Page_Load(object sender, EventArgs e)
        {
            Dictionary<string, string> data = GetData();
            string dc = data["dc"];
            string x = data["x"];
            // dc selects the transfer config; without one there is no key to decrypt x, so the
            // request stops silently.
            TransCfg cfg = await Utility.FindTransCfg(dc);
            if (cfg == null) return;
            string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            ReceiveData29 receiveData = JsonConvert.DeserializeObject<ReceiveData29>(plainText);
            // check starts true only when ts is more than 30 seconds before local now, for example
            // 45 seconds old gives 45 > 30; the request is then rejected only if Utility.CheckTime
            // also returns true, so a recent timestamp never consults CheckTime.
            bool check = DateTime.Now.Subtract(Utility.FromUnixTime(receiveData.ts)).TotalSeconds > 30;
            if (check)
                check = await Utility.CheckTime();
            if (check)
            {
                Response.Write(ResponseData29("9005", "Assertion(SAML) didnt pass the timestamp validation", null));
                return;
            }
            if (receiveData.action == 13)
            {
                List<Object> listdata = new List<Object>();
                // SeqNo and PlayerIp are never assigned again, so every returned record carries
                // empty strings for these two fields.
                string SeqNo = "";
                string PlayerIp = "";
                // The parsed times only drive the day count and the first and last day bounds; the
                // raw strings go into the parameters below.
                DateTime startTime = DateTime.Parse(receiveData.starttime);
                DateTime endTime = DateTime.Parse(receiveData.endtime);
                MySqlParameter[] parameters = {
                                new MySqlParameter("@StartTime",  receiveData.starttime),
                                new MySqlParameter("@EndTime",  receiveData.endtime)
                };
                // Connection string for the parent's game server; both branches open their
                // connection from it.
                string gameconn3 = await ServerConn(receiveData.parent);
                // Counts calendar days touched, inclusive of both ends: a start at 23:00 on one
                // day and an end at 01:00 two days later gives 2 + 1 = 3 daily tables per mode,
                // whatever the hours are.
                int days = (int)endTime.Date.Subtract(startTime.Date).TotalDays + 1;
                List<string> modeTables = await Utility.GetModeTableList();
                List<string> modeIds = await Utility.GetModeIdList();
                // The agent must exist and belong to the same dc as the request; otherwise nothing
                // is written.
                Agent agent = await Utility.FindAgent(receiveData.parent);
                if (agent == null || agent.Dc != dc) return;
                // gTypes 0 means all modes; any other value names a single mode id looked up in
                // modeIds.
                if (receiveData.gTypes == 0)
                {
                    string sql = "";
                    using (MySqlConnection conn = Utility.ObtainConn(gameconn3))
                    {
                        // modeTables and modeIds are read in step by index j, so the two lists
                        // must hold the same modes in the same order.
                        for (int j = 0; j < modeTables.Count; j++)
                        {

                            string tableM = modeTables[j];
                            string gtype = modeIds[j];
                            for (int i = 0; i < days; i++)
                            {
                                string nowSql = "";
                                // Daily table name is the mode's table prefix followed by the day
                                // as yyyyMMdd, counting from the start date.
                                string tableName = tableM + startTime.Date.AddDays(i).ToString("yyyyMMdd");
                                DateTime sT = startTime;
                                DateTime eT = endTime;
                                string existsSql = "select t.table_name from information_schema.TABLES t where t.TABLE_SCHEMA = @Schema and t.TABLE_NAME = @TableName";
                                // Checks information_schema in the schema returned for the parent,
                                // so days or modes with no table yet contribute nothing instead of
                                // failing the whole UNION.
                                DataSet existsDs = await MySqlHelper.ExecuteDatasetAsync(conn, existsSql, new MySqlParameter("@Schema", await Utility.GetServerDbName(receiveData.parent)), new MySqlParameter("@TableName", tableName));
                                if (existsDs.Tables.Count > 0 && existsDs.Tables[0].Rows.Count > 0)
                                {
                                    // The first day filters on both bounds, which also covers a
                                    // one-day range; the last day needs only the upper bound, and
                                    // middle days take every row. With 3 days: day 0 gets Time
                                    // between start and end, day 2 gets Time up to end, day 1 gets
                                    // no time filter. Each fragment joins a_data1 so only users
                                    // whose OpParent is the requested parent remain.
                                    if (i == 0)
                                    {
                                        nowSql = string.Format("select UserId,Time,TotalD,GetCoin,Bet,'{0}' as ModeName, Des,Multiple,BeginV,Mode,Type from {1},a_data1 where Time>='{2}' and Time<='{3}' and a_data1.Id=UserId and a_data1.OpParent=@Parent", gtype, tableName, sT.ToString("yyyy-MM-dd HH:mm:ss"), eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                    }
                                    else if (i == days - 1)
                                    {
                                        nowSql = string.Format("  select   UserId,Time,TotalD,GetCoin,Bet,'{0}' as ModeName, Des,Multiple ,BeginV,Mode,Type  from {1},a_data1 where Time<='{2}' and a_data1.Id=UserId and a_data1.OpParent=@Parent", gtype, tableName, eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                    }
                                    else
                                    {
                                        nowSql = string.Format(" select   UserId,Time,TotalD,GetCoin,Bet,'{0}' as ModeName, Des,Multiple,BeginV,Mode,Type   from {1},a_data1 where a_data1.Id=UserId and a_data1.OpParent=@Parent", gtype, tableName);
                                    }
                                }
                                // Fragments are chained with UNION, which also drops rows that are
                                // exact duplicates across tables.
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
                        // The assembled query is logged before it runs, including when it is
                        // empty.
                        LogManager.GetLogger("JLSK").Info(sql);
                        // An empty query means no matching table existed, and the reply is then an
                        // empty list with status "0000".
                        if (sql != "")
                        {
                            // Wrapping the union lets one ORDER BY sort rows from all tables by
                            // Time, newest first.
                            sql = string.Format("select * from ({0}) as a order by a.Time desc", sql);
                            // @Parent is the only parameter bound here; it fills the OpParent
                            // filter in every fragment.
                            DataSet ds = await MySqlHelper.ExecuteDatasetAsync(conn, sql, new MySqlParameter("@Parent", receiveData.parent));
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {

                                foreach (DataRow row in ds.Tables[0].Rows)
                                {
                                    // BetAmount is the negated Bet column, and WinLoss is the
                                    // after-credit minus the before-credit: BeginV 100 and TotalD
                                    // 130 give WinLoss 30, Beforecredit 100 and Aftercredit 130.
                                    listdata.Add(new
                                    {
                                        GameAccount = row["UserId"],
                                        GameType =  row["ModeName"],
                                        GameDate = row["Time"],
                                        SeqNo = SeqNo,
                                        BetAmount = -Convert.ToDecimal(row["Bet"]),
                                        WinAmount = row["GetCoin"],
                                        WinLoss = Convert.ToDecimal(row["TotalD"]) - Convert.ToDecimal(row["BeginV"]),
                                        Beforecredit = Convert.ToDecimal(row["BeginV"]),
                                        Aftercredit = Convert.ToDecimal(row["TotalD"]),
                                        PlayerIp = PlayerIp,
                                        ResultDetail = row["Des"]
                                    });

                                }
                            }
                        }

                    }
                }
                else
                {
                    // In this branch the ModeName column carries the requested numeric gTypes
                    // instead of an entry from modeIds.
                    int modeName = receiveData.gTypes;
                    string sql = "";
                    // Finds the mode's table prefix at the position where its id, as a string,
                    // sits in modeIds.
                    string tableM = modeTables[modeIds.IndexOf(receiveData.gTypes.ToString())];
                    using (MySqlConnection conn = Utility.ObtainConn(gameconn3))
                    {
                        for (int i = 0; i < days; i++)
                        {
                            string tableName = tableM + startTime.Date.AddDays(i).ToString("yyyyMMdd");
                            DateTime sT = startTime;
                            DateTime eT = endTime;
                            string existsSql = "select t.table_name from information_schema.TABLES t where t.TABLE_SCHEMA = @Schema and t.TABLE_NAME = @TableName";
                            DataSet existsDs = await MySqlHelper.ExecuteDatasetAsync(conn, existsSql, new MySqlParameter("@Schema", await Utility.GetServerDbName(receiveData.parent)), new MySqlParameter("@TableName", tableName));
                            if (existsDs.Tables.Count > 0 && existsDs.Tables[0].Rows.Count > 0)
                            {
                                // Same day bounds as the all-modes branch. The first-day fragment
                                // needs no separator because sql is still empty when i is 0.
                                if (i == 0)
                                {
                                    sql += string.Format("select    UserId,Time,TotalD,GetCoin,Bet,'{0}'  as ModeName, Des,Multiple,BeginV,Mode,Type    from {1},a_data1 where Time>='{2}' and Time<='{3}' and a_data1.Id=UserId and a_data1.OpParent=@Parent", modeName, tableName, sT.ToString("yyyy-MM-dd HH:mm:ss"), eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                else if (i == days - 1)
                                {
                                    // A later day may be the first existing table, so the " union
                                    // " prefix is added only when sql already holds a fragment.
                                    if (sql == "")
                                    {
                                        sql += string.Format("  select    UserId,Time,TotalD,GetCoin,Bet,'{0}'  as ModeName, Des,Multiple,BeginV,Mode,Type    from {1},a_data1 where Time<='{2}' and a_data1.Id=UserId and a_data1.OpParent=@Parent", modeName, tableName, eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                    }
                                    else
                                    {
                                        sql += string.Format(" union select    UserId,Time,TotalD,GetCoin,Bet,'{0}' as ModeName, Des,Multiple,BeginV,Mode,Type    from {1},a_data1 where Time<='{2}' and a_data1.Id=UserId and a_data1.OpParent=@Parent", modeName, tableName, eT.ToString("yyyy-MM-dd HH:mm:ss"));
                                    }
                                }
                                else
                                {
                                    if (sql == "")
                                    {
                                        sql += string.Format(" select    UserId,Time,TotalD,GetCoin,Bet,'{0}' as ModeName, Des,Multiple,BeginV,Mode,Type    from {1},a_data1 where a_data1.Id=UserId and a_data1.OpParent=@Parent", modeName, tableName);
                                    }
                                    else
                                    {
                                        sql += string.Format(" union select    UserId,Time,TotalD,GetCoin,Bet,'{0}' as ModeName, Des,Multiple,BeginV,Mode,Type    from {1},a_data1 where a_data1.Id=UserId and a_data1.OpParent=@Parent", modeName, tableName);
                                    }
                                }
                            }
                        }
                        LogManager.GetLogger("JLSK").Info(sql);
                        // Runs the sorted union against the same connection that the existence
                        // checks used.
                        if (sql != "")
                        {
                            sql = string.Format("select * from ({0}) as a order by a.Time desc", sql);
                            DataSet ds = await MySqlHelper.ExecuteDatasetAsync(conn, sql, new MySqlParameter("@Parent", receiveData.parent));
                            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {

                                foreach (DataRow row in ds.Tables[0].Rows)
                                {
                                    listdata.Add(new
                                    {
                                        GameAccount = row["UserId"],
                                        GameType = row["ModeName"],
                                        GameDate = row["Time"],
                                        SeqNo = SeqNo,
                                        BetAmount = -Convert.ToDecimal(row["Bet"]),
                                        WinAmount = row["GetCoin"],
                                        WinLoss = Convert.ToDecimal(row["TotalD"]) - Convert.ToDecimal(row["BeginV"]),
                                        Beforecredit = Convert.ToDecimal(row["BeginV"]),
                                        Aftercredit = Convert.ToDecimal(row["TotalD"]),
                                        PlayerIp = PlayerIp,
                                        ResultDetail = row["Des"]
                                    });

                                }
                            }
                        }
                    }
                }
                // Written for every accepted action 13 request, with an empty list when no rows
                // matched.
                Response.Write(ResponseData29("0000", "", listdata));
            }
        }
        /// <summary>
        /// Serializes the status, error text and data list as one JSON object; data is null on the
        /// timestamp rejection.
        /// </summary>
        public static string ResponseData29(string status, string err_text, List<Object> data)
        {
            var jsonData = new
            {
                status = status,
                err_text = err_text,
                data = data
            };
            return JsonConvert.SerializeObject(jsonData);
        }

        /// <summary>
        /// Field names match the JSON keys in the decrypted payload; starttime and endtime must be
        /// parseable by DateTime.Parse.
        /// </summary>
        public class ReceiveData29
        {
            public int action;
            public long ts;
            public string parent;
            public string starttime;
            public string endtime;
            public int gTypes;
        }
    }
}
