namespace ZENTENOR
{
    public partial class SentimentAnalysis
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label Label5;
        protected global::System.Web.UI.WebControls.TextBox tbCompanyId;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.TextBox tbCompanyName;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.TextBox tbEmail;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.TextBox tbKeyword;
        protected global::System.Web.UI.WebControls.Label Label6;
        protected global::System.Web.UI.WebControls.DropDownList ddClassifier;
        protected global::System.Web.UI.WebControls.Label Label4;
        protected global::System.Web.UI.WebControls.DropDownList ddLimit;
        protected global::System.Web.UI.WebControls.HiddenField companyid;
        protected global::System.Web.UI.WebControls.Button tbRegister;
        protected global::System.Web.UI.WebControls.Button tbReset;
        protected global::System.Web.UI.WebControls.Button tbReport;
    }
}
