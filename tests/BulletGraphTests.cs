using Xunit;

namespace RenlaNix.Tests
{
    public class BulletGraphTests
    {
        [Fact]
        public void HorizontalBulletGraphChartsTheListsSum()
        {
            string html = Site.Farm16.Render("ListName='Sales' ActField='Amount' RangeValues='50,75,100'");
            Assert.Contains("chart?chs=250x40&amp;cht=bhs&amp;chxt=x&amp;chd=t:60&amp;chds=0,100&amp;", html);
            Assert.Contains("chm=r,a3a3a3,0,0,0.50|r,c3c3c3,0,0.50,0.75|r,dddddd,0,0.75,1&amp;chxr=0,0,100", html);
        }
    }
}
