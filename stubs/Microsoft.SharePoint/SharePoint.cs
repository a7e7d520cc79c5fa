// Stand-in for SharePoint's object model (Microsoft.SharePoint.dll): SharePoint is the host program and
// can't be had here. It holds only the members that RenlaNix.BravaTra calls, and reads the site from the
// application's App_Data/site.xml on each use:
//   <site farmBuildVersion="16.0.4327.1000">  the farm's build version
//     <web name="">                             webs by name; the first is the root web
//       <list name="Sales">
//         <field name="Amount" type="Number"/>  columns: name and SPFieldType
//         <view name="North" field="Region" value="North"/>  a view selects the items whose column has that value
//         <item Title="A" Amount="12.5" Region="North"/>     values as stored
// Number and Currency values come as a double, all others as the stored text. An unknown web, list,
// view or column throws, as SharePoint does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public enum SPFieldType { Text, Number, Currency, Calculated }

    public class SPContext
    {
        internal static XElement Load()
        {
            return XElement.Load(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "site.xml"));
        }

        public static SPContext Current { get { return new SPContext(); } }

        public SPSite Site { get; } = new SPSite(Load());

        public SPWeb Web { get { return new SPWeb(Site.Data.Element("web")); } }
    }

    public class SPSite
    {
        internal readonly XElement Data;

        internal SPSite(XElement data) { Data = data; }

        public SPWeb OpenWeb(string name)
        {
            XElement web = Data.Elements("web").FirstOrDefault(w => (string)w.Attribute("name") == name);
            if (web == null)
            {
                throw new FileNotFoundException("There is no web named \"" + name + "\".");
            }
            return new SPWeb(web);
        }
    }

    public class SPWeb : IDisposable
    {
        public Dictionary<string, SPList> Lists { get; } = new Dictionary<string, SPList>();

        internal SPWeb(XElement web)
        {
            foreach (XElement list in web.Elements("list"))
            {
                Lists.Add((string)list.Attribute("name"), new SPList(list));
            }
        }

        // A web opened with OpenWeb is the caller's to dispose; this one holds nothing to release.
        public void Dispose() { }
    }

    public class SPList
    {
        public SPFieldCollection Fields { get; } = new SPFieldCollection();
        public Dictionary<string, SPView> Views { get; } = new Dictionary<string, SPView>();
        public SPListItemCollection Items { get; } = new SPListItemCollection();

        internal SPList(XElement list)
        {
            foreach (XElement field in list.Elements("field"))
            {
                Fields.Add((string)field.Attribute("name"), new SPField((SPFieldType)Enum.Parse(typeof(SPFieldType), (string)field.Attribute("type"))));
            }
            foreach (XElement view in list.Elements("view"))
            {
                Views.Add((string)view.Attribute("name"), new SPView((string)view.Attribute("field"), (string)view.Attribute("value")));
            }
            foreach (XElement item in list.Elements("item"))
            {
                Items.Add(new SPListItem(item, Fields));
            }
        }

        public SPListItemCollection GetItems(SPView view)
        {
            SPListItemCollection items = new SPListItemCollection();
            items.AddRange(Items.Where(item => (string)item.Data.Attribute(view.Field) == view.Value));
            return items;
        }
    }

    public class SPView
    {
        internal readonly string Field;
        internal readonly string Value;

        internal SPView(string field, string value) { Field = field; Value = value; }
    }

    public class SPField
    {
        public SPFieldType Type { get; }

        internal SPField(SPFieldType type) { Type = type; }
    }

    public class SPFieldCollection : Dictionary<string, SPField>
    {
        public bool ContainsField(string name) { return ContainsKey(name); }
    }

    public class SPListItemCollection : List<SPListItem> { }

    public class SPListItem
    {
        internal readonly XElement Data;
        public SPFieldCollection Fields { get; }

        internal SPListItem(XElement data, SPFieldCollection fields) { Data = data; Fields = fields; }

        public object this[string name]
        {
            get
            {
                SPFieldType type = Fields[name].Type;
                string value = (string)Data.Attribute(name);
                if (value != null && (type == SPFieldType.Number || type == SPFieldType.Currency))
                {
                    return double.Parse(value, CultureInfo.InvariantCulture);
                }
                return value;
            }
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        public static SPFarm Local { get { return new SPFarm(); } }

        public Version BuildVersion { get { return new Version((string)SPContext.Load().Attribute("farmBuildVersion")); } }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    // BravaTra.cs imports this namespace but uses none of its types; this holds the namespace.
    internal class NamespaceHolder { }
}
