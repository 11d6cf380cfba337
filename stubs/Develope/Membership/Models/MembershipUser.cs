// Stand-in for the Develope membership framework: the stored member (a content of the repository) and the membership config.
#nullable disable
using Develope.Contents;

namespace Develope.Membership.Models
{
    public class MembershipUser : ContentBase
    {
        public MembershipUser() : base("MembershipUser") { Repository = "base"; }

        public string UserName { get; set; }
        public string NormalizedUserName { get; set; }
        public string Email { get; set; }
        public string NormalizedEmail { get; set; }
        public bool EmailConfirmed { get; set; }
        public string PasswordHash { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        /// <summary>The membership (site group) the member belongs to.</summary>
        public string MembershipUUID { get; set; }
    }
}

namespace Develope.Membership
{
    /// <summary>The membership settings of a site and module (kept in App_Data/membershipconfigs.json).</summary>
    public class MembershipConfig : Develope.Config.Persistable
    {
        public string SiteName { get; set; } = "base";
        public string ModuleKey { get; set; }
        public string RepositoryName { get; set; } = "base";
        public override string PersistKey => (SiteName ?? "base") + (ModuleKey ?? "");
    }
}
