// Stand-in for the IIS metabase as System.DirectoryServices reaches it on Windows (ADSI "IIS://" paths).
// The metabase is one XML file named by the environment variable IIS_METABASE: nested <entry name=""
// class=""> elements, each with <property name="">value</property> children. Only the members that
// the installer tools call are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace System.DirectoryServices
{
    public class DirectoryEntry
    {
        internal XmlDocument document;
        internal XmlElement element;
        private string path;

        public DirectoryEntry(string path)
        {
            this.path = path;
        }

        internal DirectoryEntry(XmlDocument document, XmlElement element)
        {
            this.document = document;
            this.element = element;
        }

        // Binds on first use, as ADSI does: a missing file or path throws here, not in the constructor.
        internal XmlElement Element
        {
            get
            {
                if (element == null)
                {
                    document = new XmlDocument();
                    document.Load(Environment.GetEnvironmentVariable("IIS_METABASE"));
                    XmlElement current = document.DocumentElement;
                    foreach (string name in path.Substring(path.IndexOf('/', "IIS://".Length) + 1).Split('/'))
                    {
                        current = Child(current, name);
                        if (current == null) throw new DirectoryServicesCOMException("The system cannot find the path specified: " + path);
                    }
                    element = current;
                }
                return element;
            }
        }

        internal static XmlElement Child(XmlElement parent, string name)
        {
            foreach (XmlNode node in parent.ChildNodes)
                if (node is XmlElement && node.Name == "entry" && string.Equals(((XmlElement)node).GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase))
                    return (XmlElement)node;
            return null;
        }

        public string Name { get { return Element.GetAttribute("name"); } }

        public string SchemaClassName { get { return Element.GetAttribute("class"); } }

        public DirectoryEntries Children { get { return new DirectoryEntries(this); } }

        public PropertyCollection Properties { get { return new PropertyCollection(this); } }

        // Writes the entry, added under its parent if it is new, and its properties to the file.
        public void CommitChanges()
        {
            Element.OwnerDocument.Save(Environment.GetEnvironmentVariable("IIS_METABASE"));
        }
    }

    public class DirectoryEntries
    {
        private DirectoryEntry parent;

        internal DirectoryEntries(DirectoryEntry parent)
        {
            this.parent = parent;
        }

        public DirectoryEntry Add(string name, string schemaClassName)
        {
            XmlElement parentElement = parent.Element;
            if (string.IsNullOrEmpty(name) || DirectoryEntry.Child(parentElement, name) != null)
                throw new DirectoryServicesCOMException("Cannot create a file when that file already exists: " + name);
            // In this stub the new element joins the parent's document at once, so any later save
            // of that document writes it. In System.DirectoryServices the new entry exists only
            // after CommitChanges is called on it.
            XmlElement element = parent.document.CreateElement("entry");
            element.SetAttribute("name", name);
            element.SetAttribute("class", schemaClassName);
            parentElement.AppendChild(element);
            return new DirectoryEntry(parent.document, element);
        }

        public DirectoryEntry Find(string name, string schemaClassName)
        {
            XmlElement element = DirectoryEntry.Child(parent.Element, name);
            if (element == null || (schemaClassName != null && element.GetAttribute("class") != schemaClassName))
                throw new DirectoryServicesCOMException("The system cannot find the path specified: " + name);
            return new DirectoryEntry(parent.document, element);
        }

        public void Remove(DirectoryEntry entry)
        {
            parent.Element.RemoveChild(entry.Element);
            // This stub saves the whole shared document, which also writes any uncommitted changes
            // made through entries sharing it; System.DirectoryServices only deletes the child.
            parent.document.Save(Environment.GetEnvironmentVariable("IIS_METABASE"));
        }
    }

    public class PropertyCollection
    {
        private DirectoryEntry entry;

        internal PropertyCollection(DirectoryEntry entry)
        {
            this.entry = entry;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get { return new PropertyValueCollection(entry.Element, propertyName); }
        }
    }

    public class PropertyValueCollection
    {
        private XmlElement element;
        private string name;

        internal PropertyValueCollection(XmlElement element, string name)
        {
            this.element = element;
            this.name = name;
        }

        private List<XmlElement> Values
        {
            get
            {
                List<XmlElement> values = new List<XmlElement>();
                foreach (XmlNode node in element.ChildNodes)
                    if (node is XmlElement && node.Name == "property" && ((XmlElement)node).GetAttribute("name") == name)
                        values.Add((XmlElement)node);
                return values;
            }
        }

        public int Count { get { return Values.Count; } }

        // Setting the index just past the end adds a value, as a new entry's first value is set.
        public object this[int index]
        {
            // Values always come back as strings here, whereas ADSI gives a metabase property its
            // own type, such as an int.
            get { return Values[index].InnerText; }
            set
            {
                List<XmlElement> values = Values;
                XmlElement property;
                if (index == values.Count)
                {
                    property = element.OwnerDocument.CreateElement("property");
                    property.SetAttribute("name", name);
                    element.AppendChild(property);
                }
                else property = values[index];
                property.InnerText = Convert.ToString(value);
            }
        }
    }

    public class DirectoryServicesCOMException : Exception
    {
        public DirectoryServicesCOMException(string message) : base(message) { }
    }
}
