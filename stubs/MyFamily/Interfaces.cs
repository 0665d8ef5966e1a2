// Stand-in for the tree application's data interfaces (MyFamily.Shared.Interfaces), which can't
// be had here: only the types and members that NFTMfile calls, read from a tree file by
// ExternalAccess.GetDataService.
using System;
using System.Collections.Generic;

namespace MyFamily.Shared.Interfaces
{
    public struct PersonID
    {
        private int m_value;
        public static implicit operator int(PersonID id) { return id.m_value; }
        public static implicit operator PersonID(int value) { return new PersonID { m_value = value }; }
        public override string ToString() { return m_value.ToString(); }
    }

    public struct FactID
    {
        private int m_value;
        public static implicit operator int(FactID id) { return id.m_value; }
        public static implicit operator FactID(int value) { return new FactID { m_value = value }; }
        public override string ToString() { return m_value.ToString(); }
    }

    public struct RelationshipID
    {
        private int m_value;
        public static implicit operator int(RelationshipID id) { return id.m_value; }
        public static implicit operator RelationshipID(int value) { return new RelationshipID { m_value = value }; }
        public override string ToString() { return m_value.ToString(); }
    }

    public struct SourceID
    {
        private int m_value;
        public static implicit operator int(SourceID id) { return id.m_value; }
        public static implicit operator SourceID(int value) { return new SourceID { m_value = value }; }
        public override string ToString() { return m_value.ToString(); }
    }

    /// <summary>Fact types as the tree file writes them; custom facts are TAG.</summary>
    public enum FactTypeID { BIR, CHI, BAP, MARR, OCCU, RESI, DEA, BUR, TAG }

    public enum Sex { male, female, unknown }

    public enum RelationshipNature { Spouse, Partner, Friend, Unknown }

    public class FactType
    {
        public FactTypeID ID { get; internal set; }
        public string Name { get; internal set; }
        public override string ToString() { return Name; }
    }

    public class FactDate
    {
        public int Day { get; internal set; }
        public int Month { get; internal set; }
        public int Year { get; internal set; }
    }

    public class Place
    {
        public int ID { get; internal set; }
        public string Name { get; internal set; }
    }

    /// <summary>The items of one kind that a person, fact or relationship holds, in file order.</summary>
    public class ItemList<T>
    {
        internal List<T> m_items = new List<T>();
        public int Count { get { return m_items.Count; } }
        public IList<T> GetAll() { return m_items.AsReadOnly(); }
    }

    public class FactList : ItemList<IFact>
    {
        internal List<IFact> m_preferred = new List<IFact>();
        public IList<IFact> GetPreferred() { return m_preferred.AsReadOnly(); }
    }

    public class PersonList : ItemList<IPerson>
    {
        public IPerson Get(PersonID id) { return m_items.Find(p => p.ID == id); }
        public IList<IPerson> FindAll(Predicate<IPerson> match) { return m_items.FindAll(match); }
    }

    public interface IDataService : IDisposable
    {
        PersonList People { get; }
        int PersonCount { get; }
        string FileName { get; }
    }

    public interface IPersonName
    {
        string GivenName { get; }
        string FamilyName { get; }
        string NameSuffix { get; }
    }

    public interface IPerson
    {
        PersonID ID { get; }
        int PID { get; }
        IPersonName Name { get; set; }
        Sex Sex { get; }
        FactList Facts { get; }
        IPerson Father { get; }
        IPerson Mother { get; }
        IMedia Photo { get; }
        IList<IChild> GetChildren();
        IList<IRelationship> GetRelationships();
        IRelationship GetPreferredRelationship();
    }

    public interface IChild
    {
        IPerson Person { get; }
    }

    public interface ICitationContainer
    {
        ItemList<ICitation> Citations { get; }
    }

    public interface INoteContainer
    {
        ItemList<INote> Notes { get; }
    }

    public interface IMediaContainer
    {
        ItemList<IMedia> Media { get; }
    }

    public interface IFact : ICitationContainer
    {
        FactID ID { get; }
        FactType Type { get; }
        FactDate Date { get; }
        Place Place { get; }
        string Text { get; }
    }

    public interface IRelationship : ICitationContainer
    {
        RelationshipID ID { get; }
        RelationshipNature Nature { get; }
        IPerson Primary { get; }
        IPerson Secondary { get; }
        FactList Facts { get; }
    }

    /// <summary>ToString gives the citation formatted from its source.</summary>
    public interface ICitation
    {
        SourceID ID { get; }
        string CitationText { get; }
        string Location { get; }
        ISource Master { get; }
    }

    public interface ISource
    {
        SourceID ID { get; }
        string Author { get; }
        string Title { get; }
        string Comment { get; }
        string CallNumber { get; }
        string PublisherName { get; }
        string PublishDate { get; }
        string PublisherLocation { get; }
        IRepository Repository { get; }
    }

    public interface IRepository
    {
        int ID { get; }
        string Name { get; }
        string Address { get; }
        string Email { get; }
        string Phone { get; }
    }

    public interface INote
    {
        int ID { get; }
        string Text { get; }
    }

    public interface IMedia
    {
        string Filename { get; }
    }
}
