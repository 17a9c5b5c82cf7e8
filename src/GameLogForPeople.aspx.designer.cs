namespace houtai
{
    public partial class GameLogForPeople
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.HiddenField hid_lang;
        protected global::System.Web.UI.WebControls.HiddenField parent;
        protected global::System.Web.UI.WebControls.HiddenField seqNo;
        protected global::System.Web.UI.WebControls.HiddenField language;
        protected global::System.Web.UI.WebControls.HiddenField userId;
        protected global::System.Web.UI.WebControls.HiddenField hide_gameModuleId;
        protected global::System.Web.UI.WebControls.HiddenField modeValue;
        protected global::System.Web.UI.WebControls.Label accountSecond;
        protected global::System.Web.UI.WebControls.DropDownList gameModule;
        protected global::System.Web.UI.WebControls.TextBox likeMode;
        protected global::System.Web.UI.WebControls.TextBox roundIdTb;
        protected global::System.Web.UI.WebControls.TextBox beginDate;
        protected global::System.Web.UI.WebControls.TextBox endDate;
    }
}
