// Stand-in for SharePoint: list items, fields and field values, held in memory as loaded from the
// host's content file. Every list has SharePoint's built-in fields (ID, Title, Created, Modified,
// ContentType, FileRef, FileDirRef, FileLeafRef, EncodedAbsUrl) beside the ones the file declares.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Microsoft.SharePoint
{
    public class SPContentType
    {
        public string Name { get; internal set; }
    }

    public class SPListItem
    {
        readonly SPList list;
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        internal readonly string FolderUrl;

        internal SPListItem(SPList list, XmlElement e, string folderUrl)
        {
            this.list = list;
            FolderUrl = folderUrl;
            ID = int.Parse(e.GetAttribute("id"));
            bool isFolder = e.Name == "folder";
            bool isFile = e.HasAttribute("file");
            Name = isFolder ? e.GetAttribute("name") : isFile ? e.GetAttribute("file") : ID + "_.000";
            if (isFolder) Folder = new SPFolder(folderUrl + "/" + Name);
            string type = e.GetAttribute("contenttype");
            ContentType = new SPContentType { Name = type != "" ? type : isFolder ? "Folder" : isFile ? "Document" : "Item" };
            foreach (XmlElement v in e.SelectNodes("v")) values[list.Fields.GetField(v.GetAttribute("n")).InternalName] = v.InnerText;
        }

        public int ID { get; private set; }
        public string Name { get; private set; }
        public SPFolder Folder { get; private set; }
        public SPContentType ContentType { get; private set; }
        public SPWeb Web { get { return list.ParentWeb; } }
        public string Title { get { return this["Title"] as string; } }

        public object this[string fieldName] {
            get {
                SPField field = list.Fields.GetField(fieldName);
                string web = list.ParentWeb.ServerRelativeUrl.TrimEnd('/');
                switch (field.InternalName) {
                    case "ID": return ID;
                    case "ContentType": return ContentType.Name;
                    case "FileLeafRef": return Name;
                    case "FileDirRef": return web + "/" + FolderUrl;
                    case "FileRef": return web + "/" + FolderUrl + "/" + Name;
                    case "EncodedAbsUrl":
                        Uri site = new Uri(list.ParentWeb.Site.Url);
                        return site.GetLeftPart(UriPartial.Authority) + Uri.EscapeUriString(web + "/" + FolderUrl + "/" + Name);
                }
                string value;
                if (!values.TryGetValue(field.InternalName, out value)) return null;
                if (field.Type == SPFieldType.DateTime) return DateTime.Parse(value, CultureInfo.InvariantCulture);
                // Apart from DateTime and the built-in fields, a value comes back as its stored
                // string here, so a Number field yields a string where SharePoint yields a double.
                return value;
            }
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        readonly List<SPListItem> items;
        internal SPListItemCollection(IEnumerable<SPListItem> items) { this.items = items.ToList(); }
        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public enum SPFieldType { Text, Note, DateTime, Counter, Choice, Lookup, Number, URL, Computed, User }

    public static class SPBuiltInFieldId
    {
        public static readonly Guid Title = new Guid("fa564e0f-0c70-4ab9-b863-0177e6ddd247");
    }

    public class SPField
    {
        internal Guid Id;
        public string InternalName { get; internal set; }
        public string Title { get; internal set; }
        public SPFieldType Type { get; internal set; }
        public bool Hidden { get; internal set; }

        public Type FieldValueType {
            // Only DateTime and Counter get their own type here; a Number field reports string,
            // whereas SharePoint reports double.
            get { return Type == SPFieldType.DateTime ? typeof(DateTime) : Type == SPFieldType.Counter ? typeof(int) : typeof(string); }
        }
    }

    public class SPFieldLookup : SPField
    {
        internal SPList ParentList;
        internal string LookupListTitle;
        // the ID of the list that the lookup points at
        public string LookupList { get { return ParentList.ParentWeb.Lists[LookupListTitle].ID.ToString(); } }
    }

    public class SPFieldCollection : IEnumerable
    {
        readonly List<SPField> fields = new List<SPField>();

        internal SPFieldCollection(SPList list, XmlNodeList declared)
        {
            fields.Add(new SPField { Id = SPBuiltInFieldId.Title, InternalName = "Title", Title = "Title", Type = SPFieldType.Text });
            Add("ID", SPFieldType.Counter, false);
            Add("Created", SPFieldType.DateTime, false);
            Add("Modified", SPFieldType.DateTime, false);
            Add("ContentType", SPFieldType.Computed, false);
            foreach (string name in new[] { "FileRef", "FileDirRef", "FileLeafRef", "EncodedAbsUrl" }) Add(name, SPFieldType.Computed, true);
            foreach (XmlElement e in declared) {
                SPFieldType type = (SPFieldType) Enum.Parse(typeof(SPFieldType), e.HasAttribute("type") ? e.GetAttribute("type") : "Text");
                SPField f = type == SPFieldType.Lookup ? new SPFieldLookup { ParentList = list, LookupListTitle = e.GetAttribute("list") } : new SPField();
                f.Id = Guid.NewGuid();
                f.InternalName = e.GetAttribute("name");
                f.Title = e.HasAttribute("title") ? e.GetAttribute("title") : f.InternalName;
                f.Type = type;
                f.Hidden = e.GetAttribute("hidden") == "true";
                fields.Add(f);
            }
        }

        void Add(string name, SPFieldType type, bool hidden)
        {
            fields.Add(new SPField { Id = Guid.NewGuid(), InternalName = name, Title = name, Type = type, Hidden = hidden });
        }

        SPField Find(string name)
        {
            return fields.FirstOrDefault(f => f.InternalName == name) ?? fields.FirstOrDefault(f => f.Title == name);
        }

        public bool ContainsField(string strName) { return Find(strName) != null; }

        public SPField GetField(string strName)
        {
            SPField f = Find(strName);
            if (f == null) throw new ArgumentException("Column '" + strName + "' does not exist. It may have been deleted by another user.");
            return f;
        }

        public SPField this[Guid id] {
            get {
                SPField f = fields.FirstOrDefault(x => x.Id == id);
                if (f == null) throw new ArgumentException("Value does not fall within the expected range.");
                return f;
            }
        }

        public IEnumerator GetEnumerator() { return fields.GetEnumerator(); }
    }

    public class SPFieldUserValue
    {
        public string LookupValue { get; internal set; }
    }

    // a user field's value: "1;#Name;#2;#Name"
    public class SPFieldUserValueCollection : List<SPFieldUserValue>
    {
        public SPFieldUserValueCollection(SPWeb web, string fieldValue)
        {
            string[] parts = fieldValue.Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
                Add(new SPFieldUserValue { LookupValue = parts[i + 1] });
        }
    }
}
