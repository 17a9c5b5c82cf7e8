/*
 * Asks the game side to remove one user from play, for action 4, by adding a command row to the
 * gamecommand table of the parent's game database. The request is decrypted with the per-dc keys
 * and checked for a timestamp within 30 seconds, and the parent agent must belong to the same dc.
 * Only then is the command written, with parent, uid, dc and the caller's IP as JSON. Status 0000
 * means the row was inserted, not that the user has already left.
 */
using System;
using System.Collections.Generic;
 using Backstage.Core;
using Dapper;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System.Web;


namespace houtai
{
    public partial class Se_kick : houtai.Core.Handler.BasePageNoAuth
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
        /// Decrypted request body; uid names the single user to remove, unlike the downline variant
        /// that takes only parent.
        /// </summary>
        public class ReceiveData17
        {
            public int action;
            public long ts;

            public string parent;
            public string uid;

        }



        protected async void Page_Load(object sender, EventArgs e)
        {
            Dictionary<string, string> data = GetData();
            string dc = data["dc"];
            string x = data["x"];

            TransCfg cfg = await Utility.FindTransCfg(dc);
            if (cfg == null) return;
            string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            ReceiveData17 reve = JsonConvert.DeserializeObject<ReceiveData17>(plainText);


            // Example: a ts 60 seconds old exceeds 30 and fails with 9005 when Utility.CheckTime()
            // returns true.
            bool IsExpire = DateTime.Now.Subtract(Utility.FromUnixTime(reve.ts)).TotalSeconds > 30;
            if (IsExpire)
                IsExpire = await Utility.CheckTime();

            if (IsExpire)
            {

                Response.Write(ResponseData17("9005", "Assertion(SAML) didnt pass the timestamp validation"));
                return;
            }


            if (reve.action == 4)
            {
                Agent agent = await Utility.FindAgent(reve.parent);
                // A missing parent or a dc mismatch stops here with an empty body, before any
                // command is queued.
                if (agent == null || agent.Dc != dc) return;
                Dictionary<string, string> myParams = new Dictionary<string, string>();
                myParams.Add("parent", reve.parent);
                myParams.Add("uid", reve.uid);
                myParams.Add("dc", dc);
                // Utility.IPAddress is recorded in the command parameters next to the user's
                // identifiers.
                myParams.Add("IP", Utility.IPAddress);
                string sql2 = "";
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                // Produces a flat JSON object with the keys parent, uid, dc and IP.
                string json = serializer.Serialize(myParams);
                // Type name stored with the command, in "Type,Assembly" form; the downline kick
                // uses a different one.
                string ClassName = "SimpleGame.TangWomen.Seam_OutUser,SimpleGame.TangWomen";

                sql2 = "INSERT gamecommand set ClassName = @ClassName, Param = @Param, ScheduleTime = @ScheduleTime, Status = 0";

                string gameconn = await ServerConn(reve.parent);
                using (MySqlConnection conn = Utility.ObtainConn(gameconn))
                {                  
                    // ScheduleTime is one day in the past and Status is 0, the same values the
                    // downline kick uses.
                    SqlMapper.Execute(conn, sql2, new { ScheduleTime = DateTime.Now.AddDays(-1), Param = json, ClassName= ClassName });
                   
                }

                Response.Write(ResponseData17("0000", ""));
              
            }


        }



        public static string ResponseData17(string status,  string err_text )
        {

            // Reply without a data member, holding only status and err_text.
            return JsonConvert.SerializeObject(new { status = status, err_text = err_text});
        }

    }
}
