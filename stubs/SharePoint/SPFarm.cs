// Stand-in for SharePoint: the farm, the request context and the utilities that the web part calls.
// SharePoint can't be had here; this in-memory model only lets the web part's code run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Xml;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        static readonly SPFarm local = new SPFarm();
        public static SPFarm Local { get { return local; } }

        // set by the host; SharePoint 2019 unless told otherwise
        public Version BuildVersion = new Version(16, 0, 10337, 12109);

        internal readonly List<SPSite> Sites = new List<SPSite>();

        // loads the site collections of a content file (the host's content database); returns the first
        public SPSite Load(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            Sites.Clear();
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("site")) Sites.Add(new SPSite(e));
            return Sites[0];
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode { Invalid, Display, Edit, New }
}

namespace Microsoft.SharePoint
{
    using Microsoft.SharePoint.WebControls;

    public class SPFormContext
    {
        public SPControlMode FormMode { get; set; }
    }

    public class SPContext
    {
        // the request's context, set by the host
        public static SPContext Current { get; set; }

        public SPContext(SPWeb web, SPControlMode mode)
        {
            Web = web;
            Site = web.Site;
            FormContext = new SPFormContext { FormMode = mode };
        }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
        public SPFormContext FormContext { get; private set; }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        // "$Resources:Key" (or "$Resources:File,Key") from the application's Resources/<file>.resx,
        // the culture's own file first; the input itself when the key is missing
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            const string prefix = "$Resources:";
            if (source == null || !source.StartsWith(prefix)) return source;
            string key = source.Substring(prefix.Length);
            string file = defaultResourceFile;
            int comma = key.IndexOf(',');
            if (comma > 0) {
                file = key.Substring(0, comma);
                key = key.Substring(comma + 1);
            }
            string folder = Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, "Resources");
            string culture = new CultureInfo((int) language).Name;
            foreach (string name in new[] { file + "." + culture + ".resx", file + ".resx" }) {
                string path = Path.Combine(folder, name);
                if (!File.Exists(path)) continue;
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                XmlNode value = doc.SelectSingleNode("/root/data[@name='" + key + "']/value");
                if (value != null) return value.InnerText;
            }
            return source;
        }

        public static string TimeDeltaAsString(DateTime start, DateTime end)
        {
            TimeSpan delta = end - start;
            if (delta.TotalMinutes < 60) return Count((int) delta.TotalMinutes, "minute");
            if (delta.TotalHours < 24) return Count((int) delta.TotalHours, "hour");
            return Count((int) delta.TotalDays, "day");
        }

        static string Count(int n, string unit)
        {
            return n + " " + unit + (n == 1 ? "" : "s") + " ago";
        }
    }
}
