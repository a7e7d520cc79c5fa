/*
 * Checks the easy-pie-chart gauge the part writes: its script includes, the percentage it fills,
 * its caption, and the sizes it takes from ChartWidth and BarWidth.
 */
using Xunit;

namespace RenlaNix.Tests
{
    public class GaugeTests
    {
        // The list's Amount column sums to 60, its Target column to 80.
        [Fact]
        public void GaugeDrawsTheActualAgainstTheGoal()
        {
            string html = Site.Farm16.Render("KPI='Gauge' ListName='Sales' ActField='Amount' RangeValues='50,75,100' ChartWidth='120' BarWidth='9' Caption='Sold'");
            Assert.Contains("<script language='javascript' src='//cdnjs.cloudflare.com/ajax/libs/jquery/2.1.3/jquery.min.js'></script>", html);
            Assert.Contains("<script language='javascript' src='http://rendro.github.io/easy-pie-chart/javascripts/jquery.easy-pie-chart.js'></script>", html);
            // The percentage is the actual over the goal: 60 over the middle range value, 75,
            // gives 80.
            Assert.Contains("<div class='percentage' data-percent='80'>", html);
            Assert.Contains("<div class='AEBGlabel'>Sold</div>", html);
            Assert.Contains("lineWidth:9,", html);
            Assert.Contains("size:120,", html);

            html = Site.Farm16.Render("KPI='Gauge' ListName='Sales' ActField='Amount' CmpField='Target' Caption='<i>Sold</i>'");
            // With CmpField the goal is the Target sum instead, so 60/80 gives 75.
            Assert.Contains("<div class='percentage' data-percent='75'>", html);
            Assert.Contains("<div class='AEBGlabel'>&lt;i&gt;Sold&lt;/i&gt;</div>", html);
        }
    }
}
