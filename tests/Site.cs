using System;
using System.IO;
using RenlaNix.Example;
using Xunit;

// The edit pane reads the licence line that the last rendered part left; one request at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenlaNix.Tests
{
    // An ASP.NET application of the tests' own, hosted by the example's runner: the built assemblies in
    // bin/, the shared stand-in data (site.xml) in App_Data/, and one page for each Render call.
    public class Site
    {
        public static readonly Site Farm16 = new Site("16.0.4327.1000");

        const string Markup = "<%@ Page Language='C#' %>\n"
            + "<%@ Register TagPrefix='rn' Namespace='RenlaNix' Assembly='RenlaNix' %>\n"
            + "<%@ Register TagPrefix='zone' Namespace='RenlaNix.Example' Assembly='RenlaNix.Example' %>\n"
            + "<form runat='server'><zone:PartZone runat='server'><rn:BravaTra runat='server' ID='Part' ATTRIBUTES /></zone:PartZone></form>\n"
            + "<script runat='server'>CODE</script>";

        readonly string folder;
        readonly Runner host;
        int pages;

        public Site(string farmBuildVersion)
        {
            string built = AppDomain.CurrentDomain.BaseDirectory;
            folder = Path.Combine(built, "site" + farmBuildVersion);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            Directory.CreateDirectory(Path.Combine(folder, "App_Data"));
            foreach (string file in new[] { "RenlaNix.dll", "Microsoft.SharePoint.dll", "RenlaNix.Example.exe" })
            {
                File.Copy(Path.Combine(built, file), Path.Combine(folder, "bin", file));
            }
            string data = File.ReadAllText(Path.Combine(built, "site.xml"));
            File.WriteAllText(Path.Combine(folder, "App_Data", "site.xml"), data.Replace("16.0.4327.1000", farmBuildVersion));
            host = Runner.Host(folder);
        }

        // The HTML of a page holding one BravaTra with these attributes, and this server code
        // (Mono's page compiler can't set a DateTime property from markup).
        public string Render(string attributes, string query = "", string code = "")
        {
            string page = "page" + (++pages) + ".aspx";
            File.WriteAllText(Path.Combine(folder, page), Markup.Replace("ATTRIBUTES", attributes).Replace("CODE", code));
            return host.Get(page, query);
        }

        public string Get(string path, string query)
        {
            return host.Get(path, query);
        }
    }
}
