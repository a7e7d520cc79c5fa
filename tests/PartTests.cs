/*
 * Checks what the part does whatever its display: caption formatting, the Options string, licence
 * and evaluation gating, switching the part off, the edit pane, and configuration errors. Whether
 * the chart was drawn is judged by the presence of the chart service URL.
 */
using Xunit;

namespace RenlaNix.Tests
{
    public class PartTests
    {
        const string Chart = "https://chart.googleapis.com/chart";
        /// <summary>
        /// The trailing space lets further attributes be appended.
        /// </summary>
        const string Sales = "ListName='Sales' ActField='Amount' ";

        [Fact]
        public void CaptionShowsTheValuesInItsFormat()
        {
            // The text after | is the number format for both placeholders.
            Assert.Contains(">Sold 60.0 of 80.0</div>", Site.Farm16.Render(Sales + "CmpField='Target' Caption='Sold {actual} of {reference}|0.0'"));
            // Without CmpField, {reference} stays as written, and values default to two decimals.
            Assert.Contains(">60.00 {reference}</div>", Site.Farm16.Render(Sales + "Caption='{actual} {reference}'"));
            Assert.Contains(">&lt;i&gt;60.00&lt;/i&gt;</div>", Site.Farm16.Render(Sales + "Caption='<i>{actual}</i>'"));
        }

        [Fact]
        public void OptionsSetTheLinkStylesAndTrace()
        {
            // target=blank opens a new window and alt becomes the title; without a target, the
            // link replaces the current page.
            Assert.Contains("<div style='cursor:pointer' onClick='window.open(\"http://example.test/a\")' title='Open it'><img",
                Site.Farm16.Render(Sales + "Options='link=http://example.test/a|target=blank|alt=Open it'"));
            Assert.Contains("<div style='cursor:pointer' onClick='window.location.href=\"http://example.test/a\"'><img",
                Site.Farm16.Render(Sales + "Options='link=http://example.test/a'"));

            string styled = Site.Farm16.Render(Sales + "Caption='C' GaugeCSS='.y{margin:0}' Options='css=.x{color:red}|captionstyle=color:blue'");
            // captionstyle ends the caption's style. The css option comes before GaugeCSS in a
            // single style element.
            Assert.Contains("width:250px;color:blue'>C</div><style>.x{color:red} .y{margin:0}</style>", styled);

            string traced = Site.Farm16.Render(Sales + "Options='trace=1'");
            Assert.Contains("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em'>", traced);
            Assert.Contains("<li>Option trace=1", traced);
            // The trace lists each option, then the item count and the actual sum.
            Assert.Contains("count=3<br />SumAct=60<br />", traced);
        }

        [Fact]
        public void LicenceAndEvaluationGateTheChart()
        {
            Assert.Contains(Chart, Site.Farm16.Render(Sales));

            // The third argument is page code. An install date 31 days back is past the 30-day
            // evaluation, so the message replaces the chart.
            string expired = Site.Farm16.Render(Sales, "", "void Page_Load() { Part.InstallDate = DateTime.Now.AddDays(-31); }");
            Assert.Contains("30 day Evaluation period has expired!<br><b><a href='http://www.northwind.example/apps/page.asp?Q=5751'><font color=#cc0000>Evaluation Version</font>", expired);
            Assert.DoesNotContain(Chart, expired);

            string invalid = Site.Farm16.Render(Sales + "LicenseKey='XYZ-1-2-3-4-5'");
            Assert.Contains("Invalid License Key<br><b>", invalid);
            Assert.DoesNotContain(Chart, invalid);

            Assert.Contains("License Key Error<br><b>", Site.Farm16.Render(Sales + "LicenseKey='AEBG-2-x'"));
        }

        [Fact]
        public void SwitchedOffPartWritesNothing()
        {
            // Either the AEdisabled query value or a Title ending in /disabled leaves the zone's
            // wrapper empty.
            Assert.Contains("<div class=''></div>", Site.Farm16.Render(Sales, "AEdisabled=1"));
            Assert.Contains("<div class=''></div>", Site.Farm16.Render(Sales + "Title='Sales/disabled'"));
        }

        [Fact]
        public void EditPaneShowsVersionAndEvaluationDaysLeft()
        {
            string html = Site.Farm16.Render(Sales, "ToolPaneView=2");
            Assert.Contains("<div id=\"Part_editorPart\">", html);
            Assert.Contains("<span style='color:gray'>Version 2.0.1</span>", html);
            // A freshly built site still shows all 30 days.
            Assert.Contains("<font color=green>30 day Evaluation period: 30 days left</font>", html);
        }

        [Fact]
        public void ConfigurationErrorsAreShown()
        {
            Assert.Contains("Please configure the web part (no Sharepoint List defined)", Site.Farm16.Render(""));
            Assert.Contains("Nope: Sharepoint List not found!", Site.Farm16.Render("ListName='Nope'"));
            Assert.Contains("<br>Site not found:nowhere", Site.Farm16.Render(Sales + "SiteName='nowhere'"));
            Assert.Contains("<p>Actual Data List column not specified or not found:Nope</p>", Site.Farm16.Render("ListName='Sales' ActField='Nope'"));
            Assert.Contains("<p>Invalid Range Values:a,b,c</p>", Site.Farm16.Render(Sales + "RangeValues='a,b,c'"));
        }
    }
}
