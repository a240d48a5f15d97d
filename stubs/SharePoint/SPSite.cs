// Stand-in for SharePoint: site collections, webs, lists, views, folders and queries, held in memory
// as loaded from the host's content file. Unknown list, view and field names throw ArgumentException,
// as SharePoint does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal List<SPWeb> Webs = new List<SPWeb>();
        string requestUrl;

        internal SPSite(XmlElement e)
        {
            Url = e.GetAttribute("url").TrimEnd('/');
            requestUrl = Url;
            ServerRelativeUrl = new Uri(Url).AbsolutePath;
            foreach (XmlElement w in e.SelectNodes("web")) Webs.Add(new SPWeb(this, w));
        }

        public SPSite(string url)
        {
            SPSite found = SPFarm.Local.Sites.Where(s => IsUnder(url, s.Url)).OrderByDescending(s => s.Url.Length).FirstOrDefault();
            if (found == null) throw new FileNotFoundException("The site " + url + " could not be found.");
            Url = found.Url;
            ServerRelativeUrl = found.ServerRelativeUrl;
            Webs = found.Webs;
            requestUrl = url.TrimEnd('/');
        }

        public string Url { get; private set; }
        public string ServerRelativeUrl { get; private set; }

        // the web at the address the site was opened with
        public SPWeb OpenWeb()
        {
            return Webs.Where(w => IsUnder(requestUrl, w.Url)).OrderByDescending(w => w.Url.Length).First();
        }

        // a web by its server-relative or site-relative address
        public SPWeb OpenWeb(string strUrl)
        {
            string rel = strUrl.Trim('/');
            string site = ServerRelativeUrl.Trim('/');
            if (strUrl.StartsWith("/") && site != "") rel = IsUnder(rel, site) ? rel.Substring(site.Length).Trim('/') : "\0";
            SPWeb web = Webs.FirstOrDefault(w => string.Equals(w.RelativeUrl, rel, StringComparison.OrdinalIgnoreCase));
            if (web == null) throw new FileNotFoundException("The web " + strUrl + " could not be found.");
            return web;
        }

        internal static bool IsUnder(string url, string parent)
        {
            url = url.TrimEnd('/');
            return url.Equals(parent, StringComparison.OrdinalIgnoreCase) || url.StartsWith(parent + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas SharePoint's SPSite releases the resources it
        /// holds.
        /// </summary>
        public void Dispose() {}
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(SPSite site, XmlElement e)
        {
            Site = site;
            RelativeUrl = e.GetAttribute("url").Trim('/');
            Url = site.Url + (RelativeUrl == "" ? "" : "/" + RelativeUrl);
            ServerRelativeUrl = site.ServerRelativeUrl + (RelativeUrl == "" || site.ServerRelativeUrl == "/" ? "" : "/") + RelativeUrl;
            Lists = new SPListCollection();
            foreach (XmlElement l in e.SelectNodes("list")) Lists.Add(new SPList(this, l));
        }

        internal string RelativeUrl;
        internal SPSite Site;
        internal string ServerRelativeUrl;
        public string Url { get; private set; }
        public SPListCollection Lists { get; private set; }

        // a folder by its web-relative or server-relative address
        public SPFolder GetFolder(string strUrl)
        {
            string url = strUrl.Trim('/');
            string web = ServerRelativeUrl.Trim('/');
            if (strUrl.StartsWith("/") && web != "" && SPSite.IsUnder(url, web)) url = url.Substring(web.Length).Trim('/');
            return new SPFolder(url);
        }

        public void Dispose() {}
    }

    public class SPListCollection : List<SPList>
    {
        public SPList this[string strListName] {
            get {
                SPList list = Find(l => string.Equals(l.Title, strListName, StringComparison.OrdinalIgnoreCase));
                if (list == null) throw new ArgumentException("List '" + strListName + "' does not exist at site with URL.");
                return list;
            }
        }

        public SPList this[Guid uniqueID] {
            get {
                SPList list = Find(l => l.ID == uniqueID);
                if (list == null) throw new ArgumentException("List does not exist.");
                return list;
            }
        }
    }

    public enum SPListTemplateType { GenericList = 100, DocumentLibrary = 101, Links = 103, AssetLibrary = 851 }

    public enum PAGETYPE { PAGE_DISPLAYFORM = 4 }

    public class SPForm
    {
        public string Url { get; internal set; }
    }

    public class SPFormCollection
    {
        readonly SPList list;
        internal SPFormCollection(SPList list) { this.list = list; }

        public SPForm this[PAGETYPE type] {
            get {
                string url = list.RootFolder.Url;
                return new SPForm { Url = url + (url.StartsWith("Lists/") ? "" : "/Forms") + "/DispForm.aspx" };
            }
        }
    }

    public class SPFolder
    {
        internal SPFolder(string url)
        {
            Url = url.Trim('/');
            Name = Url.Substring(Url.LastIndexOf('/') + 1);
        }

        internal string Url;
        public string Name { get; private set; }
        public override string ToString() { return Url; }
    }

    // a view shows the items whose field has a value (all items when it names no field)
    public class SPView
    {
        internal string Field;
        internal string Value;
        public string Title { get; internal set; }
        internal bool Shows(SPListItem item)
        {
            // This stub filters a view only by comparing one field's text with Value, whereas
            // SharePoint applies the view's full query.
            return string.IsNullOrEmpty(Field) || Convert.ToString(item[Field]) == Value;
        }
    }

    public class SPViewCollection : List<SPView>
    {
        public SPView this[string strViewName] {
            get {
                SPView view = Find(v => string.Equals(v.Title, strViewName, StringComparison.OrdinalIgnoreCase));
                if (view == null) throw new ArgumentException("The view '" + strViewName + "' does not exist.");
                return view;
            }
        }
    }

    public class SPQuery
    {
        internal SPView View;
        public SPQuery() { ViewFields = ""; }
        public SPQuery(SPView view) : this() { View = view; }
        /// <summary>
        /// ViewFields is stored here but never limits what GetItems returns, whereas SharePoint
        /// loads only the listed fields.
        /// </summary>
        public string ViewFields { get; set; }
        public SPFolder Folder { get; set; }
    }

    public class SPList
    {
        internal readonly List<SPListItem> AllItems = new List<SPListItem>();

        internal SPList(SPWeb web, XmlElement e)
        {
            ParentWeb = web;
            Title = e.GetAttribute("title");
            string url = e.GetAttribute("url");
            RootFolder = new SPFolder(url == "" ? Title : url);
            BaseTemplate = (SPListTemplateType) int.Parse(e.HasAttribute("template") ? e.GetAttribute("template") : "100");
            ID = e.HasAttribute("id") ? new Guid(e.GetAttribute("id")) : Guid.NewGuid();
            Forms = new SPFormCollection(this);
            Fields = new SPFieldCollection(this, e.SelectNodes("field"));
            Views = new SPViewCollection();
            foreach (XmlElement v in e.SelectNodes("view"))
                Views.Add(new SPView { Title = v.GetAttribute("name"), Field = v.GetAttribute("field"), Value = v.GetAttribute("value") });
            LoadItems(e, RootFolder.Url);
        }

        void LoadItems(XmlElement parent, string folderUrl)
        {
            foreach (XmlElement e in parent.SelectNodes("item|folder")) {
                SPListItem item = new SPListItem(this, e, folderUrl);
                AllItems.Add(item);
                if (item.Folder != null) LoadItems(e, item.Folder.Url);
            }
        }

        internal SPWeb ParentWeb;
        public string Title { get; private set; }
        public Guid ID { get; private set; }
        public SPListTemplateType BaseTemplate { get; private set; }
        public SPFolder RootFolder { get; private set; }
        public SPFormCollection Forms { get; private set; }
        public SPFieldCollection Fields { get; private set; }
        public SPViewCollection Views { get; private set; }

        // every item of the list in every folder, the folders themselves left out
        public SPListItemCollection Items {
            get { return new SPListItemCollection(AllItems.Where(i => i.Folder == null)); }
        }

        public SPListItemCollection Folders {
            get { return new SPListItemCollection(AllItems.Where(i => i.Folder != null)); }
        }

        public SPListItemCollection GetItems(SPView view) { return GetItems(new SPQuery(view)); }

        public SPListItemCollection GetItems(SPQuery query)
        {
            string folder = query.Folder != null ? query.Folder.Url : RootFolder.Url;
            return new SPListItemCollection(AllItems.Where(i =>
                string.Equals(i.FolderUrl, folder, StringComparison.OrdinalIgnoreCase) && (query.View == null || query.View.Shows(i))));
        }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = AllItems.FirstOrDefault(i => i.ID == id);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return item;
        }
    }
}
