// Stand-in for the tree application's MyFamily.Shared, which can't be had here: the person and
// name that NFTMfile builds as a search probe. ExternalAccess names the file's people with
// TempPersonName too.
using MyFamily.FTM.Data;
using MyFamily.Shared.Interfaces;

namespace MyFamily.Shared
{
    public class TempPerson : FtmPerson
    {
    }

    public class TempPersonName : IPersonName
    {
        public TempPersonName(string given, string family, string suffix)
        {
            GivenName = given;
            FamilyName = family;
            NameSuffix = suffix;
        }

        public string GivenName { get; private set; }
        public string FamilyName { get; private set; }
        public string NameSuffix { get; private set; }

        public override string ToString() { return GivenName + " " + FamilyName; }
    }
}
