// Stand-in for ASP.NET's WebPartManager, which Mono's System.Web lacks: only the one member that
// BravaTra.OnPreRender calls. Compiled into RenlaNix.dll for Mono builds only (see src/RenlaNix.csproj);
// the page holds no manager here, as Mono's WebPart can't be personalized.
namespace System.Web.UI.WebControls.WebParts
{
    public class WebPartManager
    {
        public static WebPartManager GetCurrentWebPartManager(Page page)
        {
            return page.Items[typeof(WebPartManager)] as WebPartManager;
        }
    }
}
