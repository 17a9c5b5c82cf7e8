/*
 * Returns the localized game list for a parent agent. After the same decryption and 30-second
 * timestamp check as the other transfer pages, action 6 loads the game entries named by the
 * configuration's GameList. It answers with each game's type, a language-specific image name and a
 * translated name, wrapped by ResponseData49.
 */
using Backstage.Core;
using houtai.Core.Handler;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace houtai
{
    public class Tr_GameList : BasePageNoAuth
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
            var obj49 = JsonConvert.DeserializeObject<ReceiveData49>(datarsa);
            bool isHacker = ((DateTime.Now.Subtract(Utility.FromUnixTime(obj49.ts))).TotalSeconds > 30);
            if (isHacker)
                isHacker = await Utility.CheckTime();
            if (isHacker)
            {
                Response.Write(ResponseData49("9005", "Assertion(SAML) didnt pass the timestamp validation", null));
                return;
            }
            // Only action 6 is answered; other actions produce an empty response.
            if (obj49.action == 6)
            {
                List<object> data49 = new List<object>();
                Agent agent = await Utility.FindAgent(obj49.parent);
                // A missing parent, or one from another dc, ends with an empty response.
                if (agent == null || agent.Dc != dc) return;
                List<GameListCfg> gamelist = await Utility.FindGameListCfg(cfg.GameList);
                foreach (GameListCfg game in gamelist)
                {
                    // The image name is the configured image prefix plus lang plus ".png": prefix
                    // "g1_" and lang "en" give "g1_en.png". Each name lookup is awaited in turn,
                    // so entries keep the order FindGameListCfg returned.
                    data49.Add(new {gtype=game.gType,image=game.image+obj49.lang+".png",name=await Utility.GetModeName(obj49.lang,game.name) });
                }
                // An empty game list still answers 0000 with an empty data array.
                Response.Write(ResponseData49("0000", "", data49));
            }
        }
        /// <summary>
        /// Envelope of status, err_text and data. The data member is written as null when a null
        /// list is passed, as the timestamp rejection does.
        /// </summary>
        public static string ResponseData49(string status, string err_text, List<object> data)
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


        public class ReceiveData49
        {

            public int action;
            public long ts;
            public string parent;
            public string lang;
        }
    }
}
