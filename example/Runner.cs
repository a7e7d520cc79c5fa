// Does SharePoint's hosting for the example: hosts a folder as an ASP.NET application under Mono and
// writes the HTML of one page, with a query string, to standard output.
// Usage: mono example/bin/RenlaNix.Example.exe [page [query]]
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace RenlaNix.Example
{
    public class Runner : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Runner).Assembly.Location));
            Console.Write(Host(folder).Get(args.Length > 0 ? args[0] : "Default.aspx", args.Length > 1 ? args[1] : ""));
        }

        // The host type's assembly must sit in <folder>/bin/.
        public static Runner Host(string folder)
        {
            return (Runner)ApplicationHost.CreateApplicationHost(typeof(Runner), "/", folder);
        }

        public string Get(string page, string query)
        {
            StringWriter html = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, html));
            return html.ToString();
        }
    }
}
