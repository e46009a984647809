// Stand-in for the maker's XML document library (telmeren.IO), which is not available here.
// Written from the callers in src/ (ConfigFile, DataFile, Measurement): a versioned XML file
// that is read on construction and written back on Save.
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace telmeren.IO
{
    /// <summary>
    /// The layout version a document class writes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class VersionAttribute : Attribute
    {
        public int Version { get; set; }
        public bool AutoUpdate { get; set; }
    }

    /// <summary>
    /// An XML file with Version, DateCreated and DateModified attributes on its root.
    /// </summary>
    public abstract class XmlDocument
    {
        protected static NLog.Logger nLogger = NLog.LogManager.GetCurrentClassLogger();

        private XDocument xDoc;

        public string FileName { get; protected set; }
        public int Version { get; set; }
        public bool IsDirty { get; set; }
        public DateTime DateCreated { get; protected set; }
        public DateTime DateModified { get; protected set; }
        public CultureInfo CultureInfo { get; set; } = CultureInfo.CurrentCulture;

        protected XmlDocument()
        {
            xDoc = new XDocument();
            Version = ClassVersion;
            DateCreated = DateModified = DateTime.Now;
            CreateNewXml(xDoc);
        }

        protected XmlDocument(string fileName)
        {
            FileName = fileName;
            Load(XDocument.Load(fileName));
        }

        protected XmlDocument(Stream stream)
        {
            Load(XDocument.Load(stream));
        }

        private int ClassVersion => GetType().GetCustomAttribute<VersionAttribute>()?.Version ?? 0;

        private void Load(XDocument doc)
        {
            xDoc = doc;
            Version = int.TryParse(doc.Root?.Attribute("Version")?.Value, out int v) ? v : 0;
            DateCreated = ReadDate("DateCreated");
            DateModified = ReadDate("DateModified");
            ParseCultureInfo(doc);
            ParseInnerXml(doc);
            IsDirty = false;
        }

        private DateTime ReadDate(string name)
        {
            string value = xDoc.Root?.Attribute(name)?.Value;
            if (value != null && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime d))
                return d;
            return FileName != null && File.Exists(FileName) ? File.GetLastWriteTime(FileName) : DateTime.Now;
        }

        protected virtual void ParseCultureInfo(XDocument xDoc) { }

        protected abstract void ParseInnerXml(XDocument xDoc);

        protected abstract void SaveInnerXml(XDocument xDoc);

        protected abstract void CreateNewXml(XDocument xDoc);

        public virtual void Save()
        {
            SaveInnerXml(xDoc);
            Version = ClassVersion;
            DateModified = DateTime.Now;
            xDoc.Root.SetAttributeValue("Version", Version);
            xDoc.Root.SetAttributeValue("DateCreated", DateCreated.ToString("o", CultureInfo.InvariantCulture));
            xDoc.Root.SetAttributeValue("DateModified", DateModified.ToString("o", CultureInfo.InvariantCulture));
            xDoc.Save(FileName);
            IsDirty = false;
        }

        public virtual void SaveAs(string fileName)
        {
            FileName = fileName;
            Save();
        }

        /// <summary>
        /// Replaces the child called name by one holding value, or adds it.
        /// </summary>
        protected void UpdateElement(XElement parent, string name, string value)
        {
            UpdateElement(parent, new XElement(name, value));
        }

        /// <summary>
        /// Replaces the child with the element's name, or adds the element.
        /// </summary>
        protected void UpdateElement(XElement parent, XElement element)
        {
            XElement old = parent.Element(element.Name);
            if (old != null)
                old.ReplaceWith(element);
            else
                parent.Add(element);
        }
    }

    /// <summary>
    /// Makes new, uniquely named folders.
    /// </summary>
    public static class TempDirectory
    {
        public static string Get() => Get(Path.GetTempPath());

        public static string Get(string basePath)
        {
            string path = Path.Combine(basePath.Replace('\\', Path.DirectorySeparatorChar), Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
