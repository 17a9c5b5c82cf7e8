/*
 * Takes an AES-encrypted JSON request identified by dc and x, rejects stale timestamps, and for
 * action 5 forwards the user, parent, serial number, cash-out flag, amount and remark to the
 * parent's server as a WebSocket message with actionid 3855. Page_Load decrypts and validates the
 * request, takes a fresh id from the shared Utility.MsgId counter, and sends the message with
 * ProcessMessage1 as the reply handler. It then polls Utility.ResultListNew under that id for up
 * to five seconds. Every status envelope written here is built by ResponseData5.
 */
using Backstage.Core;
using houtai.Core.Entity;
using houtai.Core.Handler;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WebSocketSharp;

namespace houtai
{
    public class Tr_ChangeV : BasePageNoAuth
    {
        /// <summary>
        /// Copies every request parameter into a dictionary. Assigning through the indexer means a
        /// repeated name overwrites the earlier value instead of throwing.
        /// </summary>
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
            // The dictionary indexer throws KeyNotFoundException when dc or x is absent, so both
            // parameters are required.
            var dc = data["dc"];
            var x = data["x"];
            TransCfg cfg = await Utility.FindTransCfg(dc);
            // An unknown dc ends the request with an empty response. The AES key and IV used below
            // come from this configuration.
            if (cfg == null) return;
            var datarsa = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
            var obj5 = JsonConvert.DeserializeObject<ReceiveData5>(datarsa);
            // A ts more than 30 seconds behind the server clock, for example 45 seconds old, flags
            // the request. A ts ahead of the clock gives a negative age and passes.
            bool isHacker = ((DateTime.Now.Subtract(Utility.FromUnixTime(obj5.ts))).TotalSeconds > 30);
            if (isHacker)
                isHacker = await Utility.CheckTime();
            if (isHacker)
            {
                Response.Write(ResponseData5("9005", "Assertion(SAML) didnt pass the timestamp validation"));
                return;
            }
            // Only action 5 is handled; any other action gets an empty response.
            if (obj5.action == 5)
            {
                Agent agent = await Utility.FindAgent(obj5.parent);
                // The parent must exist and belong to the same dc as the configuration; otherwise
                // nothing is written.
                if (agent == null || agent.Dc != dc) return;
                ServerList coon = await Utility.ServerInfo(obj5.parent);
                int sendMsgId;
                // The counter is shared across requests, so incrementing and reading it under the
                // lock gives this request its own id: if MsgId was 41, this request sends 42.
                lock (Utility.lockObj)
                {
                    Utility.MsgId++;
                    sendMsgId = Utility.MsgId;
                }
                // String fields are coalesced to empty before Uri.EscapeDataString, which throws
                // on null. The MsgId field carries the same id the result is looked up by.
                string sendMsg = string.Format("actionid=3855&uid={0}&parent={1}&serialNo={2}&allCashOutFlag={3}&amount={4}&remark={5}&dc={6}&MsgId={7}", Uri.EscapeDataString(obj5.uid ?? ""), Uri.EscapeDataString(obj5.parent ?? ""), Uri.EscapeDataString(obj5.serialNo ?? ""), Uri.EscapeDataString(obj5.allCashOutFlag ?? ""), obj5.amount.ToString(), Uri.EscapeDataString(obj5.remark ?? ""), dc, sendMsgId);
                await Utility.SendWebSocket(sendMsgId.ToString(), coon.ClientServiceUrl, sendMsg, ProcessMessage1);
                DateTime startTime = System.DateTime.Now;
                // Checks every 100 ms for an entry under sendMsgId. After 5 seconds without one, a
                // 9999 failure is written instead.
                while (true)
                {
                    Utility.MessageWeb mresult = null;
                    if (Utility.ResultListNew.TryGetValue(sendMsgId, out mresult))
                    {
                        Response.Write(mresult.Result);
                        break;
                    }
                    else
                    {
                        if (DateTime.Now.Subtract(startTime).TotalSeconds > 5)
                        {
                            Response.Write(ResponseData5("9999", "failed"));
                            break;
                        }
                        await Task.Delay(100);
                    }
                }
            }
        }
        /// <summary>
        /// Maps the server's reply: a Msg of exactly "success" becomes status 0000, and anything
        /// else becomes 9999 failed.
        /// </summary>
        private string ProcessMessage1(string message)
        {
            Changev3855 dm10093 = JsonConvert.DeserializeObject<Changev3855>(message);
            
            if (dm10093.Msg == "success")
            {
                return Tr_ChangeV.ResponseData5("0000", "");
            }
            else
            {
                return Tr_ChangeV.ResponseData5("9999", "failed");
            }
        }
        /// <summary>
        /// Shape of the server's JSON reply. Only Msg is read, here and by Tr_CreateUser.
        /// </summary>
        public class Changev3855
        {
            public string Msg;
        }
        public static string ResponseData5(string status, string err_text)
        {
            var obj = new
            {
                status = status,
                err_text = err_text
            };
            string rt123 = JsonConvert.SerializeObject(obj);
            return rt123;

        }

        public class ReceiveData5
        {

            public int action;
            public long ts;
            public string parent;
            public string uid;
            public string serialNo;
            public string allCashOutFlag;
            public double amount;
            public string remark;
        }
    }
}
