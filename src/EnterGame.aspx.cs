/*
 * Handles an enter-game request: the dc parameter selects a transfer configuration whose AES key
 * and IV decrypt x into ReceiveData13, and stale timestamps may be rejected. For action 14 the
 * parent agent must belong to the same dc. A numbered message then goes to the agent's client
 * service over a WebSocket, with ProcessMessage2 as the reply handler, and the page polls
 * Utility.ResultListNew for that message id for up to about five seconds. The answer is
 * ResponseData13 JSON carrying a game path on success or an error status.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using houtai.Core.Handler;
using Backstage.Core;
using Newtonsoft.Json;

namespace houtai
{
    public partial class EnterGame : BasePageNoAuth
    {
        /// <summary>
        /// 从http请求中读取参数
        /// </summary>
        /// <returns>返回参数的字典集合</returns>
        private Dictionary<string, string> GetData()
        {
            Dictionary<string, string> list = new Dictionary<string, string>();
            foreach (string item in Request.Params)
            {
                list[item] = Request.Params[item];
            }
            return list;
        }
        protected async void Page_Load(object sender, EventArgs e)
        {
			Dictionary<string, string> data = GetData();
			string dc = data["dc"];
			string x = data["x"];
			TransCfg cfg = await Utility.FindTransCfg(dc);
			if (cfg == null) return;
			string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
			ReceiveData13 singleData = JsonConvert.DeserializeObject<ReceiveData13>(plainText);

			// Only a timestamp more than 30 seconds in the past triggers the extra
			// Utility.CheckTime call, and the request is rejected with 9005 only when that call
			// also returns true. Example: a ts 45 seconds old gives 45 > 30, so CheckTime decides;
			// a ts 10 seconds old passes directly.
			bool isCheckTime = DateTime.Now.Subtract(Utility.FromUnixTime(singleData.ts)).TotalSeconds > 30;
			if (isCheckTime)
			{
				isCheckTime = await Utility.CheckTime();
			}
			if (isCheckTime)
			{
				Response.Write(ResponseData13("", "9005", "Assertion(SAML) didnt pass the timestamp validation"));
				return;
			}
			if (singleData.action == 14)
			{
				Agent agent = await Utility.FindAgent(singleData.parent);
				if (agent == null || agent.Dc != dc)
				{
					Response.Write(ResponseData13("", "1111", "wrong parameter"));
					return;
				}
				string _uid = singleData.uid;
				// An empty or "0" uid gets an account from Utility.AutoAccount; a null uid is kept
				// and goes out as an empty string in the message.
				if (singleData.uid == "" || singleData.uid == "0")
				{
					_uid = await Utility.AutoAccount(singleData.parent, 8);
				}
				houtai.Core.Entity.ServerList coon2 = await Utility.ServerInfo(singleData.parent);
				int sendMsgId;
				// Incrementing the shared counter and copying it under the lock gives each request
				// its own id. That id is both the message id sent out and the key later looked up
				// in ResultListNew.
				lock (Utility.lockObj)
				{
					Utility.MsgId++;
					sendMsgId = Utility.MsgId;
				}
				string sendMsg = string.Format("actionid=3927&uid={0}&parent={1}&name={2}&dc={3}&MsgId={4}&IP={5}", Uri.EscapeDataString(_uid ?? ""), Uri.EscapeDataString(singleData.parent ?? ""), Uri.EscapeDataString(singleData.name ?? ""), dc, sendMsgId, Utility.IPAddress);
				await Utility.SendWebSocket(sendMsgId.ToString(), coon2.ClientServiceUrl, sendMsg, ProcessMessage2);
				DateTime startTime = DateTime.Now;
				while (true)
				{
					Utility.MessageWeb messageWeb = null;
					// The result is checked before the timeout, so the wait lasts about five
					// seconds, roughly fifty 100 ms delays, before "9999" is written.
					if (Utility.ResultListNew.TryGetValue(sendMsgId, out messageWeb))
					{
						// The comparison with "success" matches the plain string that
						// ProcessMessage2 returns for a successful reply; any other text is
						// written back as is.
						if (messageWeb.Result == "success")
						{
							// The returned path appends the original, still-encrypted x and the dc
							// to the game URL.
							Response.Write(ResponseData13($"{await Utility.GameEnterGameUrl(agent.CountryCode, singleData.Type)}&x={Uri.EscapeDataString(x)}&dc={dc}", "0000", ""));
						}
						else
						{
							Response.Write(messageWeb.Result);
						}
						break;
					}
					if (DateTime.Now.Subtract(startTime).TotalSeconds > 5)
					{
						Response.Write(ResponseData13("", "9999", "failed"));
						break;
					}
					await Task.Delay(100);
				}
			}
		}
        private string ProcessMessage2(string message)
        {
            var singleData = JsonConvert.DeserializeObject<ReturnData>(message);
            if (singleData.Msg == "success")
            {
                return "success";
            }
            else
            {
                return ResponseData13("", "9999", "failed");
            }
        }
        /// <summary>
        /// 登入游戏返回
        /// </summary>
        /// <param name="path">游戏网址</param>
        /// <param name="status">返回状态（"0000"正确，其他都错误）</param>
        /// <param name="err_text">回传错误信息（可任意填上英文，做为除错用，玩家不会看到）</param>
        public static string ResponseData13(string path, string status, string err_text)
        {
            //回传的资料
            var respon = new
            {
                path,
                status,
                err_text
            };

            //Json字串回传
            return JsonConvert.SerializeObject(respon);
        }

        public class ReturnData
        {
            public string Msg;
        }

        /// <summary>
        /// 接收json字串切割完的类
        /// </summary>
        public class ReceiveData13
        {
            public int action;
            public long ts;
            public string parent;
            public string uid;
            public string name;
            public string lang;
            public string windowMode;
            public string lobbyURL;
            public string mute;
            public int Type;
        }
    }
}
