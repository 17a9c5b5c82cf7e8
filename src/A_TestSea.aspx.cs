/*
 * Decrypts the request's x parameter with the AES key and IV of the fixed "dh" transfer
 * configuration and reads the JSON into ReceiveData55. For actions 1, 2 or 3 it answers with
 * status "0000" and a balance computed from the payload.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using houtai.Core.Handler;
using Backstage.Core;
using Newtonsoft.Json;

namespace houtai
{
    public partial class A_TestSea : BasePageNoAuth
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
			// The dictionary indexer throws KeyNotFoundException when the request carries no x
			// parameter.
			string x = data["x"];
			TransCfg cfg = await Utility.FindTransCfg("dh");
			if (cfg == null) return;
			string plainText = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
			ReceiveData55 singleData = JsonConvert.DeserializeObject<ReceiveData55>(plainText);
			// Any other action value ends the request without writing a response. Example: now
			// 100.50 and win 20 give a balance of 120.50.
			if (singleData.action == 3 || singleData.action == 2 || singleData.action == 1)
			{
				Response.Write(ResponseData55("0000", singleData.now + singleData.win));
			}
		}

        /// <summary>
        /// 返回余额
        /// </summary>
        /// <param name="status">返回状态（"0000"正确，其他都错误）</param>
        /// <param name="balance">余额</param>
        /// <returns></returns>
        public static string ResponseData55(string status, decimal balance)
        {
            //回传的资料
            var respon = new
            {
                status,
                balance
            };

            //Json字串回传
            return JsonConvert.SerializeObject(respon);
        }

        /// <summary>
        /// Fields are filled by name from the decrypted JSON, and a field missing from it stays 0.
        /// </summary>
        public class ReceiveData55
        {
            public int action;
            public decimal win;
            public decimal now;
        }
    }
}
