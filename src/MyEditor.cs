/*
 * Renders an editor pane that edits nothing: fixed product text and a details link, plus a green
 * license line when one is set, while apply always reports success without reading or writing any
 * web part setting.
 */
using System;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using System.Web;
using System.Xml.Serialization;


namespace RenlaNix
{
    public class MyEditor : EditorPart
    {

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("Bullet Graph/Gauge Web Part" +
                "<br>&copy; 2018 <a href='http://vendor.example/sharepoint' title='Example Vendor Sharepoint Homepage'>EXAMPLE VENDOR LTD</a>");
            writer.Write("<br><span style='color:gray'>Version 2.0.1</span>");
            writer.Write("&nbsp;<a href='http://vendor.example/apps/page.asp?Q=5751' target=_blank>(Details..)</a>");
            // An empty licenseInfo adds no line; any other value is written unencoded.
            if (BravaTra.licenseInfo != "")
            {
                writer.Write("<br/>&nbsp;<font color=green>" + BravaTra.licenseInfo + "</font>");
            }

        }

        public override void SyncChanges()
        {
        }


        public override bool ApplyChanges()
        {
            // True signals a successful apply even though no value is copied.
            return true;
        }


    }
}
