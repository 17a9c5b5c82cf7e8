/*
 * Returns a link to a per-player game log page when the caller's parent matches the player's
 * parent. On the first load, not a postback, it decrypts x with the dc's config and applies the
 * same timestamp gate as the other transfer pages. It then finds the player's parent, either from
 * an existing game user or from Utility.GetNewUser. For action 8 with a matching parent, it
 * replies with a test or live link that forwards the original encrypted x and dc.
 */
using Backstage.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace houtai
{
    public class Tr_QueryGameResult : houtai.Core.Handler.BasePageNoAuth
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
            // The whole flow runs only on a first request; a postback writes nothing.
            if (!IsPostBack)
            {
                Dictionary<string, string> data = GetData();
                string dc = data["dc"];
                string x = data["x"];
                TransCfg cfg = await Utility.FindTransCfg(dc);
                if (cfg == null) return;
                string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
                ReceiveData54 receiveData = JsonConvert.DeserializeObject<ReceiveData54>(plainText);
                // Rejects only when ts is over 30 seconds old and Utility.CheckTime also returns
                // true.
                bool check = DateTime.Now.Subtract(Utility.FromUnixTime(receiveData.ts)).TotalSeconds > 30;
                if (check)
                    check = await Utility.CheckTime();
                if (check)
                {
                    Response.Write(ResponseData54("9005", "Assertion(SAML) didnt pass the timestamp validation",""));
                    return;
                }
                // An existing user supplies its parent through PaDaiLi; otherwise the parent comes
                // from the NewUser that GetNewUser returns for the same uid and dc.
                GameUser user = await Utility.FindGameUser(receiveData.uid, dc);
                string parent = "";
                if (user != null)
                {
                    parent = user.PaDaiLi;
                }
                else
                {
                    Utility.NewUser newNew = Utility.GetNewUser(receiveData.uid, dc);
                    parent = newNew.parent;

                }
                // A wrong action or a parent mismatch ends the request with an empty body.
                if (receiveData.action == 8 && parent == receiveData.parent)
                {
                    if (Utility.IsTestServer())
                    {
                        // x is forwarded still encrypted and escaped with Uri.EscapeDataString, so
                        // the target page receives the same payload and dc to decrypt itself.
                        Response.Write(ResponseData54("0000", "", string.Format("https://api.test-host.example/GameLogForPeople.aspx?x={0}&dc={1}", Uri.EscapeDataString(x), dc)));
                    }
                    else
                    {
                        Response.Write(ResponseData54("0000", "", string.Format("https://api.live-host.example/GameLogForPeople.aspx?x={0}&dc={1}", Uri.EscapeDataString(x), dc)));
                    }
                }
            }
        }
        /// <summary>
        /// The link is returned under the key path; the timestamp rejection sends an empty string
        /// there.
        /// </summary>
        public static string ResponseData54(string status, string err_text, string path)
        {
            var jsonData = new
            {
                status = status,
                err_text = err_text,
                path = path
            };
            return JsonConvert.SerializeObject(jsonData);
        }

        public class ReceiveData54
        {
            public int action;
            public long ts;
            public string parent;
            public string uid;
            public string lang;
            public int gType = 0;
        }
    }
}
