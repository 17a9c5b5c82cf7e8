/*
 * Answers a game-list request as JSON. GetData gathers the request values, and the "dc" value
 * selects a TransCfg whose AES key and IV decrypt "x" into a ReceiveData49. A ts older than 30
 * seconds produces status 9005 only if Utility.CheckTime() also returns true. For action 7, when
 * the parent agent exists under the same dc, each game in cfg.GameList is sent back with its type,
 * an icon path for the request language and a localized name. Any other action, or an unknown
 * config or agent, ends with an empty body.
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
namespace houtai
{
    public partial class Se_GameList : BasePageNoAuth
    {
        /// <summary>
        /// Flattens Request.Params (query string, form, cookies and server variables) into one
        /// dictionary so later lookups by name are simple; when a name appears in more than one
        /// source, the value Request.Params returns for it is the one stored.
        /// </summary>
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
        /// Filled by Json.NET matching the decrypted JSON's property names to these fields; fields
        /// missing from the JSON keep their defaults (0 or null).
        /// </summary>
        public class ReceiveData49
        {
            public int action;
            public long ts;

            public string parent;
            public string lang;
        }



        //获取游戏列表
        protected async  void Page_Load(object sender, EventArgs e)
        {
            Dictionary<string, string> data = GetData();
            string dc = data["dc"];
            string x = data["x"];

            TransCfg cfg = await Utility.FindTransCfg(dc);
            if (cfg == null) return;
            string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            ReceiveData49 reve = JsonConvert.DeserializeObject<ReceiveData49>(plainText);
            

            // Example: a ts from 31 seconds ago gives 31 > 30, so the request counts as stale; a
            // ts from exactly 30 seconds ago still passes.
            bool IsExpire = DateTime.Now.Subtract(Utility.FromUnixTime(reve.ts)).TotalSeconds > 30;
            if (IsExpire)
                IsExpire = await Utility.CheckTime();

            if (IsExpire)
            {
               
                Response.Write(ResponseData49("9005", "Assertion(SAML) didnt pass the timestamp validation", null));
                return;
            }

            if (reve.action == 7) //查询游戏列表
            {
                List<object> gameLists = new List<object>();
                Agent agent = await Utility.FindAgent(reve.parent);
                // The parent must belong to the same dc that supplied the decryption keys;
                // otherwise nothing is written and the caller gets an empty body.
                if (agent == null || agent.Dc != dc) return;
                List<GameListCfg> gamelist = await Utility.FindGameListCfg(cfg.GameList);

                foreach (GameListCfg game in gamelist)
                {
                    // The icon is game.image with the language code and ".png" appended, so an
                    // image prefix "slot_" and lang "en" give "slot_en.png". Localized names are
                    // awaited one game at a time, keeping list order equal to the config order.
                    gameLists.Add(new { gType = game.gType, gIcon = game.image + reve.lang+".png", gName = await Utility.GetModeName(reve.lang, game.name) });
                }
                Response.Write(ResponseData49("0000", "", gameLists));
           
            }
        }



        public static string ResponseData49(string status,  string err_text,  List<object> data)
        {
         
            // Shared reply shape: status "0000" on success or "9005" for a stale timestamp,
            // err_text, and data, which is serialized as null when no list is passed.
            return JsonConvert.SerializeObject(new { status = status,  err_text = err_text, data = data });
        }
    }
}
