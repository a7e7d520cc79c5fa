// Stands in for SharePoint's web part zone and tool pane. Mono's WebPart can't render itself, so the zone
// renders each part's contents inside a div with the part's CssClass and, when the query string holds
// ToolPaneView=2 (SharePoint's edit tool pane), the editor parts from the part's CreateEditorParts.
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace RenlaNix.Example
{
    public class PartZone : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
            foreach (WebPart part in Controls.OfType<WebPart>())
            {
                writer.Write("<div class='" + part.CssClass + "'>");
                part.GetType().GetMethod("RenderContents", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(part, new object[] { writer });
                writer.Write("</div>");
                if (Page.Request.QueryString["ToolPaneView"] == "2")
                {
                    foreach (EditorPart editor in (EditorPartCollection)part.GetType().GetMethod("CreateEditorParts").Invoke(part, null))
                    {
                        editor.RenderControl(writer);
                    }
                }
            }
        }
    }
}
