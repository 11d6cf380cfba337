/*
 * Shows the current member's login state. The logged user is looked up once during initialization,
 * keyed by the site's full name or "base" when that is null. If there is no user, it renders login
 * and registration links. Otherwise it renders the user's name linked to the profile and a logout
 * button. That button submits a plain HTML form that posts to /member/logout with a redirect back
 * to the site root.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Develope.Sites;
using Develope.Membership.Services;
using Develope.Web.Components;
using Develope.Sites.Models;
using System.Threading.Tasks;
using Develope.WebModules.Implementations;
using Blazorise;
using Develope.Membership.Models;
using System.Security.Claims;

namespace GarraRex.Components
{
    public class MemberInfo : FrontComponentBase
    {
        [ Inject ]
        MembershipService membershipService { get; set; }

        /// <summary>
        /// Assigned only in OnInitializedAsync, and a null value selects the login and registration
        /// branch.
        /// </summary>
        MembershipUser user;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "reg");

            if (user == null)
            {
                __builder.OpenElement(2, "div");
                __builder.AddContent(3, LabelWithLink(frontHtmlService.PageUrl("membership/login", site, null), "", "layout-login", "Přihlášení", "front"));
                __builder.AddMarkupContent(4, "\r\n            ");
                __builder.AddMarkupContent(5, "<span>/</span>\r\n            ");
                __builder.AddContent(6, LabelWithLink(frontHtmlService.PageUrl("membership/registrace", site, null), "", "layout-register", "Registrace", "front"));
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(7, "form");
                __builder.AddAttribute(8, "id", "logoutForm");
                __builder.AddAttribute(9, "method", "post");
                __builder.AddAttribute(10, "action", "/member/logout");
                __builder.AddMarkupContent(11, "<input type=\"hidden\" value=\"/\" name=\"redirect\">\r\n            ");

                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "label-input");
                __builder.OpenElement(14, "a");
                // The profile URL is built with a null site, unlike the login and registration
                // links, which pass the current site.
                __builder.AddAttribute(15, "href", frontHtmlService.PageUrl("membership/profile", null, null));
                __builder.OpenElement(16, "strong");
                __builder.AddContent(17, user.UserName);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\r\n\r\n            ");

                __builder.OpenComponent<Button>(19);
                __builder.AddAttribute(20, "Type", ButtonType.Submit);
                // A submit-type button with the form attribute naming logoutForm sends the
                // ordinary HTML post rather than raising a Blazor event.
                __builder.AddAttribute(21, "form", "logoutForm");
                __builder.AddAttribute(22, "Class", "logout-btn");
                __builder.AddAttribute(23, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    // The logout label is looked up under the same site key as the user, falling
                    // back to "base" when FullName is null.
                    __builder2.AddContent(24, frontHtmlService.GetLabel(site.FullName ?? "base", "MemberLogin.Logout", null));
                }));
                __builder.CloseComponent();

                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            
            // Blazor runs OnInitializedAsync once per component instance, so the user is not
            // re-read on later renders, and a login or logout elsewhere shows only after the
            // component is recreated.
            user = membershipService.GetLoggedUser(site.FullName ?? "base");
        }
    }
}
