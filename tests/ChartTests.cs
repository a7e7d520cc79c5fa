/*
 * Checks the chart markup the part writes for its bullet graphs and its tile, and which list
 * values feed the sum. Each test renders a page with Site.Farm16.Render and looks for fragments of
 * the returned HTML. The last test runs a table of attribute and fragment pairs in one loop.
 */
using Xunit;

namespace RenlaNix.Tests
{
    // The root web's Sales list: Amount sums to 60 over three items (Beta: 25; the North view: 35),
    // Target to 80, the Currency column Price to 20, the Calculated column Score to 8; the team web's
    // Sales list holds one item of Amount 7 and an empty one.
    public class ChartTests
    {
        [Fact]
        public void HorizontalBulletGraphChartsTheListsSum()
        {
            string html = Site.Farm16.Render("ListName='Sales' ActField='Amount' RangeValues='50,75,100'");
            // Ampersands in the image URL come HTML-encoded as &amp;. The sum 60 is drawn on a
            // scale from 0 to the last range value, 100.
            Assert.Contains("chart?chs=250x40&amp;cht=bhs&amp;chxt=x&amp;chd=t:60&amp;chds=0,100&amp;", html);
            // Each band ends at a range value divided by the last one: 50/100 = 0.50, 75/100 =
            // 0.75, then 1.
            Assert.Contains("chm=r,a3a3a3,0,0,0.50|r,c3c3c3,0,0.50,0.75|r,dddddd,0,0.75,1&amp;chxr=0,0,100", html);
        }

        [Fact]
        public void VerticalBulletGraphIsAColumnWithAYAxis()
        {
            string html = Site.Farm16.Render("KPI='BulletGraph_vertical' ListName='Sales' ActField='Amount' ChartWidth='180' RangeValues='50,75,120' CenterChart='true' LabelFormat='*f0*'");
            // ChartWidth 180 becomes the height of a column 100 pixels wide, and the scale tops
            // out at the last range value, 120.
            Assert.Contains("<p style='text-align:center'><img src='https://chart.googleapis.com/chart?chs=100x180&amp;cht=bvs&amp;chxt=y&amp;chd=t:60&amp;chds=0,120&amp;", html);
            Assert.Contains("&amp;chxs=0N*f0*,000000,10|1,000000,12' vspace=4></p>", html);
        }

        [Fact]
        public void TileShowsTheActualValueInTheColourOfTheRule()
        {
            string html = Site.Farm16.Render("KPI='Tile' ListName='Sales' ActField='Amount' RangeValues='50,55' ChartWidth='90' Caption='Sold'");
            // The actual 60 lies above both range values, so the tile gets the green background;
            // ChartWidth 90 sets both its width and its height.
            Assert.Contains("<div class=AEBGtile style='width:90px;height:90px;background:#009940;color:white;padding:6px'>Sold<p class=AEBGactual", html);
            Assert.Contains("margin-right:10px'>60</p></div>", html);
            Assert.Contains("padding:6px'>&lt;i&gt;Sold&lt;/i&gt;<p", Site.Farm16.Render("KPI='Tile' ListName='Sales' ActField='Amount' Caption='<i>Sold</i>'"));
        }

        [Fact]
        public void ValuesComeFromTheItemViewSiteAndColumnsSet()
        {
            string[,] cases =
            {
                { "ActField='Amount' ItemName='beta'", "chd=t:25&" },
                { "ActField='Amount' ViewName='North'", "chd=t:35&" },
                { "ActField='Amount' SiteName='team'", "chd=t:7&" },
                { "ActField='Amount' SiteName='team' ItemName='delta'", "chd=t:7&" },
                { "ActField='Amount' CmpField='Target'", "chm=r,cc0000,0,0.8," },
                { "ActField='Price'", "chd=t:20&" },
                { "ActField='Score'", "chd=t:8&" },
                { "", "chd=t:3&" },
            };
            for (int i = 0; i < cases.GetLength(0); i++)
            {
                string html = Site.Farm16.Render("ListName='Sales' " + cases[i, 0]);
                // Decoding &amp; lets the expected fragments be written with plain ampersands.
                Assert.Contains(cases[i, 1], html.Replace("&amp;", "&"));
            }
        }
    }
}
