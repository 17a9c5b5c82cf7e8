/*
 * Creates a player account under a parent agent. It decrypts and time-checks the request as the
 * sibling transfer pages do, and for action 2 sends an actionid 3916 WebSocket message to the
 * parent's server with the uid, parent, allocated credit, name, dc, message id and
 * Utility.IPAddress. When the caller gives no uid, one is produced by Utility.AutoAccount first.
 * Page_Load waits up to five seconds for a result under the message id in Utility.ResultListNew.
 * On success it records the user with Utility.AddNewUser and returns the uid, so the caller learns
 * a generated id from the response.
 */
using Backstage.Core;
using houtai.Core.Entity;
using houtai.Core.Handler;
using log4net;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSocketSharp;


namespace houtai
{
    public class Tr_CreateUser : BasePageNoAuth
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
            var obj12 = JsonConvert.DeserializeObject<ReceiveData12>(datarsa);
            // Same freshness rule as the other pages: a ts over 30 seconds old leads to rejection
            // only when Utility.CheckTime also returns true.
            bool isHacker = ((DateTime.Now.Subtract(Utility.FromUnixTime(obj12.ts))).TotalSeconds > 30);
            if (isHacker)
                isHacker = await Utility.CheckTime();
            if (isHacker)
            {
                // uid is null here, so the JSON carries "uid":null, because Json.NET includes null
                // members by default.
                Response.Write(ResponseData12("9005", "Assertion(SAML) didnt pass the timestamp validation", null));
                return;
            }
            if (obj12.action == 2)
            {
                Agent agent = await Utility.FindAgent(obj12.parent);
                // A missing parent, or one from another dc, gets an explicit 1111 wrong-parameter
                // response rather than an empty one.
                if (agent == null || agent.Dc != dc)
                {
                    Response.Write(ResponseData12("1111", "wrong parameter", ""));
                    return;
                }
                var uid = obj12.uid;
                // An empty uid or "0" asks for a generated account. A null uid skips this branch
                // and is sent as an empty string.
                if (obj12.uid == "" || obj12.uid == "0")
                {
                    uid = await Utility.AutoAccount(obj12.parent,8);
                }
                ServerList coon = await Utility.ServerInfo(obj12.parent);
                int sendMsgId;
                lock (Utility.lockObj)
                {
                    Utility.MsgId++;
                    sendMsgId = Utility.MsgId;
                }
                // credit_allocated is an int written with ToString. String fields are escaped
                // after null-coalescing because Uri.EscapeDataString throws on null.
                string sendMsg = string.Format("actionid=3916&uid={0}&parent={1}&credit_allocated={2}&name={3}&dc={4}&MsgId={5}&IP={6}", Uri.EscapeDataString(uid ?? ""), Uri.EscapeDataString(obj12.parent ?? ""), obj12.credit_allocated.ToString(), Uri.EscapeDataString(obj12.name ?? ""), dc, sendMsgId, Utility.IPAddress);
                await Utility.SendWebSocket(sendMsgId.ToString(), coon.ClientServiceUrl, sendMsg, ProcessMessage4);
                DateTime startTime = System.DateTime.Now;
                while (true)
                {
                    Utility.MessageWeb mresult = null;
                    if (Utility.ResultListNew.TryGetValue(sendMsgId, out mresult))
                    {
                        // ProcessMessage4 returns the bare word "success" for a successful reply
                        // and a full JSON failure envelope otherwise. Only the success case is
                        // rebuilt here with the uid; any other result string is written unchanged.
                        if (mresult.Result == "success")
                        {
                            // Runs only after the server confirmed, so the user is recorded with
                            // the uid actually sent, including a generated one.
                            Utility.AddNewUser(uid, obj12.parent, dc);
                            Response.Write(ResponseData12("0000", "", uid));
                        }
                        else
                        {
                            Response.Write(mresult.Result);
                        }
                        break;
                    }
                    else
                    {
                        // After 5 seconds without a result, 9999 failed is written with an empty
                        // uid.
                        if (DateTime.Now.Subtract(startTime).TotalSeconds > 5)
                        {
                            Response.Write(ResponseData12("9999", "failed", ""));
                            break;
                        }
                        await Task.Delay(100);
                    }
                }
            }
        }
        /// <summary>
        /// Reuses Tr_ChangeV.Changev3855 to read Msg. Success returns the bare Msg text instead of
        /// an envelope, which is what Page_Load compares against.
        /// </summary>
        private string ProcessMessage4(string message)
        {
            var dm10093 = JsonConvert.DeserializeObject<Tr_ChangeV.Changev3855>(message);
            if (dm10093.Msg == "success")
            {
                return dm10093.Msg;
            }
            else
            {
                return Tr_CreateUser.ResponseData12("9999", "failed", "");
            }
        }
        public static string ResponseData12(string status, string err_text, string uid)
        {
            var obj = new
            {
                status = status,
                uid = uid,
                err_text = err_text
            };
            string rt123 = JsonConvert.SerializeObject(obj);
            return rt123;

        }

        public class ReceiveData12
        {

            public int action;
            public long ts;
            public string parent;
            public string uid;
            public string name;
            public int credit_allocated;

        }

    }
}
