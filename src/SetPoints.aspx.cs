/*
 * Changes a player's points for action 15: dc selects the transfer configuration that decrypts x
 * into ReceiveData5, stale timestamps may be rejected, and the parent agent must belong to that
 * dc. An actionid=3935 message carrying uid, parent and points goes to the agent's client service
 * over a WebSocket, with ProcessMessage3 as the reply handler. The page then polls ResultListNew
 * for that message id for about five seconds. Responses are ResponseData5 JSON with a status and
 * an error text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using houtai.Core.Handler;
using Newtonsoft.Json;
using Backstage.Core;
namespace houtai
{
    public partial class SetPoints : BasePageNoAuth
    {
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
			ReceiveData5 singleData = JsonConvert.DeserializeObject<ReceiveData5>(plainText);
			// Only a ts more than 30 seconds old consults Utility.CheckTime, and a true result
			// from it rejects the request with 9005.
			bool isCheckTime = DateTime.Now.Subtract(Utility.FromUnixTime(singleData.ts)).TotalSeconds > 30;
			if (isCheckTime)
			{
				isCheckTime = await Utility.CheckTime();
			}

			if (isCheckTime)
			{
				Response.Write(ResponseData5("9005", "Assertion(SAML) didnt pass the timestamp validation"));
				return;
			}
			if (singleData.action == 15)
			{
				Agent agent = await Utility.FindAgent(singleData.parent);
				// A missing or foreign agent ends the request without a written response, unlike
				// the 1111 answer in the other pages.
				if (agent == null || agent.Dc != dc) return;
				// 变更玩家金币分数
				houtai.Core.Entity.ServerList coon2 = await Utility.ServerInfo(singleData.parent);
				int sendMsgId;
				lock (Utility.lockObj)
				{
					Utility.MsgId++;
					sendMsgId = Utility.MsgId;
				}
				// The uid is sent as given, with no automatic account, and the message has no IP
				// field; points is written using string.Format's default conversion of a double.
				string sendMsg = string.Format("actionid=3935&uid={0}&parent={1}&jifen={2}&dc={3}&MsgId={4}", Uri.EscapeDataString(singleData.uid ?? ""), Uri.EscapeDataString(singleData.parent ?? ""), singleData.points, dc, sendMsgId);
				await Utility.SendWebSocket(sendMsgId.ToString(), coon2.ClientServiceUrl, sendMsg, ProcessMessage3);
				DateTime startTime = DateTime.Now;
				while (true)
				{
					Utility.MessageWeb messageWeb = null;
					if (Utility.ResultListNew.TryGetValue(sendMsgId, out messageWeb))
					{
						// Result is written unchanged, so its text becomes the client's response.
						Response.Write(messageWeb.Result);
						break;
					}
					if (DateTime.Now.Subtract(startTime).TotalSeconds > 5)
					{
						Response.Write(ResponseData5("9999", "failed"));
						break;
					}
					await Task.Delay(100);
				}
			}
		}

        /// <summary>
        /// Maps the reply's Msg to "0000" with empty error text for "success", and to "9999"
        /// "failed" for anything else, including a missing Msg.
        /// </summary>
        private string ProcessMessage3(string message)
        {
            var singleData = JsonConvert.DeserializeObject<Changev3855>(message);
            if (singleData.Msg == "success")
            {
                return ResponseData5("0000", "");
            }
            else
            {
                return ResponseData5("9999", "failed");
            }
        }

        /// <summary>
        /// 变更分数返回
        /// </summary>
        /// <param name="status">返回状态（"0000"正确，其他都错误）</param>
        /// <param name="err_text">回传错误信息（可任意填上英文，做为除错用，玩家不会看到）</param>
        /// <returns></returns>
        public static string ResponseData5(string status, string err_text)
        {
            //回传的资料
            var respon = new
            {
                status,
                err_text
            };

            //Json字串回传
            return JsonConvert.SerializeObject(respon);
        }

        public class Changev3855
        {
            public string Msg;
        }

        public class ReceiveData5
        {
            public int action;
            public long ts;
            public string parent;
            public string uid;
            public double points;
        }

    }
}
