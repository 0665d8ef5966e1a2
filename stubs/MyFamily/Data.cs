// Stand-in for the tree application's data classes (MyFamily.FTM.Data), which can't be had here:
// plain records that ExternalAccess fills from a tree file, with the members NFTMfile calls.
using System;
using System.Collections.Generic;
using System.Linq;
using MyFamily.Shared.Interfaces;

namespace MyFamily.FTM.Data
{
    public class FtmPerson : IPerson, INoteContainer, IMediaContainer
    {
        internal List<IChild> m_children = new List<IChild>();
        internal List<IRelationship> m_relationships = new List<IRelationship>();

        public PersonID ID { get; internal set; }
        public int PID { get; internal set; }
        public IPersonName Name { get; set; }
        public Sex Sex { get; internal set; }
        public FactList Facts { get; } = new FactList();
        public IPerson Father { get; internal set; }
        public IPerson Mother { get; internal set; }
        public IMedia Photo { get; internal set; }
        public ItemList<INote> Notes { get; } = new ItemList<INote>();
        public ItemList<IMedia> Media { get; } = new ItemList<IMedia>();

        public IList<IChild> GetChildren() { return m_children.AsReadOnly(); }
        public IList<IRelationship> GetRelationships() { return m_relationships.AsReadOnly(); }
        public IRelationship GetPreferredRelationship() { return m_relationships.FirstOrDefault(); }
    }

    public class FtmChild : IChild
    {
        public IPerson Person { get; internal set; }
    }

    public class FtmFact : IFact, INoteContainer
    {
        public FactID ID { get; internal set; }
        public FactType Type { get; internal set; }
        public FactDate Date { get; internal set; }
        public Place Place { get; internal set; }
        public string Text { get; internal set; }
        public ItemList<ICitation> Citations { get; } = new ItemList<ICitation>();
        public ItemList<INote> Notes { get; } = new ItemList<INote>();
    }

    public class FtmRelationship : IRelationship, INoteContainer
    {
        public RelationshipID ID { get; internal set; }
        public RelationshipNature Nature { get; internal set; }
        public IPerson Primary { get; internal set; }
        public IPerson Secondary { get; internal set; }
        public FactList Facts { get; } = new FactList();
        public ItemList<ICitation> Citations { get; } = new ItemList<ICitation>();
        public ItemList<INote> Notes { get; } = new ItemList<INote>();

        /// <summary>Where this relationship stands among the secondary person's, from 1.</summary>
        public int SpouseOrderForSecondary
        {
            get { return Secondary == null ? 0 : Secondary.GetRelationships().IndexOf(this) + 1; }
        }
    }

    public class FtmCitation : ICitation
    {
        public SourceID ID { get; internal set; }
        public string CitationText { get; internal set; }
        public string Location { get; internal set; }
        public ISource Master { get; internal set; }

        /// <summary>Author, title, (place: publisher, date), location: the parts that are given.</summary>
        public override string ToString()
        {
            string publication = string.Join(", ", new[] { Master.PublisherName, Master.PublishDate }.Where(s => !string.IsNullOrEmpty(s)));
            if (!string.IsNullOrEmpty(Master.PublisherLocation))
                publication = publication.Length > 0 ? Master.PublisherLocation + ": " + publication : Master.PublisherLocation;
            if (publication.Length > 0)
                publication = "(" + publication + ")";
            return string.Join(", ", new[] { Master.Author, Master.Title, publication, Location }.Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    public class FtmSource : ISource
    {
        public SourceID ID { get; internal set; }
        public string Author { get; internal set; }
        public string Title { get; internal set; }
        public string Comment { get; internal set; }
        public string CallNumber { get; internal set; }
        public string PublisherName { get; internal set; }
        public string PublishDate { get; internal set; }
        public string PublisherLocation { get; internal set; }
        public IRepository Repository { get; internal set; }
    }

    public class FtmRepository : IRepository
    {
        public int ID { get; internal set; }
        public string Name { get; internal set; }
        public string Address { get; internal set; }
        public string Email { get; internal set; }
        public string Phone { get; internal set; }
    }

    public class FtmNote : INote
    {
        public int ID { get; internal set; }
        public string Text { get; internal set; }
    }

    public class FtmMedia : IMedia
    {
        public string Filename { get; internal set; }
    }
}
