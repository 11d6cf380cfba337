// Stand-in for the Develope admin/member portal: the form models of the member pages (registration, password change, lost password).
using Microsoft.AspNetCore.Http;

namespace Develope.BlazorAdmin.ViewModels.MemberBlazorPortal
{
    public class RegisterViewModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string PasswordConfirm { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }

        public static RegisterViewModel FromForm(IFormCollection form) => new()
        {
            Email = form["email"].ToString().Trim(),
            Password = form["password"],
            PasswordConfirm = form["password2"],
            FirstName = form["firstname"].ToString().Trim(),
            Surname = form["surname"].ToString().Trim(),
        };
    }

    public class ChangePasswordViewModel
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
        public string NewPasswordConfirm { get; set; }

        public static ChangePasswordViewModel FromForm(IFormCollection form) => new()
        {
            OldPassword = form["oldpassword"],
            NewPassword = form["password"],
            NewPasswordConfirm = form["password2"],
        };
    }
}
