/*
 * Handles an encrypted request that, for action 2, forwards a command to a game server over a
 * WebSocket and reports the outcome as JSON. Page_Load looks up the AES key and IV by the dc
 * parameter, decrypts and deserializes x, rejects stale timestamps and checks that the parent
 * agent belongs to dc. It then sends a command tagged with a lock-guarded message id from Utility
 * and polls Utility.ResultListNew for an entry under that id.
 */
using Backstage.Core;
using houtai.Core.Entity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace houtai
{
    public class AddKingRankTic : Core.Handler.BasePageNoAuth
    {
        /// <summary>
        /// Copies every request parameter into a dictionary, so a key absent from the request makes
        /// the later indexer lookups throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> GetData()
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            foreach (string key in Request.Params)
            {
                param[key] = Request.Params[key];
            }
            return param;
        }

        protected async void Page_Load(object sender, EventArgs e)
        {
            // Runs before any parameter is read, so a closed server answers 9999 even for a
            // malformed request.
            if (Utility.ServersIsClose(Context.Server.MapPath("~/")))
            {
                Response.Write(ResponseData12("9999", "failed"));
                return;
            }

            Dictionary<string, string> param = GetData();
            string dc = param["dc"];
            string x = param["x"];

            TransCfg transCfg = await Utility.FindTransCfg(dc);
            // An unknown dc ends the request with no body written.
            if (transCfg == null) return;
            string data = Utility.AesDecryptBase64(x, transCfg.AES_KEY, transCfg.AES_IV);
            ReceiveData12 receiveData = JsonConvert.DeserializeObject<ReceiveData12>(data);
            // ts is read as Unix time; a ts sent 45 seconds ago gives 45 > 30, and then the result
            // of Utility.CheckTime decides whether the request is still rejected.
            bool isExpired = DateTime.Now.Subtract(Utility.FromUnixTime(receiveData.ts)).TotalSeconds > 30;
            if (isExpired)
                isExpired = await Utility.CheckTime();
            if (isExpired)
            {
                Response.Write(ResponseData12("9005", "Assertion(SAML) didnt pass the timestamp validation"));
                return;
            }

            // Only action 2 produces a response; any other action ends with nothing written.
            if (receiveData.action == 2)
            {
                var Aacct = await Utility.FindAgent(receiveData.parent);
                if (Aacct == null)
                {
                    Response.Write(ResponseData12("1111", "wrong parameter"));
                    return;
                }
                // The agent must belong to the same dc whose key decrypted the request; otherwise
                // nothing is written.
                if (Aacct.Dc != dc)
                {
                    return;
                }

                var info = await Utility.ServerInfo(receiveData.parent);

                int sendMsgId;
                // The increment and the read happen under one lock, so two requests passing
                // through this block get distinct ids.
                lock (Utility.lockObj)
                {
                    Utility.MsgId++;
                    sendMsgId = Utility.MsgId;
                }

                string cmdResult = $"actionid=3909&uid={Uri.EscapeDataString(receiveData.uid ?? "")}&parent={Uri.EscapeDataString(receiveData.parent ?? "")}&dc={Uri.EscapeDataString(dc ?? "")}&MsgId={sendMsgId}";

                await Utility.SendWebSocket(sendMsgId.ToString(), info.ClientServiceUrl, cmdResult, ProcessMessage4);

                DateTime startTime = DateTime.Now;

                // Polls every 100 ms for a result stored under sendMsgId; after roughly 5 seconds
                // without one it answers 9999.
                while (true)
                {
                    if (Utility.ResultListNew.TryGetValue(sendMsgId, out var result))
                    {
                        if (result.Result == "success")
                        {
                            Response.Write(ResponseData12("0000", ""));
                        }
                        else
                        {
                            Response.Write(ResponseData12("9999", "failed"));
                        }
                        return;
                    }

                    if ((DateTime.Now - startTime).TotalSeconds > 5)
                    {
                        Response.Write(ResponseData12("9999", "failed"));
                        return;
                    }

                    await System.Threading.Tasks.Task.Delay(100);
                }
            }
        }
        /// <summary>
        /// Callback handed to SendWebSocket; it returns the Msg field of a Changev3855 JSON
        /// message.
        /// </summary>
        private string ProcessMessage4(string message)
        {
            var data = JsonConvert.DeserializeObject<Tr_ChangeV.Changev3855>(message);
            return data.Msg;
        }

        public static string ResponseData12(string status, string err_text)
        {
            // Serializes to an object with status and err_text properties, for example
            // {"status":"0000","err_text":""}.
            return JsonConvert.SerializeObject(new { status, err_text });
        }

        public class ReceiveData12
        {
            public int action;
            public long ts;
            public string parent;
            public string uid;
        }
    }
}
