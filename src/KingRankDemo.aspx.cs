/*
 * Serves a demo game entry for action 13: dc picks the transfer configuration that decrypts x,
 * stale timestamps may be rejected, and the parent agent must belong to that dc. A numbered
 * actionid=3921 message goes to the agent's client service over a WebSocket with ProcessMessage5
 * as the reply handler, and ResultListNew is polled for that id. A successful reply's JSON
 * supplies the game id and time window, which are combined with icon URLs and a demo game URL into
 * one ResponseData13 JSON. Every error path answers with the same shape, filled with zeros and
 * empty strings.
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
    public partial class KingRankDemo : BasePageNoAuth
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
			ReceiveData13 singleData = JsonConvert.DeserializeObject<ReceiveData13>(plainText);

			// Only a ts more than 30 seconds old leads to Utility.CheckTime, and a true result
			// from it rejects the request with 9005.
			bool isCheckTime = DateTime.Now.Subtract(Utility.FromUnixTime(singleData.ts)).TotalSeconds > 30;
			if (isCheckTime)
			{
				isCheckTime = await Utility.CheckTime();
			}
			if (isCheckTime)
			{
				Response.Write(ResponseData13(0, "", "", 0, 0, "", "9005", "Assertion(SAML) didnt pass the timestamp validation"));
				return;
			}
			if (singleData.action == 13)
			{
				Agent agent = await Utility.FindAgent(singleData.parent);
				if (agent == null || agent.Dc != dc)
				{
					Response.Write(ResponseData13(0, "", "", 0, 0, "", "1111", "wrong parameter"));
					return;
				}
				string _uid = singleData.uid;
				// An empty or "0" uid is replaced by an account from Utility.AutoAccount.
				if (singleData.uid == "" || singleData.uid == "0")
				{
					_uid = await Utility.AutoAccount(singleData.parent, 8);
				}
				houtai.Core.Entity.ServerList coon2 = await Utility.ServerInfo(singleData.parent);
				int sendMsgId;
				// The lock makes the increment and the read one step, so two requests in these
				// pages do not take the same id.
				lock (Utility.lockObj)
				{
					Utility.MsgId++;
					sendMsgId = Utility.MsgId;
				}
				string sendMsg = string.Format("actionid=3921&uid={0}&parent={1}&name={2}&dc={3}&MsgId={4}&IP={5}", Uri.EscapeDataString(_uid ?? ""), Uri.EscapeDataString(singleData.parent ?? ""), Uri.EscapeDataString(singleData.name ?? ""), dc, sendMsgId, Utility.IPAddress);
				await Utility.SendWebSocket(sendMsgId.ToString(), coon2.ClientServiceUrl, sendMsg, ProcessMessage5);
				DateTime startTime = DateTime.Now;
				while (true)
				{
					Utility.MessageWeb messageWeb = null;
					if (Utility.ResultListNew.TryGetValue(sendMsgId, out messageWeb))
					{
						// Result is parsed as JSON here. A failure body like the one
						// ProcessMessage5 builds has no Msg field, so Msg comes out null and the
						// raw text is written back.
						ReturnData getd = JsonConvert.DeserializeObject<ReturnData>(messageWeb.Result);
						if (getd.Msg == "success")
						{
							string iconStr = await Utility.GameKingDemoIcon(agent.CountryCode);
							// A zero StartTime also zeroes the end time in the response. Example:
							// StartTime 0 and EndTime 500 send 0 and 0.
							if (getd.StartTime != 0)
							{
								// The click icon replaces every "kingcup" in the icon URL with
								// "kingcup2"; for example, ".../kingcup.png" becomes
								// ".../kingcup2.png".
								Response.Write(ResponseData13(getd.GameId, iconStr, iconStr.Replace("kingcup", "kingcup2"), getd.StartTime, getd.EndTime, $"{await Utility.GameKingDemoUrl(agent.CountryCode)}&x={Uri.EscapeDataString(x)}&dc={dc}", "0000", ""));
							}
							else
							{
								Response.Write(ResponseData13(getd.GameId, iconStr, iconStr.Replace("kingcup", "kingcup2"), 0, 0, $"{await Utility.GameKingDemoUrl(agent.CountryCode)}&x={Uri.EscapeDataString(x)}&dc={dc}", "0000", ""));
							}
						}
						else
						{
							Response.Write(messageWeb.Result);
						}
						break;
					}
					// This is checked after the lookup, so a result that arrives within about five
					// seconds still wins over the 9999 failure.
					if (DateTime.Now.Subtract(startTime).TotalSeconds > 5)
					{
						Response.Write(ResponseData13(0, "", "", 0, 0, "", "9999", "failed"));
						break;
					}
					await Task.Delay(100);
				}
			}
		}
        /// <summary>
        /// On success the reply text is returned whole, so its StartTime, EndTime and GameId fields
        /// survive; otherwise a failure JSON is built.
        /// </summary>
        private string ProcessMessage5(string message)
        {
            var singleData = JsonConvert.DeserializeObject<ReturnData>(message);
            if (singleData.Msg == "success")
            {
                return message;
            }
            else
            {
                return ResponseData13(0, "", "", 0, 0, "", "9999", "failed");
            }
        }
        /// <summary>
        /// 登入游戏返回
        /// </summary>
        /// <param name="path">游戏网址</param>
        /// <param name="status">返回状态（"0000"正确，其他都错误）</param>
        /// <param name="err_text">回传错误信息（可任意填上英文，做为除错用，玩家不会看到）</param>
        /// <returns></returns>
        public static string ResponseData13(int gameid, string icon, string icon2, long startTime, long endTime, string path, string status, string err_text)
        {
            //回传的资料
            var respon = new
            {
                gameId = gameid,
                iconUrl = icon,
                iconUrlOnClick = icon2,
                startTimeStamp = startTime,
                endTimeStamp = endTime,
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
            public long StartTime;
            public long EndTime;
            public int GameId;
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
        }
    }
}
