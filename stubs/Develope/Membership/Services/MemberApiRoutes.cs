// Stand-in for the Develope membership framework: the member endpoints the stand-in maps.
namespace Develope.Membership.Services.ApiClient
{
    /// <summary>The member endpoints the stand-in maps (the framework's API client talks to these).</summary>
    public static class MemberApiRoutes
    {
        public const string PostLogin = "/member/postlogin";
        public const string Logout = "/member/logout";
        public const string Login = "/Member/Login";
        public const string Register = "/member/register";
        public const string ChangePassword = "/member/changepassword";
        public const string ForgotPassword = "/member/forgotpassword";
        public const string LoginPage = "/membership/login";
    }
}
