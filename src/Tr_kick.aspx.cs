/*
 * Queues a command that acts on one user under a parent account. After the shared
 * decrypt-and-timestamp gate, action 4 checks that the agent belongs to the requesting dc. It then
 * inserts one gamecommand row whose Param JSON holds the parent, uid, dc and the IP from
 * Utility.IPAddress. It replies "0000" after the insert.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Backstage.Core;
using Dapper;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System.Web.Script.Serialization;

namespace houtai
{
    public class Tr_kick : houtai.Core.Handler.BasePageNoAuth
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
            ReceiveData17 receiveData = JsonConvert.DeserializeObject<ReceiveData17>(plainText);
            // Rejects only when ts is over 30 seconds old and Utility.CheckTime also returns true.
            bool check = DateTime.Now.Subtract(Utility.FromUnixTime(receiveData.ts)).TotalSeconds > 30;
            if(check)
               check= await Utility.CheckTime();
            if (check)
            {
                Response.Write(ResponseData17("9005", "Assertion(SAML) didnt pass the timestamp validation"));
                return;
            }
            if (receiveData.action == 4)
            {
                Agent agent = await Utility.FindAgent(receiveData.parent);
                if (agent == null || agent.Dc != dc) return;
                // Unlike the downline command, Param carries the target uid and the caller IP
                // along with parent and dc.
                Dictionary<string, string> param = new Dictionary<string, string>() { { "parent", receiveData.parent }, { "uid", receiveData.uid }, { "dc", dc }, { "IP", Utility.IPAddress } };
                string sql = "";
                string json = new JavaScriptSerializer().Serialize(param);
                string ClassName = "SimpleGame.TangWomen.Seam_OutUser,SimpleGame.TangWomen";
                sql = "INSERT gamecommand set ClassName = @ClassName, Param = @Param, ScheduleTime = @ScheduleTime, Status = 0";
                string gameconn3 = await ServerConn(receiveData.parent);
                using (MySqlConnection conn = Utility.ObtainConn(gameconn3))
                {
                    // ScheduleTime is one day before now, so the row's time is already past on
                    // insert. The call passes no transaction and a 10000-second command timeout.
                    SqlMapper.Execute(conn, sql, new
                    {
                        ScheduleTime = DateTime.Now.AddDays(-1),
                        Param = json,
                        ClassName
                    }, null, 10000);
                }
                // Reached only when Execute returned without throwing.
                Response.Write(ResponseData17("0000", ""));
            }
        }
        public static string ResponseData17(string status, string err_text)
        {
            var jsonData = new
            {
                status = status,
                err_text = err_text
            };
            return JsonConvert.SerializeObject(jsonData);
        }

        /// <summary>
        /// Only action, ts, parent and uid are read from the decrypted payload.
        /// </summary>
        public class ReceiveData17
        {
            public int action;
            public long ts;
            public string parent;
            public string uid;
        }
    }
}
