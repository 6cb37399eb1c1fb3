/*
 * Runs a web form that registers a sentiment search and shows its stored report. The Register
 * button reads the form fields and saves a customer record, then writes the new ID into the
 * company-ID box. The Report button parses that box and writes the stored report into the
 * response. Each helper reloads settings.xml and re-initialises the shared DBAccess singleton
 * before it touches the database.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;

using log4net;

namespace ZENTENOR
{
    public partial class SentimentAnalysis : System.Web.UI.Page
    {
        private static readonly log4net.ILog logger = LogManager.GetLogger(typeof(SentimentAnalysis));

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void tbRegister_Click(object sender, EventArgs e)
        {
            // Int32.Parse throws a FormatException if either drop-down holds a non-numeric value,
            // and the classifier number is cast to the enum unchecked. The returned ID goes into
            // tbCompanyId so that a later Report click can read it back.
            tbCompanyId.Text = this.Register(tbCompanyName.Text, tbEmail.Text, tbKeyword.Text, (Classifier)Int32.Parse(
                ddClassifier.SelectedValue), Int32.Parse(ddLimit.SelectedValue)).ToString();
        }

        /// <summary>
        /// Stores a new DBCustomer through DBAccess and returns the ID it holds after Save, in the
        /// same way as RegisterSentimentSearch in the web service.
        /// </summary>
        private long Register(string sCustomerName, string sEmail, string sKeyword, Classifier classifier, int limit)
        {
            // The settings file is looked for next to the assembly that holds SentimentAnalysisWS.
            string programDirectory = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SentimentAnalysisWS)).Location);
            string configPath = string.Format("{0}\\settings.xml", programDirectory);

            ConfigReader conf = ConfigReader.Instance;
            conf.Load(configPath);

            DBAccess da = DBAccess.Instance;
            da.Init(conf.Database);


            DBCustomer customer = new DBCustomer(da);
            customer.CompanyName = sCustomerName;
            customer.Email = sEmail;
            customer.Keyword = sKeyword;
            customer.Limit = limit;
            customer.Classifier = classifier;

            customer.Save();
            return customer.ID;
        }

        /// <summary>
        /// Looks up the customer by ID and returns whatever report DBAccess.GetReport builds for
        /// it.
        /// </summary>
        private string GetSentiment(long id)
        {
            string report = string.Empty;
            string programDirectory = System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(SentimentAnalysisWS)).Location);
            string configPath = string.Format("{0}\\settings.xml", programDirectory);

            ConfigReader conf = ConfigReader.Instance;
            conf.Load(configPath);

            DBAccess da = DBAccess.Instance;
            da.Init(conf.Database);

            DBCustomer customer = da.GetCustomer(id);
            report = da.GetReport(customer);
            return report;
        }

        protected void tbReset_Click(object sender, EventArgs e)
        {
            tbCompanyName.Text = String.Empty;
            tbEmail.Text = String.Empty;
            tbKeyword.Text = String.Empty;
            // Restores the limit to "100" and the classifier to "1" and sets the hidden companyid
            // field to "0"; tbCompanyId itself keeps its text.
            ddLimit.SelectedValue = "100";
            companyid.Value = "0";
            ddClassifier.SelectedValue = "1";
        }

        protected void tbReport_Click(object sender, EventArgs e)
        {
            long id;
            // Empty or non-numeric text in the ID box is ignored, so nothing is written.
            if (Int64.TryParse(tbCompanyId.Text, out id))
            {
                String report = GetSentiment(id);
                Response.Write(report);
            }
        }
    }
}
