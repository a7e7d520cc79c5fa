/*
 * Renders data from a SharePoint list as one of five visuals: a horizontal or vertical bullet
 * graph drawn by a Google Chart image URL, a KPI indicator image with labels, a colored tile, or
 * an animated jQuery easy-pie-chart gauge. Personalizable properties set in the web part editor
 * choose the site, list, view, columns, ranges, colors and text. CreateChildControls decides
 * whether the part is disabled, reads the SharePoint major version and, for gauges, registers the
 * script includes. OnPreRender stamps the install date once. RenderContents then parses options,
 * checks a license key or trial period, totals or picks the list values, and builds the HTML in
 * the lit field and a trace log in dmp, writing both at the end.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using System.Collections;
using Microsoft.Win32;
using System.Web;
using System.Security.Principal;
using System.IO;
using System.Globalization;
using Microsoft.SharePoint.WebControls;
using System.Configuration;

namespace RenlaNix
{
    /// <summary>
    /// Web part whose three overrides run in page order and share the isDisabled and SPVersion
    /// fields set in CreateChildControls; RenderContents does all data access and output.
    /// </summary>
    public class BravaTra : System.Web.UI.WebControls.WebParts.WebPart
    {

        #region personalized properties
        /// <summary>
        /// Picks the RenderContents branch: both BulletGraph values produce the chart image, while
        /// KPI, Tile and Gauge share one red/yellow/green color decision and differ only in markup.
        /// </summary>
        public enum KPITypes
        {
            BulletGraph,
            BulletGraph_vertical,
            KPI,
            Tile,
            Gauge
        }
        protected string _SiteName = "";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Site Name")]
        [WebDescription("Enter the name of the site")]
        public string SiteName
        {
            get { return _SiteName; }
            set { _SiteName = value; }
        }

        protected string _ListName = "";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("List Name")]
        [WebDescription("Enter the name of the list")]
        public string ListName
        {
            get { return _ListName; }
            set { _ListName = value; }
        }

        /// <summary>
        /// When empty, RenderContents reads list.Items; otherwise the named view's query limits and
        /// filters the rows that are totaled.
        /// </summary>
        protected string _ViewName = "";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("View Name")]
        [WebDescription("Enter the name of the List View (optional)")]
        public string ViewName
        {
            get { return _ViewName; }
            set { _ViewName = value; }
        }

        /// <summary>
        /// Compared with each item's Title case-insensitively; when one matches, that item's values
        /// replace the column totals, and if several match the last one wins.
        /// </summary>
        protected string _ItemName = "";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("List Item Title (optional)")]
        [WebDescription("Enter the title of the List item to be selected")]
        public string ItemName
        {
            get { return _ItemName; }
            set { _ItemName = value; }
        }

        /// <summary>
        /// When empty, the number of items read is used as the actual value; when set, the column
        /// must exist or nothing is drawn.
        /// </summary>
        protected string _ActField = "";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Actual Value List Column Name")]
        [WebDescription("Enter the name of the list column containing the actual data value(s) to be mapped")]
        public string ActField
        {
            get { return _ActField; }
            set { _ActField = value; }
        }

        /// <summary>
        /// In KPI, Tile and Gauge modes a set reference column replaces the second range value as
        /// the goal; in bullet graphs a non-zero reference draws a marker line.
        /// </summary>
        protected string _CmpField = "";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Reference Value List Column Name")]
        [WebDescription("Enter the optional name of the list column containing the reference data value(s) to be mapped")]
        public string CmpField
        {
            get { return _CmpField; }
            set { _CmpField = value; }
        }
        protected KPITypes _KPI = KPITypes.BulletGraph;
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Graph Type")]
        [WebDescription("select either the Bullet Graph or the KPI Indicator")]
        public KPITypes KPI
        {
            get { return _KPI; }
            set { _KPI = value; }
        }
        protected bool _KPIReverse = false;
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Reverse KPI Indicators")]
        [WebDescription("display indicators in reverse order (low=green, high=red")]
        public bool KPIReverse
        {
            get { return _KPIReverse; }
            set { _KPIReverse = value; }
        }

        /// <summary>
        /// Split on commas or semicolons and parsed with the invariant culture; the third value is
        /// the bullet graph axis maximum, and KPI mode reads only the first two.
        /// </summary>
        protected string _RangeValues = "50,75,100";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Range Values")]
        [WebDescription("Enter the Range values spearated by commas")]
        public string RangeValues
        {
            get { return _RangeValues; }
            set { _RangeValues = value; }
        }

        /// <summary>
        /// Three colors, one per range band of the bullet graph, written into the chart URL as
        /// given, so no leading hash sign.
        /// </summary>
        protected string _RangeColors = "a3a3a3,c3c3c3,dddddd";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Range Colors")]
        [WebDescription("Enter the Range colors (Hex RGB), separated by commas")]
        public string RangeColors
        {
            get { return _RangeColors; }
            set { _RangeColors = value; }
        }

        /// <summary>
        /// Also used as the tile's width and height, the gauge diameter and the caption width.
        /// </summary>
        protected int _ChartWidth = 250;
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Chart width (px)")]
        [WebDescription("Enter the Chart width in pixels")]
        public int ChartWidth
        {
            get { return _ChartWidth; }
            set { _ChartWidth = value; }
        }
        /// <summary>
        /// Also passed to the gauge as its ring line width.
        /// </summary>
        protected int _BarWidth = 7;
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Bullet Graph Bar Width (px)")]
        [WebDescription("Enter the Bullet Graph bar width in pixels")]
        public int BarWidth
        {
            get { return _BarWidth; }
            set { _BarWidth = value; }
        }
        protected bool _CenterChart = false;
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Center Chart")]
        [WebDescription("Horizontally center the chart in the available space")]
        public bool CenterChart
        {
            get { return _CenterChart; }
            set { _CenterChart = value; }
        }

        protected string _ActColor = "000000";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Actual Value Bar Color")]
        [WebDescription("Actual value bar color (Hex RGB)")]
        public string ActColor
        {
            get { return _ActColor; }
            set { _ActColor = value; }
        }
        protected string _RefColor = "cc0000";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Reference Value Color")]
        [WebDescription("Reference value color (Hex RGB)")]
        public string RefColor
        {
            get { return _RefColor; }
            set { _RefColor = value; }
        }

        /// <summary>
        /// For bullet and KPI graphs the text may hold {actual} and {reference}, and a suffix after
        /// a pipe sets the number format, as in "Total {actual}|n0".
        /// </summary>
        protected string _Caption = "";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Chart Caption")]
        [WebDescription("Enter an optional chart caption")]
        public string Caption
        {
            get { return _Caption; }
            set { _Caption = value; }
        }
        protected string _LabelFormat = "";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Label Format")]
        [WebDescription("Enter an optional axis label format")]
        public string LabelFormat
        {
            get { return _LabelFormat; }
            set { _LabelFormat = value; }
        }

        /// <summary>
        /// Appended to the style block for every graph type, after any css option.
        /// </summary>
        protected string _GaugeCSS = "";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Webpart CSS Style")]
        [WebDescription("Enter the optional CSS style for the gauge")]
        public string GaugeCSS
        {
            get { return _GaugeCSS; }
            set { _GaugeCSS = value; }
        }

        /// <summary>
        /// Normally two labels separated by a semicolon, goal then actual; a leading equals sign
        /// shows only text, and with pipes three texts are chosen by the green, yellow or red
        /// state.
        /// </summary>
        protected string _Localization = "Goal;Actual";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Localization")]
        [WebDescription("Enter the localized UI strings")]
        public string Localization
        {
            get { return _Localization; }
            set { _Localization = value; }
        }

        /// <summary>
        /// Pipe-separated name=value pairs; RenderContents recognizes captionstyle, link, target,
        /// alt, css and trace.
        /// </summary>
        protected string _Options = "";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("Options")]
        [WebDescription("Enter the optional web part options as needed")]
        public string Options
        {
            get { return _Options; }
            set { _Options = value; }
        }


        /// <summary>
        /// Dash-separated key; when empty RenderContents falls back to the AEBG and AEWB
        /// appSettings entries and then to a License.txt file.
        /// </summary>
        protected string _LicenseKey = "";
        [Personalizable()]
        [WebBrowsable(true)]
        [WebDisplayName("License Key")]
        [WebDescription("Enter your Product License Key")]
        public string LicenseKey
        {
            get { return _LicenseKey; }
            set { _LicenseKey = value; }
        }

        /// <summary>
        /// Stays at MinValue until the first OnPreRender saves the current time; the 30 day trial
        /// is counted from it.
        /// </summary>
        protected DateTime _InstallDate = DateTime.MinValue;
        [Personalizable()]
        [WebBrowsable(false)]
        [WebDisplayName("Install Date")]
        public DateTime InstallDate
        {
            get { return _InstallDate; }
            set { _InstallDate = value; }
        }

        #endregion
        /// <summary>
        /// HTML built up during RenderContents and written once at its end.
        /// </summary>
        private string lit = "";
        /// <summary>
        /// Trace log of list items; written inside a ul only when trace is on.
        /// </summary>
        private string dmp = "";
        /// <summary>
        /// Set only by the trace option in RenderContents, so trace lines guarded by it earlier in
        /// the page cycle see it false on a new instance.
        /// </summary>
        private bool trace = false;
        /// <summary>
        /// Static, so it is shared by every instance of the part in the application and holds
        /// whichever trial message was written last.
        /// </summary>
        public static string licenseInfo = "";
        /// <summary>
        /// SharePoint farm build major version; 15 selects layouts images for the KPI icons and 16
        /// adds a key check.
        /// </summary>
        private int SPVersion;
        /// <summary>
        /// Checked first by the other overrides so a disabled part registers no scripts and renders
        /// nothing.
        /// </summary>
        private bool isDisabled;

        public BravaTra()
        {

        }

        /// <summary>
        /// Returns a collection with a single MyEditor part whose ID is built from this part's ID,
        /// so several parts on a page get distinct editor IDs.
        /// </summary>
        public override EditorPartCollection CreateEditorParts()
        {
            ArrayList editorParts = new ArrayList();
            MyEditor editorPart = new MyEditor();
            editorPart.ID = this.ID + "_editorPart";
            editorParts.Add(editorPart);
            return new EditorPartCollection(editorParts);
        }

        protected override void CreateChildControls()
        {
            // A query string of AEdisabled=1 turns off every such part on the page, while a title
            // ending in /disabled turns off only this one.
            isDisabled = (Page.Request.QueryString["AEdisabled"] == "1") || Title.EndsWith("/disabled");

            if (isDisabled)
            {
                return;
            }
            dmp += "<li><b>CreateChildControls</b>";
            // Sets the classes on the outer tag that WebPart renders around RenderContents output.
            CssClass = "AEBG AEWebpart";
            SPVersion = Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion.Major;
            if (trace)
            {
                dmp += "<li>SP Version=" + SPVersion;
            }
            // Only the gauge needs jQuery and the pie chart plugin; other types emit plain HTML or
            // an image.
            if (_KPI == KPITypes.Gauge)
            {
                bool bIncludejQuery = true;
                bool bIncludejQueryFromGoogle = false;
                string jqueryUrl = "";
                // A non-empty URL is used as given and "none" keeps jQuery out; with the values
                // set just above, the cdnjs copy in the last branch is picked.
                if (!string.IsNullOrEmpty(jqueryUrl))
                {
                    if (jqueryUrl == "none")
                    {
                        bIncludejQuery = false;
                    }
                    if (trace)
                    {
                        dmp += "<li>jQuery Url=" + jqueryUrl;
                    }
                }
                else if (bIncludejQueryFromGoogle)
                {
                    jqueryUrl = "https://ajax.googleapis.com/ajax/libs/jquery/1.7.2/jquery.min.js";
                }
                else
                {
                    jqueryUrl = "//cdnjs.cloudflare.com/ajax/libs/jquery/2.1.3/jquery.min.js";
                }
                // Keyed by the URL; RegisterClientScriptBlock adds a given type and key only once,
                // so several gauge parts on one page share one include.
                if (!Page.ClientScript.IsClientScriptBlockRegistered(jqueryUrl))
                {
                    if (bIncludejQuery)
                    {
                        string scriptinclude = String.Format("<script language='javascript' src='{0}'></script>", jqueryUrl);
                        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), jqueryUrl, scriptinclude);
                    }
                }
                // Registered after jQuery so the plugin's script tag follows it in the page, since
                // the plugin extends jQuery.
                string pieUrl = "http://rendro.github.io/easy-pie-chart/javascripts/jquery.easy-pie-chart.js";
                if (!Page.ClientScript.IsClientScriptBlockRegistered(pieUrl))
                {
                    string scriptinclude = String.Format("<script language='javascript' src='{0}'></script>", pieUrl);
                    Page.ClientScript.RegisterClientScriptBlock(this.GetType(), pieUrl, scriptinclude);
                }
            }
        }
        /// <summary>
        /// Saves the install date on the first render so the trial period has a start point.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            if (isDisabled)
            {
                return;
            }

            dmp += "<li><b>PreRender</b>";
            bool hasWebPartManager = false;
            try
            {
                // A failure to find the manager is shown in the output instead of stopping the
                // render.
                System.Web.UI.WebControls.WebParts.WebPartManager  wpm = System.Web.UI.WebControls.WebParts.WebPartManager.GetCurrentWebPartManager(Page);
                hasWebPartManager = wpm != null;
            }
            catch (Exception ex)
            {
                lit += "Web Part Manager:" + HttpUtility.HtmlEncode(ex.Message);
            }
            if (InstallDate == DateTime.MinValue)
            {
                InstallDate = DateTime.Now;
                // SetPersonalizationDirty needs a WebPartManager, so the call is made only when
                // one was found; otherwise the date is not persisted and is set again on a later
                // request.
                if (hasWebPartManager)
                {
                    this.SetPersonalizationDirty();
                }
            }

        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (isDisabled)
            {
                return;
            }
            dmp += "<li><b>Render</b>";
            string css = "";
            string link = "";
            string alt = "";
            string target = "";
            string capstyle = "";
            // For example "link=/sites/a|target=blank|trace=1" gives link "/sites/a", target
            // "blank" and trace on; an entry without an equals sign gets an empty value, and names
            // match case-insensitively.
            string[] options = _Options.Split('|');
            foreach (string option in options)
            {
                string n = option;
                string v = "";
                int i = n.IndexOf("=");
                // Requiring i > 0 keeps an entry that starts with an equals sign whole as its
                // name, so it matches no option.
                if (i > 0)
                {
                    v = n.Substring(i + 1);
                    n = n.Substring(0, i);
                }
                switch (n.ToLower())
                {
                    case "captionstyle":
                        capstyle = v;
                        break;
                    case "link":
                        link = v;
                        break;
                    case "target":
                        target = v;
                        break;
                    case "alt":
                        alt = v;
                        break;
                    case "css":
                        css = v;
                        break;
                    case "trace":
                        trace = (v == "1");
                        break;
                }
                // Every entry, known or not, is added to the trace log.
                dmp += "<li>Option " + HttpUtility.HtmlEncode(n) + "=" + HttpUtility.HtmlEncode(v);
            }

            // Status or error text written below the output; cleared only when a license key
            // passes every check.
            string class_operator = "";

            // Stays zero unless the trial or key is valid; zero stops rendering at the check
            // below.
            int cnt_rs = 0;
            string sLicenseKey = _LicenseKey;
            if (string.IsNullOrEmpty(sLicenseKey))
            {
                sLicenseKey = System.Configuration.ConfigurationSettings.AppSettings["AEBG"];
            }
            if (string.IsNullOrEmpty(sLicenseKey))
            {
                sLicenseKey = System.Configuration.ConfigurationSettings.AppSettings["AEWB"];
            }
            if (string.IsNullOrEmpty(sLicenseKey))
            {
                //file license?
                try
                {
                    // MapPath gives the physical layouts folder; cutting at its last backslash
                    // gives the parent, so "...\TEMPLATE\LAYOUTS" becomes
                    // "...\TEMPLATE\Features\RenlaNix\License.txt".
                    string path = System.Web.HttpContext.Current.Server.MapPath("~\\_layouts");
                    int n1 = path.LastIndexOf("\\");
                    string path1 = path.Substring(0, n1) + "\\Features\\RenlaNix\\License.txt";
                    System.IO.StreamReader reader = new System.IO.StreamReader(path1);
                    sLicenseKey = reader.ReadToEnd();
                    reader.Close();
                }
                catch (Exception ex)
                {
                    if (trace)
                    {
                        dmp += "<li>License File Read Error:" + HttpUtility.HtmlEncode(ex.Message);
                    }
                }
            }

            if (string.IsNullOrEmpty(sLicenseKey))
            {
                //trial version
                TimeSpan sp = DateTime.Now - _InstallDate;
                // Days count whole days since InstallDate; 10 days after install this shows 20
                // days left, and the trial still runs on day 30 but stops on day 31.
                if (sp.Days > 30)
                {
                    class_operator = "30 day Evaluation period has expired!";
                }
                else
                {
                    cnt_rs = 4;
                    licenseInfo = "30 day Evaluation period: " + (30 - sp.Days).ToString() + " days left";
                }
            }
            else
            {
                try
                {
                    licenseInfo = "";
                    // Starts as invalid and is cleared only after every check passes.
                    class_operator = "Invalid License Key";
                    string[] _lcode = sLicenseKey.Split('-');
                    // && binds tighter than ||, so an AEBG key needs "2" in its second part while
                    // an AEWB key skips that check.
                    if (_lcode[0] == "AEBG" && _lcode[1] == "2" || _lcode[0] == "AEWB")
                    {
                        // Parts three and four must be integers; int.Parse throws on anything else
                        // and lands in the catch below.
                        int salt1 = int.Parse(_lcode[2]);
                        int salt2 = int.Parse(_lcode[3]);
                        // On a farm with major version 16 the fourth part must reach this
                        // threshold.
                        if (SPVersion == 16 && salt2 < 27254)
                        {
                            class_operator = "No valid SP 2016 License Key";
                        }
                        else
                        {
                            int flag = int.Parse(_lcode[4]);
                            // The sixth part must equal the sum of parts three and four modulo 99;
                            // for 100 and 200 that is 300 % 99 = 3.
                            int chksum1 = (salt1 + salt2) % 99;
                            if (chksum1 == int.Parse(_lcode[5]))
                            {
                                DateTime rdate = new DateTime(1951, 10, 17);
                                // Days elapsed since a fixed reference date; the key is valid
                                // while this count does not exceed the fourth part.
                                TimeSpan ts = (DateTime.Now - rdate);
                                int i1 = ts.Days;
                                if (i1 <= salt2)
                                {
                                    class_operator = "";
                                    cnt_rs = 4;
                                    // A fifth part of 11 marks an evaluation key and shows the
                                    // days remaining, for example 40 when the fourth part is 40
                                    // past today's count.
                                    if (flag == 11)
                                    {
                                        class_operator = "Evaluation copy:" + (salt2 - i1).ToString() + " days left";
                                    }
                                }
                                else
                                {
                                    class_operator = "Trial License has expired!";
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Reached when the key has too few parts or a part is not a number.
                    class_operator = "License Key Error";
                }
            }

            // Without a valid trial or key only the status and evaluation notice are written and
            // no list data is read.
            if (cnt_rs == 0)
            {
                writer.Write(class_operator + "<br><b><a href='http://www.northwind.example/apps/page.asp?Q=5751'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2015 <a href='http://www.northwind.example'>NORTHWIND LABS</a>)");
                return;
            }

            try
            {
                // A named site is opened with OpenWeb and disposed below; the context web belongs
                // to SharePoint, which is why it is disposed only when a site name was given.
                SPWeb oWeb = null;
                if (!string.IsNullOrEmpty(this._SiteName))
                {
                    oWeb = SPContext.Current.Site.OpenWeb(this._SiteName);
                }
                else
                {
                    oWeb = SPContext.Current.Web;
                }
                if (!string.IsNullOrEmpty(this._ListName))
                {
                    try
                    {
                        SPListItemCollection itmc = null;
                        // Lists and Views indexers throw when the name is missing, which the catch
                        // below reports as list not found.
                        SPList list = oWeb.Lists[this._ListName];
                        if (!string.IsNullOrEmpty(_ViewName))
                        {
                            SPView view = list.Views[_ViewName];
                            itmc = list.GetItems(view);
                        }
                        else
                        {
                            itmc = list.Items;
                        }
                        double itemAct = 0;
                        double itemRef = 0;
                        double refVal = 0;
                        double sumAct = 0;
                        double actVal = 0;
                        double maxAct = 0;
                        double sumRef = 0;
                        double maxRef = 0;
                        int cnt = 0;
                        bool bColumnsFound = true;
                        bool bNamedItem = false;
                        // The number format comes from the AEBG_NumberFormat appSetting,
                        // defaulting to "n", which shows 1234.5 as 1,234.50 under an English
                        // culture.
                        string format = System.Configuration.ConfigurationSettings.AppSettings["AEBG_NumberFormat"];
                        if (string.IsNullOrEmpty(format))
                        {
                            format = "n";
                        }
                        // A configured but missing column adds a message and skips all totals, so
                        // only the messages are shown.
                        if (!string.IsNullOrEmpty(_ActField) && !list.Fields.ContainsField(_ActField))
                        {
                            lit += "<p>Actual Data List column not specified or not found:" + HttpUtility.HtmlEncode(_ActField) + "</p>";
                            bColumnsFound = false;
                        }
                        if (!string.IsNullOrEmpty(_CmpField) && !list.Fields.ContainsField(_CmpField))
                        {
                            lit += "<p>Reference Data List column not specified or not found:" + HttpUtility.HtmlEncode(_CmpField) + "</p>";
                            bColumnsFound = false;
                        }
                        if (bColumnsFound)
                        {
                            foreach (SPListItem itm in itmc)
                            {
                                cnt++;
                                // Reset for every item so a matching named item with an empty
                                // column reports 0, not the previous item's value.
                                itemAct = 0;
                                itemRef = 0;
                                if (!string.IsNullOrEmpty(_ActField) || !string.IsNullOrEmpty(_CmpField))
                                {
                                  try
                                  {
                                    if (!string.IsNullOrEmpty(_ActField) && itm[_ActField] != null)
                                    {
                                        if (trace)
                                        {
                                            dmp += "<li>ActField=";
                                        }
                                        string s = itm[_ActField].ToString();
                                        if (trace)
                                        {
                                            dmp += HttpUtility.HtmlEncode(s);
                                        }
                                        // Currency and lookup-style text loses everything up to
                                        // its first hash sign, so "3;#12.5" becomes "12.5"; text
                                        // with no hash keeps all of it because IndexOf returns -1
                                        // and Remove removes nothing.
                                        if (itm.Fields[_ActField].Type == SPFieldType.Currency)
                                        {
                                           
                                            s = s.Remove(0, (s.IndexOf("#") + 1));
                                            itemAct = Convert.ToDouble(s, CultureInfo.InvariantCulture);

                                        }
                                        else if (s.Contains(";#"))
                                        {
                                            s = s.Remove(0, (s.IndexOf("#") + 1));
                                            itemAct = Convert.ToDouble(s, CultureInfo.InvariantCulture);
                                        }
                                        else
                                        {
                                            // Other values are unboxed as double, so a column
                                            // whose value is another type throws and the catch
                                            // below adds a message.
                                            itemAct = (double)itm[_ActField];
                                        }
                                        // Both maxima start at 0 and appear only in the trace log.
                                        if (itemAct > maxAct)
                                        {
                                            maxAct = itemAct;
                                        }
                                        sumAct += itemAct;
                                    }
                                    if (!string.IsNullOrEmpty(_CmpField) && (itm[_CmpField] != null))
                                    {
                                        if (trace)
                                        {
                                            dmp += "<li>CmpField=";
                                        }
                                        string s = itm[_CmpField].ToString();
                                        if (trace)
                                        {
                                            dmp += HttpUtility.HtmlEncode(s);
                                        }
                                        if (itm.Fields[_CmpField].Type == SPFieldType.Currency)
                                        {
                                                                                 s = s.Remove(0, (s.IndexOf("#") + 1));
                                                itemRef = Convert.ToDouble(s, CultureInfo.InvariantCulture);

                                        }
                                        else
                                        {
                                            itemRef = (double)itm[_CmpField];
                                        }
                                        if (itemRef > maxRef)
                                        {
                                            maxRef = itemRef;
                                        }
                                            
                                        sumRef += itemRef;
                                    }
                                  }
                                  catch (Exception ex)
                                  {
                                      // An error leaves lit non-empty, which stops the graph from
                                      // being drawn unless trace is on.
                                      lit += "<br>Actual Data or Reference Data column error:" + HttpUtility.HtmlEncode(_ActField);
                                      if (trace)
                                      {
                                          dmp += "<li>" + HttpUtility.HtmlEncode(ex.Message);
                                      }
                                  }
                                }
                                if (!string.IsNullOrEmpty(_ItemName))
                                {
                                    string itemName = Convert.ToString(itm["Title"]);
                                    // Convert.ToString turns a null Title into an empty string, so
                                    // untitled items never match a non-empty name.
                                    if (itemName.ToLower() == _ItemName.ToLower())
                                    {
                                        actVal = itemAct;
                                        refVal = itemRef;
                                        bNamedItem = true;
                                    }
                                }
                            }
                            // With no actual column the item count is the actual value, so seven
                            // items give an actual of 7.
                            if (string.IsNullOrEmpty(_ActField))
                            {
                                sumAct = cnt;
                            }
                            // The graph is built only when no error messages were collected, or
                            // always when tracing; in trace mode the messages stay in front of the
                            // graph.
                            if ((lit == "") || trace)
                            {
                                if (trace)
                                {
                                    dmp += "count=" + cnt.ToString() + "<br />";
                                    dmp += "SumAct=" + sumAct.ToString() + "<br />";
                                    dmp += "MaxAct=" + maxAct.ToString() + "<br />";
                                    dmp += "SumRef=" + sumRef.ToString() + "<br />";
                                        dmp += "MaxRef=" + maxRef.ToString() + "<br />";

                                }
                                // Without a matching named item the column sums are used.
                                if (!bNamedItem)
                                {
                                    actVal = sumAct;
                                    refVal = sumRef;
                                }
                                if (trace)
                                {
                                    dmp += "ActVal=" + actVal.ToString() + "<br />";
                                    dmp += "RefVal=" + refVal.ToString() + "<br />";
                                }
                                if (!trace)
                                {
                                    lit = "";
                                }
                                // Either delimiter works, so "50;75,100" gives the same ranges as
                                // "50,75,100".
                                char[] delimiterChars = { ',', ';' };
                                string[] clrs = _RangeColors.Split(delimiterChars);
                                string[] vals = _RangeValues.Split(delimiterChars);
                                double v1 = 50;
                                double v2 = 75;
                                double v3 = 100;
                                // A failed parse keeps the defaults for that value and the ones
                                // after it, so "40,x,90" gives 40, 75 and 100; too few entries
                                // throw and are caught the same way.
                                try
                                {
                                    v1 = Double.Parse(vals[0],CultureInfo.InvariantCulture); 
                                    v2 = Double.Parse(vals[1],CultureInfo.InvariantCulture);
                                    if (_KPI != KPITypes.KPI)
                                    {
                                        v3 = Double.Parse(vals[2],CultureInfo.InvariantCulture);
                                    }
                                }
                                catch
                                {
                                    lit += "<p>Invalid Range Values:" + HttpUtility.HtmlEncode(_RangeValues) + "</p>";
                                }

                                if (!string.IsNullOrEmpty(link))
                                {
                                    string js = "";
                                    // The link is encoded for a JavaScript string and then for an
                                    // HTML attribute because it sits inside a single-quoted
                                    // onClick attribute.
                                    string jsLink = HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(link));
                                    // Only the exact value "blank" opens a new window; anything
                                    // else navigates the current one.
                                    if (target == "blank")
                                    {
                                        js = " onClick='window.open(\"" + jsLink + "\")'";
                                    }
                                    else
                                    {
                                        js = " onClick='window.location.href=\"" + jsLink + "\"'";
                                    }
                                    string tit = "";
                                    if (!string.IsNullOrEmpty(alt))
                                    {
                                        tit = " title='" + HttpUtility.HtmlAttributeEncode(alt) + "'";
                                    }

                                    lit += "<div style='cursor:pointer'" + js + tit + ">";
                                }

                                if (_KPI == KPITypes.KPI || _KPI==KPITypes.Tile || _KPI==KPITypes.Gauge)
                                {
                                   
                                    // The goal is the reference value when a reference column is
                                    // set, otherwise the second range value.
                                    double vmax = v2;
                                    if (!string.IsNullOrEmpty(_CmpField))
                                    {
                                        vmax = refVal;
                                    }
                                    string color = "red";
                                    string hclr = "#cc0000";
                                    if (_KPIReverse)
                                    {
                                        color = "green";
                                        hclr = "#009940";
                                    }
                                    // The later test wins: with v1 50 and goal 75, an actual of 60
                                    // is yellow and 80 is green; with a reference goal of 40 and
                                    // v1 50, an actual of 45 is already green.
                                    if (actVal >= v1)
                                    {
                                        color = "yellow";
                                        hclr = "#dd9900";
                                    }
                                    if (actVal >= vmax)
                                    {
                                        color = "green";
                                        hclr = "#009940";
                                        if (_KPIReverse)
                                        {
                                            color = "red";
                                            hclr = "#cc0000";
                                        }
                                    }
                                    string ss = _Localization;
                                    if (string.IsNullOrEmpty(ss))
                                    {
                                        ss = "Goal;Actual";
                                    }


                                    if (_KPI == KPITypes.KPI)
                                    {
                                        lit += "<table class=AEBGkpi cellpadding=1 cellspacing=0><tr><td>";
                                        string imgf = "normal.gif";

                                        // Version 15 and later load the icon from the layouts
                                        // images folder; older farms use the embedded resource,
                                        // for example RenlaNix.KPIred.png.
                                        if (SPVersion >= 15)
                                        {
                                        imgf = "/_layouts/15/images/RenlaNix/KPI" + color + ".png";
                                            }
                                    else
                                    {
                                        imgf = this.Page.ClientScript.GetWebResourceUrl(this.GetType(), "RenlaNix.KPI" + color + ".png");
                                    }
                                        lit += "<img src='" + imgf + "' hspace=6>";
                                        lit += "</td><td>";
                                        // With a leading equals sign only text is shown, such as
                                        // "=On track|Watch|Late", which needs three parts in
                                        // green, yellow, red order.
                                        if (ss.StartsWith("="))
                                        {
                                            //only show actuals
                                            ss = ss.Substring(1);
                                            if (ss.Contains("|"))
                                            {
                                                //goal|caution|actual 20|50|110
                                                string[] s3 = ss.Split('|');
                                                if (color == "green")
                                                { lit += s3[0]; }
                                                else if (color == "yellow")
                                                { lit += s3[1]; }
                                                else
                                                { lit += s3[2]; }
                                            }
                                            else
                                            {
                                               lit += ss;
                                            }
                                        }
                                        else
                                        {
                                            string[] s1 = ss.Split(';');
                                            // Needs both a goal and an actual label; the goal
                                            // shows vmax and the actual shows actVal in the chosen
                                            // number format, with the actual colored by hclr.
                                            lit += "<table><tr><td class=AEBGgoal>" + s1[0] + ":</td><td class=AEBGgoalvalue align=right>" + string.Format("{0:" + format + "}", vmax) + "</td></tr>";
                                            lit += "<tr><td class=AEBGactual style='font-size:10pt'>" + s1[1] + ":</td><td class=AEBGactualvalue align=right><span style='font-size:10pt;color:" + hclr + "'><strong>" + string.Format("{0:" + format + "}", actVal) + "</strong></span></td></tr></table>";
                                        }
                                        lit += "</td></tr></table>";

                                    }
                                    else if (_KPI == KPITypes.Gauge)
                                    {
                                        // The percent is actual over goal rounded, so 45 of 60
                                        // gives 75; a zero goal yields an infinite or NaN text
                                        // instead of a number.
                                        lit += "<div class='AEBGpanel'><div class='AEBGchart'><div class='percentage' data-percent='" + Math.Round(actVal / vmax * 100).ToString(CultureInfo.InvariantCulture) + "'><span class='AEBGvalue'></span>%</div>";
                                        if (!string.IsNullOrEmpty(_Caption))
                                        {
                                            lit += "<div class='AEBGlabel'>" + HttpUtility.HtmlEncode(_Caption) + "</div>";
                                        }
                                        lit += "</div></div>";
                                        lit += "<script type='text/javascript'>";
                                        // The plugin animates each element with class percentage;
                                        // onStep updates the span while the ring fills and onStop
                                        // writes the final rounded value.
                                        lit += "$('.percentage').easyPieChart({";
                                        lit += "  animate: 1000,";
                                        lit += "  lineWidth:" + _BarWidth + ",";
                                        lit += "  barColor:'#00ff00',";
                                        lit += "  scaleColor:'#cccccc',";
                                        lit += "  trackColor:'#cccccc',";
                                        lit += "  size:" + _ChartWidth + ",";
                                        lit += "  lineCap:'square',";
                                        lit += "  onStep: function(value) {";
                                        lit += "    this.$el.find('span').text(Math.round(value));";
                                        lit += "  },";
                                        lit += "  onStop: function(value, to) {";
                                        lit += "    this.$el.find('span').text(Math.round(to));";
                                        lit += "  }";
                                        lit += "});";
                                        lit += "</script>";

                                      

                                        // Gauge layout rules go before any css option so the
                                        // option's rules come later and can override them.
                                        css = ".AEBGpanel{text-align:center} .AEBGchart{display:inline-block;text-align:center;width:" + _ChartWidth + "px;margin:10px} .easyPieChart {position:relative} .easyPieChart canvas {position:absolute;top:0;left:0} .AEBGvalue {font:20pt Segoe UI} .percentage {font:15pt Segoe UI} .AEBGlabel {margin-top:8px} " +css;
                                    }
                                    else
                                    {
                                        // A square of ChartWidth filled with the state color;
                                        // actVal is written with its default string form, not the
                                        // number format.
                                        lit +="<div class=AEBGtile style='width:" + _ChartWidth + "px;height:" + _ChartWidth + "px;background:" + hclr + ";color:white;padding:6px'>";
                                        if (!string.IsNullOrEmpty(_Caption))
                                        {
                                            lit+=HttpUtility.HtmlEncode(_Caption);
                                        }
                                        lit += "<p class=AEBGactual style='text-align:right;font:28pt Segoe UI;margin-top:10px;margin-right:10px'>" + actVal + "</p>";
                                        lit += "</div>";
                                    }
                                }
                                else
                                {
                                    // Bullet graphs are one stacked bar on a Google Chart image:
                                    // 40 px tall when horizontal, or 100 px wide and ChartWidth
                                    // tall when vertical.
                                    string ut = "40";
                                    string url = "";
                                    if (_KPI == KPITypes.BulletGraph_vertical)
                                    {
                                        ut = "100";
                                        url += "?chs=" + ut + "x" + _ChartWidth;
                                        url += "&cht=bvs";
                                        url += "&chxt=y"; //show Y axis labels
                                    }
                                    else
                                    {
                                        url += "?chs=" + _ChartWidth + "x" + ut;
                                        url += "&cht=bhs";
                                        url += "&chxt=x"; //show X axis labels
                                    }
                                    // The en-US culture keeps a dot as the decimal separator that
                                    // the chart URL expects, whatever the server culture.
                                    url += "&chd=t:" + actVal.ToString(new CultureInfo("en-US"));

                                    //axis min,max values
                                    url += "&chds=0," + v3.ToString(new CultureInfo("en-US"));
                                    //bar color
                                    url += "&chco=" + _ActColor;

                                    //bar width
                                    url += "&chbh=" + _BarWidth + ",2,15";
                                    // Markers are pipe-separated; the reference line comes first,
                                    // then the three range bands.
                                    url += "&chm=";
                                    //ref value
                                    if (refVal != 0)
                                    {
                                        // Positions are fractions of the axis maximum v3; a
                                        // reference of 80 with v3 100 draws a thin band from 0.8
                                        // to 0.805, and a reference of 0 draws none.
                                        double refPos = refVal / v3;
                                        double refEnd = refPos + 0.005f;
                                        url += "r," + _RefColor + ",0," + refPos.ToString(new CultureInfo("en-US")) + "," + refEnd.ToString(new CultureInfo("en-US")) + ",1|";
                                    }
                                
                                    //gauge ranges
                                    string z1 = (v1 / v3).ToString("F", new System.Globalization.CultureInfo("en-US"));
                                    // The "F" format gives two decimals, so 50 and 75 of 100
                                    // become "0.50" and "0.75", the band edges for the three range
                                    // colors.
                                    string z2 = (v2 / v3).ToString("F", new System.Globalization.CultureInfo("en-US"));
                                   
                                    url += "r," + clrs[0] + ",0,0," + z1 + "|";
                                    url += "r," + clrs[1] + ",0," + z1 + "," + z2 + "|";
                                    url += "r," + clrs[2] + ",0," + z2 + ",1";
                                    // The first axis is labeled from 0 to v3, matching the data
                                    // scale set by chds.
                                    url += "&chxr=0,0," + v3.ToString(new CultureInfo("en-US"));
                                    string lf = "";
                                    if (!string.IsNullOrEmpty(_LabelFormat))
                                    {
                                        // An axis label format is prefixed with N and attached to
                                        // axis 0's style.
                                        lf = "N" + _LabelFormat;
                                    }
                                    url += "&chxs=0" + lf + ",000000,10|1,000000,12";

                                    if (_CenterChart)
                                    {
                                        lit += "<p style='text-align:center'>";
                                    }

                                    // The URL is attribute-encoded because its ampersands and
                                    // pipes sit inside the src attribute.
                                    lit += "<img src='https://chart.googleapis.com/chart" + HttpUtility.HtmlAttributeEncode(url) + "' vspace=4>";

                                    if (_CenterChart)
                                    {
                                        lit += "</p>";
                                    }
                                }

                                // Captions below the graph are for bullet graphs and KPI only;
                                // tile and gauge put the caption inside their own markup.
                                if (!string.IsNullOrEmpty(_Caption) && _KPI != KPITypes.Tile && _KPI!=KPITypes.Gauge)
                                {
                                    string cap = _Caption;
                                    if (cap.Contains("|"))
                                    {
                                        int n = cap.IndexOf("|");
                                        // The suffix replaces format for the caption, so "Sales
                                        // {actual}|n0" with 1234.5 shows "Sales 1,235" under an
                                        // English culture.
                                        format = cap.Substring(n + 1);
                                        cap = cap.Substring(0, n);
                                    }
                                    cap = cap.Replace("{actual}", string.Format("{0:" + format + "}", actVal));
                                    // {reference} is replaced only for a non-zero reference,
                                    // otherwise the placeholder text stays.
                                    if (refVal != 0)
                                    {
                                        cap = cap.Replace("{reference}", string.Format("{0:" + format + "}", refVal));

                                    }
                                    // The caption and the captionstyle option are both encoded
                                    // before going into the markup.
                                    lit += "<div class=AEBGcaption style='text-align:center; width:"+_ChartWidth+"px;"+HttpUtility.HtmlAttributeEncode(capstyle)+"'>" + HttpUtility.HtmlEncode(cap)+  "</div>";
                                }
                                if (!string.IsNullOrEmpty(link))
                                {
                                    // Closes the clickable div opened for the link option.
                                    lit += "</div>";
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in the list block replaces everything built so far with
                        // this message and logs the real error to the trace.
                        lit = HttpUtility.HtmlEncode(_ListName) + ": Sharepoint List not found!";
                        dmp += "<li>" + HttpUtility.HtmlEncode(ex.Message);
                    }
                }
                else
                {
                    // An empty list name shows only this setup message.
                    lit = "Please configure the web part (no Sharepoint List defined)";
                }
                if (!string.IsNullOrEmpty(this._SiteName))
                {
                    oWeb.Dispose();
                }
            }
            catch (Exception ex)
            {
                // An error opening the site, or anything else outside the list block, replaces the
                // output and logs the exception message.
                lit = "<br>Site not found:" + HttpUtility.HtmlEncode(this._SiteName);
                dmp += "<li>" + HttpUtility.HtmlEncode(ex.Message);
            }

            // Output order is the built HTML, then the license status, then the style block, then
            // the trace list.
            writer.Write(lit);
            if (class_operator != "")
            {
                writer.Write("<br>" + class_operator);
            }

            // GaugeCSS is appended after the gauge rules and the css option, so its rules come
            // last.
            if (!string.IsNullOrEmpty(_GaugeCSS))
            {
                css += " " + _GaugeCSS;
            }
            if (!string.IsNullOrEmpty(css))
            {
              writer.Write("<style>" + css + "</style>");
               }

            if (trace)
            {
                // The trace list holds the rendering steps, options, item values and totals
                // collected in dmp.
                writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em'>" + dmp+"</ul>");
            }
        }

    }
}
