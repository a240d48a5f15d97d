/*
 * Turns command-line arguments into an Options record and lays out an ASP.NET application folder
 * from them: assemblies under bin, a resource file and a generated web.config. It then hosts that
 * folder in its own application domain through ApplicationHost and returns the page that Host
 * renders for those options. LayOut must finish before CreateApplicationHost, because the new
 * domain loads its assemblies and configuration from that folder. Main adds only the mapping of
 * ArgumentException to the usage text and exit code 2, so callers that want the page as a string
 * call Render directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Web.UI.WebControls.WebParts;
using System.Web.Hosting;

namespace CybeVel.Example
{
    // What one run of the start asks for.
    [Serializable]
    public class Options
    {
        public string AppDir;
        public string SiteFile;
        /// <summary>
        /// An empty default means the page sees no query string when --query is absent.
        /// </summary>
        public string Query = "";
        /// <summary>
        /// Form and Row stay null until their first option, so null means the option was never
        /// given. Settings and Properties start empty instead.
        /// </summary>
        public List<string> Form;
        public List<string> Settings = new List<string>();
        public List<string> Properties = new List<string>();
        public string Build = "16.0.10337.12109";
        public bool Edit;
        public string Field;
        public List<string> Row;

        public const string Usage =
            "usage: mono Example.exe [options] [Property=Value ...]\n" +
            "  Property=Value      a web part property, as the tool pane sets it (ListName=Videos MovieName=clip.mp4 ...)\n" +
            "  --query Q           the page's query string (ID=2&playlist=1)\n" +
            "  --form Name=Value   a postback form field (repeatable): the request is a POST\n" +
            "  --setting Key=Value an appSettings entry of web.config (repeatable)\n" +
            "  --build V           the SharePoint build (default 16.0.10337.12109; 15.x 2013, 14.x 2010)\n" +
            "  --edit              the page is in edit mode: the tool pane is printed too\n" +
            "  --field Value       connect a field provider that gives Value\n" +
            "  --row Column=Value  connect a row provider with this column (repeatable)\n" +
            "  --site FILE         the site content (default: site.xml beside the program)\n" +
            "  --app DIR           the application folder, kept between runs (default: app beside the program)";

        // the program's folder (not a test runner's shadow copy)
        public static readonly string Here = Path.GetDirectoryName(new Uri(typeof(Options).Assembly.CodeBase).LocalPath);

        /// <summary>
        /// Reads the arguments left to right. Words without "--" are Property=Value pairs, "--edit"
        /// is the only flag without a value, and every other option takes the next argument.
        /// Repeatable options append, and the rest keep their last occurrence. Any bad input throws
        /// ArgumentException.
        /// </summary>
        public static Options Parse(string[] args)
        {
            Options o = new Options { AppDir = Path.Combine(Here, "app"), SiteFile = Path.Combine(Here, "site.xml") };
            for (int i = 0; i < args.Length; i++) {
                string a = args[i];
                if (!a.StartsWith("--")) {
                    // A result of 0 or less rejects both a word with no '=' (-1) and an empty name
                    // such as "=x" (0).
                    if (a.IndexOf('=') <= 0) throw new ArgumentException("not a Property=Value: " + a);
                    // GetProperty matches the name case-sensitively, so "listname=Videos" fails
                    // where "ListName=Videos" passes. Only the name is checked here; the whole
                    // text is stored unchanged.
                    PropertyInfo p = typeof(DalneNix).GetProperty(a.Substring(0, a.IndexOf('=')));
                    WebBrowsableAttribute wb = p == null ? null : (WebBrowsableAttribute) Attribute.GetCustomAttribute(p, typeof(WebBrowsableAttribute));
                    // Title is let through even though it is not marked WebBrowsable; any other
                    // property needs a WebBrowsable attribute whose Browsable is true.
                    if (p == null || !(p.Name == "Title" || (wb != null && wb.Browsable))) throw new ArgumentException("not a property of the tool pane: " + a);
                    o.Properties.Add(a);
                    continue;
                }
                if (a == "--edit") {
                    o.Edit = true;
                    continue;
                }
                // A value-taking option given as the last argument, such as a trailing "--query",
                // fails here.
                if (i + 1 >= args.Length) throw new ArgumentException(a + " needs a value");
                // The pre-increment consumes the value so the loop does not read it again; a value
                // that itself starts with "--" is still taken as the value.
                string v = args[++i];
                switch (a) {
                    // "?ID=2" becomes "ID=2".
                    case "--query": o.Query = v.TrimStart('?'); break;
                    case "--form": (o.Form = o.Form ?? new List<string>()).Add(v); break;
                    case "--setting": o.Settings.Add(v); break;
                    case "--build": o.Build = v; break;
                    case "--field": o.Field = v; break;
                    case "--row": (o.Row = o.Row ?? new List<string>()).Add(v); break;
                    // An explicit path resolves against the current directory, whereas the
                    // defaults sit beside the program.
                    case "--site": o.SiteFile = Path.GetFullPath(v); break;
                    case "--app": o.AppDir = Path.GetFullPath(v); break;
                    default: throw new ArgumentException("unknown option " + a);
                }
            }
            return o;
        }
    }

    public static class Program
    {
        /// <summary>
        /// Only ArgumentException maps to exit code 2; any other exception propagates out of Main.
        /// </summary>
        public static int Main(string[] args)
        {
            try {
                Console.WriteLine(Render(args));
                return 0;
            } catch (ArgumentException ex) {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(Options.Usage);
                return 2;
            }
        }

        // Lays out the application folder, hosts it and renders one request of the page.
        public static string Render(params string[] args)
        {
            Options o = Options.Parse(args);
            LayOut(o);
            Host host = (Host) ApplicationHost.CreateApplicationHost(typeof(Host), "/", o.AppDir);
            try {
                return host.Render(o);
            } finally {
                // Unloading in finally removes the hosting domain even when rendering throws, so
                // repeated Render calls do not accumulate domains.
                AppDomain.Unload(host.Domain);
            }
        }

        // bin/ with the web part, the SharePoint stand-in and this host; web.config; Resources/ where
        // SharePoint keeps the resource files
        static void LayOut(Options o)
        {
            string bin = Path.Combine(o.AppDir, "bin");
            Directory.CreateDirectory(bin);
            Directory.CreateDirectory(Path.Combine(o.AppDir, "Resources"));
            // Copies overwrite, so rebuilt assemblies replace those left in the application folder
            // by an earlier run.
            foreach (Assembly a in new[] { typeof(Program).Assembly, typeof(DalneNix).Assembly, typeof(Microsoft.SharePoint.SPSite).Assembly })
                File.Copy(new Uri(a.CodeBase).LocalPath, Path.Combine(bin, Path.GetFileName(new Uri(a.CodeBase).LocalPath)), true);
            // A missing source file makes File.Copy throw FileNotFoundException, which Main does
            // not catch.
            File.Copy(Path.Combine(Options.Here, "Resources", "AEMP.resx"), Path.Combine(o.AppDir, "Resources", "AEMP.resx"), true);

            // Settings are validated here rather than in Parse, so a bad one fails after bin has
            // been filled. Each entry splits at its first '=': "a=b=c" gives key "a" and value
            // "b=c", and both are XML-escaped for the attributes.
            string settings = string.Concat(o.Settings.Select(s => {
                int eq = s.IndexOf('=');
                if (eq <= 0) throw new ArgumentException("not a Key=Value: " + s);
                return "\n    <add key=\"" + SecurityElement.Escape(s.Substring(0, eq)) + "\" value=\"" + SecurityElement.Escape(s.Substring(eq + 1)) + "\" />";
            }));
            // The config is rewritten on every run, so settings from earlier runs do not persist.
            // Every .aspx path goes to PartPage in the Example assembly.
            File.WriteAllText(Path.Combine(o.AppDir, "web.config"),
                "<?xml version=\"1.0\"?>\n<configuration>\n  <appSettings>" + settings + "\n  </appSettings>\n" +
                "  <system.web>\n" +
                "    <globalization culture=\"en-US\" uiCulture=\"en-US\" />\n" +
                "    <pages validateRequest=\"false\" enableEventValidation=\"false\" enableViewStateMac=\"false\" />\n" +
                "    <httpRuntime requestValidationMode=\"2.0\" />\n" +
                "    <httpHandlers>\n      <add verb=\"*\" path=\"*.aspx\" type=\"CybeVel.Example.PartPage, Example\" />\n    </httpHandlers>\n" +
                "  </system.web>\n</configuration>\n");
        }
    }
}
