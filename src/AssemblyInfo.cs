// The KPI indicator's images, served as web resources before SharePoint 2013 (BravaTra.RenderContents).
using System.Web.UI;

[assembly: WebResource("RenlaNix.KPIred.png", "image/png")]
[assembly: WebResource("RenlaNix.KPIyellow.png", "image/png")]
[assembly: WebResource("RenlaNix.KPIgreen.png", "image/png")]
