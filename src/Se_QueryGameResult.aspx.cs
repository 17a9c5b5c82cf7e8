/*
 * Gives back a URL to a per-user game log page for action 10. It does not query results itself: it
 * checks the request and the user's ownership, then returns the address with the original
 * encrypted "x" and "dc" appended. The test or production base address is picked by
 * Utility.IsTestServer(). Requests that fail the user or parent check get no body at all.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MySql.Data.MySqlClient;
using Backstage.Core;
using Newtonsoft.Json;
using houtai.Core.Handler;
using Backstage.Core;
 using System.Security.Cryptography;
using System.Collections.Concurrent;

namespace houtai
{
    public partial class Se_QueryGameResult : BasePageNoAuth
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
        /// Decrypted request body; gType defaults to 0 when the JSON leaves it out, and lang and
        /// gType are not read by this page.
        /// </summary>
        public class ReceiveData54
        {
            public int action;
            public long ts;

            public string parent;

            public string uid;

            public string lang;
            public int gType = 0; //游戏类型
        }



        //获取游戏结果
        protected async void Page_Load(object sender, EventArgs e)
        {

            // All work happens only when the page is not a postback; a postback gets an empty
            // response.
            if (!IsPostBack)
            {
                Dictionary<string, string> data = GetData();
                string dc = data["dc"];
                string x = data["x"];
                TransCfg cfg = await Utility.FindTransCfg(dc);
                if (cfg == null) return;
                string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
                ReceiveData54 reve = JsonConvert.DeserializeObject<ReceiveData54>(plainText);

                bool IsExpire = DateTime.Now.Subtract(Utility.FromUnixTime(reve.ts)).TotalSeconds > 30;
                // A stale ts is rejected only if Utility.CheckTime() confirms it.
                if (IsExpire)
                    IsExpire = await Utility.CheckTime();
                if (IsExpire)
                {

                    Response.Write(ResponseData54("9005", "Assertion(SAML) didnt pass the timestamp validation", ""));
                    return;
                }

                // Looks up the user by uid within the requesting dc, so the same uid under another
                // dc is not found.
                GameUser user = await Utility.FindGameUser(reve.uid, dc);

                // The user's PaDaiLi must equal the requesting parent; a missing user, another
                // parent or another action all end with no output.
                if (reve.action == 10 && user != null && user.PaDaiLi==reve.parent) //查询游戏结果
                {
                    if (Utility.IsTestServer())
                    {
                        // The ciphertext is passed through Uri.EscapeDataString because Base64 can
                        // contain '+', '/' and '=', which would otherwise be changed in a query
                        // string.
                        Response.Write(ResponseData54("0000", "", string.Format("https://api-test.example/GameLogForPeople.aspx?x={0}&dc={1}", Uri.EscapeDataString(x), dc)));
                    }
                    else
                    {
                        Response.Write(ResponseData54("0000", "", string.Format("https://api.example/GameLogForPeople.aspx?x={0}&dc={1}", Uri.EscapeDataString(x), dc)));
                    }
                  

                }


            }
        }


        public static string ResponseData54(string status, string err_text, string path)
        {

            // The URL is sent as the data member; on the 9005 path it is an empty string.
            return JsonConvert.SerializeObject(new { status = status, err_text = err_text, data = path });
        }
    }
}
