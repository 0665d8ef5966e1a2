// Stand-in for the tree application's MyFamily.FTM.Plugins.External, which can't be had here:
// GetDataService reads a tree file in this stand-in's own XML format (see stubs/sample-tree.xml)
// and throws when the file is missing or is not a tree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MyFamily.FTM.Data;
using MyFamily.Shared;
using MyFamily.Shared.Interfaces;

namespace MyFamily.FTM.Plugins.External
{
    public static class ExternalAccess
    {
        public static IDataService GetDataService(string fileName)
        {
            return new TreeFile(fileName);
        }
    }

    /// <summary>The people of one tree file, with their facts, relationships and sources.</summary>
    public class TreeFile : IDataService
    {
        private Dictionary<int, FtmSource> m_sources = new Dictionary<int, FtmSource>();
        private Dictionary<string, Place> m_places = new Dictionary<string, Place>();

        public PersonList People { get; } = new PersonList();
        public int PersonCount { get { return People.Count; } }
        public string FileName { get; private set; }

        public TreeFile(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(fileName);
            XmlElement tree = doc.DocumentElement;
            if (tree.Name != "tree")
                throw new InvalidDataException(fileName + " is not a tree file");
            FileName = fileName;

            Dictionary<int, FtmRepository> repositories = new Dictionary<int, FtmRepository>();
            foreach (XmlElement el in tree.SelectNodes("repository"))
                repositories[number(el, "id")] = new FtmRepository { ID = number(el, "id"), Name = optional(el, "name"),
                    Address = optional(el, "address"), Email = optional(el, "email"), Phone = optional(el, "phone") };
            foreach (XmlElement el in tree.SelectNodes("source"))
                m_sources[number(el, "id")] = new FtmSource { ID = number(el, "id"), Author = optional(el, "author"),
                    Title = optional(el, "title"), Comment = optional(el, "comment"), CallNumber = optional(el, "callno"),
                    PublisherName = optional(el, "publisher"), PublishDate = optional(el, "date"),
                    PublisherLocation = optional(el, "location"),
                    Repository = el.HasAttribute("repository") ? repositories[number(el, "repository")] : null };

            XmlNodeList persons = tree.SelectNodes("person");
            foreach (XmlElement el in persons)
            {
                FtmPerson p = new FtmPerson { ID = number(el, "id"), PID = number(el, "pid"),
                    Name = new TempPersonName(el.GetAttribute("given"), el.GetAttribute("family"), el.GetAttribute("suffix")),
                    Sex = el.HasAttribute("sex") ? (Sex)Enum.Parse(typeof(Sex), el.GetAttribute("sex")) : Sex.unknown,
                    Photo = el.HasAttribute("photo") ? new FtmMedia { Filename = el.GetAttribute("photo") } : null };
                readFacts(el, p.Facts);
                readNotes(el, p.Notes);
                foreach (XmlElement m in el.SelectNodes("media"))
                    p.Media.m_items.Add(new FtmMedia { Filename = m.GetAttribute("file") });
                People.m_items.Add(p);
            }
            // Parents and children are joined once everyone is read, so children stay in file order.
            foreach (XmlElement el in persons)
            {
                FtmPerson p = (FtmPerson)People.Get(number(el, "id"));
                p.Father = linkChild(p, el, "father");
                p.Mother = linkChild(p, el, "mother");
            }
            foreach (XmlElement el in tree.SelectNodes("relationship"))
            {
                FtmRelationship r = new FtmRelationship { ID = number(el, "id"),
                    Nature = el.HasAttribute("nature") ? (RelationshipNature)Enum.Parse(typeof(RelationshipNature), el.GetAttribute("nature")) : RelationshipNature.Unknown,
                    Primary = People.Get(number(el, "primary")), Secondary = People.Get(number(el, "secondary")) };
                readFacts(el, r.Facts);
                readCitations(el, r.Citations);
                readNotes(el, r.Notes);
                foreach (IPerson spouse in new[] { r.Primary, r.Secondary })
                    if (spouse != null)
                        ((FtmPerson)spouse).m_relationships.Add(r);
            }
        }

        public void Dispose()
        {
        }

        private FtmPerson linkChild(FtmPerson child, XmlElement el, string parentAttribute)
        {
            FtmPerson parent = el.HasAttribute(parentAttribute) ? (FtmPerson)People.Get(number(el, parentAttribute)) : null;
            if (parent != null)
                parent.m_children.Add(new FtmChild { Person = child });
            return parent;
        }

        private void readFacts(XmlElement owner, FactList facts)
        {
            foreach (XmlElement el in owner.SelectNodes("fact"))
            {
                FtmFact f = new FtmFact { ID = number(el, "id"), Text = el.GetAttribute("text"),
                    Type = new FactType { ID = (FactTypeID)Enum.Parse(typeof(FactTypeID), el.GetAttribute("type")), Name = el.GetAttribute("name") } };
                if (el.HasAttribute("date"))
                {
                    // yyyy, yyyy-mm or yyyy-mm-dd; a part left out reads as 0
                    string[] parts = el.GetAttribute("date").Split('-');
                    f.Date = new FactDate { Year = Convert.ToInt32(parts[0]),
                        Month = parts.Length > 1 ? Convert.ToInt32(parts[1]) : 0, Day = parts.Length > 2 ? Convert.ToInt32(parts[2]) : 0 };
                }
                if (el.HasAttribute("place"))
                {
                    string name = el.GetAttribute("place");
                    if (!m_places.ContainsKey(name))
                        m_places[name] = new Place { ID = m_places.Count + 1, Name = name };
                    f.Place = m_places[name];
                }
                readCitations(el, f.Citations);
                readNotes(el, f.Notes);
                facts.m_items.Add(f);
                if (el.GetAttribute("preferred") == "true")
                    facts.m_preferred.Add(f);
            }
        }

        private void readCitations(XmlElement owner, ItemList<ICitation> citations)
        {
            foreach (XmlElement el in owner.SelectNodes("citation"))
                citations.m_items.Add(new FtmCitation { ID = number(el, "id"), Master = m_sources[number(el, "source")],
                    CitationText = optional(el, "text"), Location = optional(el, "location") });
        }

        private static void readNotes(XmlElement owner, ItemList<INote> notes)
        {
            foreach (XmlElement el in owner.SelectNodes("note"))
                notes.m_items.Add(new FtmNote { ID = number(el, "id"), Text = el.InnerText });
        }

        private static int number(XmlElement el, string attribute)
        {
            return Convert.ToInt32(el.GetAttribute(attribute));
        }

        private static string optional(XmlElement el, string attribute)
        {
            return el.HasAttribute(attribute) ? el.GetAttribute(attribute) : null;
        }
    }
}
