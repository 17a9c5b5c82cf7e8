/*
 * Returns a game launch URL for one user, for action 5, after queuing a login command on the game
 * side. It decrypts and time-checks the request and checks the parent against dc. It then picks a
 * region code from the user's or agent's country and reads the game's IsWeiHu flag from a_run,
 * which a per-user IgnoreWeiHu setting can clear. A login command carrying uid, balance, IsWeiHu,
 * dc and IP is inserted into gamecommand. The reply URL has the original x and dc appended, plus
 * "&s=1" when IsWeiHu is still 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Dapper;
using MySql.Data.MySqlClient;
using Backstage.Core;
using Newtonsoft.Json;
using houtai.Core.Handler;
using Backstage.Core;
 using System.Security.Cryptography;

namespace houtai
{
    public partial class Se_token : houtai.Core.Handler.BasePageNoAuth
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
        // 接受数据
        public class ReceiveData21
        {
            /// <summary>
            /// gType is used both as the a_run Id and as the game argument to Utility.GameUrl, and
            /// balance is forwarded in the login command.
            /// </summary>
            public int action;
            public long ts;

            public string parent;

            public string uid;
            public decimal balance;
            public string lang;
            public string gType;
            public string windowMode;
             public string lobbyURL;
             public string mute;
        }

        /// <summary>
        /// A System.Timers.Timer with four untyped slots for caller state; Theout expects Tag1 to
        /// hold a boxed int.
        /// </summary>
        public class MyTimer : System.Timers.Timer
        {
            private object tag1;
            public object Tag1
            {
                get { return tag1; }
                set { tag1 = value; }
            }
            private object tag2;
            public object Tag2
            {
                get { return tag2; }
                set { tag2 = value; }
            }
            private object tag3;
            public object Tag3
            {
                get { return tag3; }
                set { tag3 = value; }
            }
            private object tag4;
            public object Tag4
            {
                get { return tag4; }
                set { tag4 = value; }
            }

        }




        //游戏URL获取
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
               
                Response.Write(ResponseData21( "", "9005", "Assertion(SAML) didnt pass the timestamp validation"));
          
                return ;
            }


            if (reve.action == 5) //游戏token
            {
                // An unknown parent, or one under another dc, stops the request with an empty
                // body.
                Backstage.Core.Agent parentAgent = await Utility.FindAgent(reve.parent);
                if (parentAgent == null || parentAgent.Dc != dc) return;
                //使用服务端
                string gameconn = await ServerConn(reve.parent);
                int IsWeiHu = 0;
                //查询
                string countryCode = "Malaysia";           
                // The user's own country takes priority; the parent agent's country is used only
                // when no user exists for this uid and dc.
                GameUser user = await Utility.FindGameUser(reve.uid,dc);
                if (user != null)
                {    countryCode = user.Country;
                  
                }
                else
                {
                     Backstage.Core.Agent agent = await Utility.FindAgent(reve.parent);
                        if(agent!=null)
                     countryCode = agent.Country;
                    
                }
                // Only "Indonesia" maps to "02"; every other value, including the default
                // "Malaysia" or a null country, maps to "01".
                if (countryCode == "Indonesia")
                {
                    countryCode = "02";
                }
                else
                {
                    countryCode = "01";
                }


                using (MySqlConnection conn = Utility.ObtainConn(gameconn))
                {

                    string sql = "select IsWeiHu from a_run where Id=@Id";

                    // A game type with no a_run row leaves IsWeiHu at 0, so the launch proceeds
                    // normally.
                    var ds = await MySqlHelper.ExecuteDatasetAsync(conn, sql, new MySqlParameter("@Id", reve.gType));
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                         IsWeiHu = Convert.ToInt32(ds.Tables[0].Rows[0]["IsWeiHu"]);
                        if (IsWeiHu == 1)
                        {

                            if (user != null)
                            {
                                // Only an existing user is checked; a new user cannot bypass a set
                                // IsWeiHu.
                                string sqlWeiHu = "select IgnoreWeiHu from data2 where Id=" + user.UserId;
                                var ds3 = await MySqlHelper.ExecuteDatasetAsync(conn, sqlWeiHu);
                                if (ds3.Tables.Count > 0 && ds3.Tables[0].Rows.Count > 0)
                                {
                                    if (!(ds3.Tables[0].Rows[0]["IgnoreWeiHu"] is DBNull))
                                       IsWeiHu = (Convert.ToBoolean(ds3.Tables[0].Rows[0]["IgnoreWeiHu"])) ? 0 : 1;
                                }
                            }
                        }
                    }
                }
                Dictionary<string, string> myParams = new Dictionary<string, string>();
                myParams.Add("parent", reve.parent);
                myParams.Add("uid", reve.uid);
                myParams.Add("IsWeiHu", IsWeiHu.ToString());
                myParams.Add("dc", dc);
                myParams.Add("IP", Utility.IPAddress);
                // The balance is sent as decimal text in the command parameters.
                myParams.Add("balance", reve.balance.ToString());
                string sql2 = "";
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                string json = serializer.Serialize(myParams);
                // Type name stored with the login command in "Type,Assembly" form.
                string ClassName = "SimpleGame.TangWomen.Seam_login,SimpleGame.TangWomen";

                sql2 = "INSERT gamecommand set ClassName = @ClassName, Param = @Param, ScheduleTime = @ScheduleTime, Status = 0";
                using (MySqlConnection conn = Utility.ObtainConn(gameconn))
                {
                    // The login command is inserted before the URL is returned, with ScheduleTime
                    // two days in the past and Status 0.
                    SqlMapper.Execute(conn, sql2, new { ScheduleTime = DateTime.Now.AddDays(-2), Param = json, ClassName = ClassName });
                }




                // The GameUrl result is followed directly by "&x=", and "&s=1" is added only while
                // IsWeiHu is 1.
                if (IsWeiHu == 0)
                    Response.Write(ResponseData21(await Utility.GameUrl(reve.gType, countryCode) + "&x=" + Uri.EscapeDataString(x) + "&dc=" + dc, "0000", ""));
                else
                    Response.Write(ResponseData21(await Utility.GameUrl(reve.gType, countryCode) + "&x=" + Uri.EscapeDataString(x) + "&dc=" + dc + "&s=1", "0000", ""));
                
             
            }
        }
        /// <summary>
        /// On each Elapsed event, Tag1 goes up by one and is logged to the "Quick" logger. Starting
        /// from 0, the third tick disables the timer and writes a fixed reply before ending the
        /// response.
        /// </summary>
        public void Theout(Object source, System.Timers.ElapsedEventArgs e)
        {
            MyTimer _mytimer = (MyTimer)source;
            _mytimer.Tag1 = (int)_mytimer.Tag1 + 1;
            log4net.ILog log = log4net.LogManager.GetLogger("Quick");
            log.Info(_mytimer.Tag1);
            if ((int)_mytimer.Tag1 == 3)
            {
                _mytimer.Enabled = false;
                Response.Write(ResponseData21("www", "0000", ""));
                Response.Flush();
                Response.End();
            }
        }


        public static string ResponseData21(string path, string status,  string err_text)
        {

            // Argument order is path, status, err_text, so the 9005 reply passes an empty path
            // first.
            return JsonConvert.SerializeObject(new { path = path, status = status,   err_text = err_text });
        }

    }
}
