/*
 * Decrypts x with the transfer configuration chosen by dc into a Message and maps its lang to a
 * page culture string. It then fills hidden fields, a label and the gameModule dropdown for the
 * player's game log view.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using System.Data;
using Backstage.Core;

namespace houtai
{
    public partial class GameLogForPeople : Page
    {
        private int mode11 = -1;

		protected async void Page_Load(object sender, EventArgs e)
        {
			string x = Request["x"];
			string dc = Request["dc"];
			TransCfg cfg = await Utility.FindTransCfg(dc);
			if (cfg == null) return;
			string abc = Utility.AesDecryptBase64(x, cfg.AES_KEY, cfg.AES_IV);
			Message m = JsonConvert.DeserializeObject<Message>(abc);
			string lang = "en-us";
            // Unknown or missing languages keep the en-us default; for example, "th" becomes
            // "en-th".
            switch (m != null && m.lang != null ? m.lang.ToString() : "")
            {
                case "en": lang = "en-us"; break;
                case "zh-cn": lang = "zh-cn"; break;
                case "th": lang = "en-th"; break;
                case "id": lang = "en-id"; break;
                case "vi": lang = "en-VN"; break;
                case "my": lang = "en-MM"; break;
                case "ko-KR": lang = "ko-KR"; break;
                case "ru": lang = "ru-ru"; break;
                default: break;
            }
            if (m != null && m.lang != null && m.uid != null)
            {
                hid_lang.Value = lang;
                accountSecond.Text = m.uid;
				userId.Value = (await Utility.GetUserIdByUid(m.uid, m.parent)).ToString();
				language.Value = m.lang.ToString();
                modeValue.Value = m.gType.ToString();
                // m.parent must be non-null here, since calling ToString on a null reference
                // throws.
                parent.Value = m.parent.ToString();
                seqNo.Value = m.seqNo.ToString();

                List<string> modes = Utility.GetModeList(m.lang, false, true);
                DataSet ds = new DataSet();
                ds.Tables.Add("stu");
                ds.Tables["stu"].Columns.Add("stuNo", typeof(int));
                ds.Tables["stu"].Columns.Add("stuName", typeof(string));
                ds.Tables["stu"].Rows.Add(0, "All");
                // Dropdown value 0 ("All") lines up with the leading -1 in the comma list, and row
                // i+1 lines up with the id at position i+1. Example: modes "7_Alpha" and "9_Beta"
                // give the list "-1,7,9" and the rows 0 All, 1 Alpha, 2 Beta.
                hide_gameModuleId.Value += "-1";
                for (int i = 0; i < modes.Count; i++)
                {
                    // Each mode entry must contain '_', otherwise reading index 1 throws.
                    string[] modeNameArr = modes[i].Split('_');
                    hide_gameModuleId.Value += "," + modeNameArr[0];
                    ds.Tables["stu"].Rows.Add(i + 1, modeNameArr[1]);
                }
                gameModule.DataSource = ds.Tables["stu"];
                gameModule.DataValueField = "stuNo";
                gameModule.DataTextField = "stuName";
                gameModule.DataBind();
            }
        }
    }
    /// <summary>
    /// Target of the decrypted JSON; fields absent from it keep their default values.
    /// </summary>
    class Message
    {
        public int action;
        public long ts;
        public string lang;
        public string parent;
        public string uid;
        public int gType;
        public long seqNo;
    }
}
