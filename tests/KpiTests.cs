/*
 * Checks the KPI indicator: the traffic-light image chosen by the range values, its label and
 * value rows, and, on a build 14 farm, the image served as an embedded web resource.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace RenlaNix.Tests
{
    public class KpiTests
    {
        // The list's Amount column sums to 60, its Target column to 80.
        [Fact]
        public void IndicatorColourFollowsTheGoalAndRowsCarryLabelsAndValues()
        {
            // Without CmpField the actual 60 is red below the first value, yellow from the first
            // value up to the second, and green from the second on, as 50,60 shows. KPIReverse
            // swaps red and green.
            string[,] cases =
            {
                { "RangeValues='70,90'", "red" },
                { "RangeValues='50,90'", "yellow" },
                { "RangeValues='50,60'", "green" },
                { "RangeValues='50,55' CmpField='Target'", "yellow" },
                { "RangeValues='70,90' KPIReverse='true'", "green" },
                { "RangeValues='50,60' KPIReverse='true'", "red" },
                { "RangeValues='10,90' CmpField='Target' ItemName='beta'", "green" },
            };
            for (int i = 0; i < cases.GetLength(0); i++)
            {
                string html = Site.Farm16.Render("KPI='KPI' ListName='Sales' ActField='Amount' " + cases[i, 0]);
                Assert.Contains("<img src='/_layouts/15/images/RenlaNix/KPI" + cases[i, 1] + ".png'", html);
            }

            string rows = Site.Farm16.Render("KPI='KPI' ListName='Sales' ActField='Amount' CmpField='Target' RangeValues='50,55' Localization='Ziel;Ist'");
            Assert.Contains("<td class=AEBGgoal>Ziel:</td><td class=AEBGgoalvalue align=right>80.00</td>", rows);
            Assert.Contains("<td class=AEBGactual style='font-size:10pt'>Ist:</td>", rows);
            // The value takes the indicator's yellow colour and is shown with two decimals.
            Assert.Contains("color:#dd9900'><strong>60.00</strong>", rows);

            // A Localization starting with = gives one text per state. 50,90 is the yellow state,
            // so the middle text shows.
            string text = Site.Farm16.Render("KPI='KPI' ListName='Sales' ActField='Amount' RangeValues='50,90' Localization='=On track|Watch|Behind'");
            Assert.Contains("</td><td>Watch</td></tr></table>", text);
        }

        [Fact]
        public void BeforeSharePoint2013TheImageIsAnEmbeddedWebResource()
        {
            Site farm14 = new Site("14.0.7015.1000");
            string html = farm14.Render("KPI='KPI' ListName='Sales' ActField='Amount' RangeValues='50,60'");
            // The image URL is entity-decoded and split into path and query, then fetched through
            // the same host; the response must hold the PNG signature.
            string[] url = WebUtility.HtmlDecode(Regex.Match(html, "<img src='/([^']*)'").Groups[1].Value).Split('?');
            Assert.Contains("PNG\r\n", farm14.Get(url[0], url[1]));
        }
    }
}
