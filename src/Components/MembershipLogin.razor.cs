/*
 * Renders a member login box for one site, or a logout form when a member is already signed in.
 * OnInitialized resolves the site, reads the logged user once, registers default label texts and
 * builds the forgot-password link; BuildRenderTree then picks its branch from that user. In the
 * login branch the fields post to /member/postlogin, either straight from a submit button when
 * UseControllerPost is true or, otherwise, only after doLogin has validated the fields, confirmed
 * the credentials through the membership service and asked JavaScript to submit the form. Every
 * service call and label lookup uses SiteName, falling back to "base" when it is null.
 */
using Develope.Helpers;
using Develope.Sites;
using Develope.Web.Helpers;
using Develope.Web.Models;
using Develope.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Threading.Tasks;


namespace GarraRex.Components
{
    public class MembershipLogin : ComponentBase
    {
        /// <summary>
        /// Value of the hidden "redirect" field in the login form, sent with the post to
        /// /member/postlogin.
        /// </summary>
        [Parameter] public string SuccessRedirectUrl { get; set; }
        /// <summary>
        /// Value of the hidden "redirect" field in the logout form posted to /member/logout.
        /// </summary>
        [Parameter] public string LogoutRedirectUrl { get; set; }
        /// <summary>
        /// Site key for every membership and label call; when null, each call uses "base" instead.
        /// </summary>
        [Parameter] public string SiteName { get; set; }

        /// <summary>
        /// Chooses how the login button works: true renders a submit button tied to loginForm, with
        /// doLogin not wired to it; false, the default, routes the click through doLogin, which
        /// validates and checks the credentials before posting.
        /// </summary>
        [Parameter] public bool UseControllerPost { get; set; } = false;


        [Inject] private IJSRuntime jsRuntime { get; set; }
        [Inject] private Develope.Membership.Services.MembershipService membershipService { get; set; }
        [Inject] private NavigationManager navManager { get; set; }
        [Inject] private FrontHtmlService frontHtmlService { get; set; }

        /// <summary>
        /// Two-way bound to the user name and password inputs; doLogin reads the credentials from
        /// here, while the posted form carries the same values under the inputs' name attributes.
        /// </summary>
        private LoginModel model = new LoginModel();
        /// <summary>
        /// Message shown under the login button when non-empty; doLogin sets it on a failed login
        /// or an exception and clears it at the start of each attempt that passes validation.
        /// </summary>
        private string error;
        /// <summary>
        /// Filled by the component reference capture in the login branch, so it stays null until
        /// that branch has rendered; doLogin calls ValidateAll on it.
        /// </summary>
        private Blazorise.Validations validations;

        /// <summary>
        /// Member read once in OnInitialized; non-null selects the logout view. It is not refreshed
        /// later, so the view switches only when the component is initialized again.
        /// </summary>
        private Develope.Membership.Models.MembershipUser user;

        /// <summary>
        /// URL of the membership/forgotpassword page for the current site, built once in
        /// OnInitialized and used as the lost-password link's href.
        /// </summary>
        private MarkupString forgotPasswordUrl;
        /// <summary>
        /// Site resolved from SiteName; read only in OnInitialized to build the forgot-password
        /// URL.
        /// </summary>
        private Site site;

        /// <summary>
        /// Builds the markup from the current state: the logout form when user is set, otherwise
        /// the login form. The integer in each builder call is a fixed sequence position the
        /// renderer uses to match elements between renders, so each must stay a unique literal when
        /// the markup is edited.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (user != null)
            {
                __builder.OpenElement(0, "form");
                __builder.AddAttribute(1, "id", "logoutForm");
                __builder.AddAttribute(2, "method", "post");
                __builder.AddAttribute(3, "action", "/member/logout");
                __builder.OpenElement(4, "input");
                __builder.AddAttribute(5, "type", "hidden");
                __builder.AddAttribute(6, "value", Develope.Web.Helpers.ComponentHelper.HtmlRaw(this, LogoutRedirectUrl));
                __builder.AddAttribute(7, "name", "redirect");
                __builder.CloseElement();
                __builder.AddMarkupContent(8, "\r\n        ");
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "label-input");
                __builder.AddContent(11, label("MemberLogin.LoggedAs"));
                __builder.AddContent(12, " ");
                __builder.OpenElement(13, "strong");
                __builder.AddContent(14, user.UserName);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(15, "\r\n\r\n\r\n        ");
                // The button's form attribute ties it to logoutForm by id, so clicking it posts
                // that form together with the hidden redirect field.
                __builder.OpenComponent<Blazorise.Button>(16);
                __builder.AddAttribute(17, "Type", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.ButtonType>(Blazorise.ButtonType.Submit));
                __builder.AddAttribute(18, "form", "logoutForm");
                __builder.AddAttribute(19, "Class", "logout-btn");
                __builder.AddAttribute(20, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddContent(21, label("MemberLogin.Logout"));
                }
                ));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(22, "div");
                __builder.AddAttribute(23, "class", "login-form");
                // EditForm gets id, method and action as extra attributes, which gives the
                // rendered form element its post target; doLogin's JavaScript call refers to it by
                // the id loginForm.
                __builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.EditForm>(24);
                __builder.AddAttribute(25, "Model", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(model));
                __builder.AddAttribute(26, "id", "loginForm");
                __builder.AddAttribute(27, "method", "post");
                __builder.AddAttribute(28, "action", "/member/postlogin");
                __builder.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)(context => new Microsoft.AspNetCore.Components.RenderFragment(__builder2 => {
                    __builder2.OpenComponent<Blazorise.Validations>(30);
                    __builder2.AddAttribute(31, "Model", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(model));
                    // With ValidateOnLoad false, empty fields show no validation state until
                    // validation runs.
                    __builder2.AddAttribute(32, "ValidateOnLoad", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
                    __builder2.AddAttribute(33, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                        __builder3.OpenElement(34, "input");
                        __builder3.AddAttribute(35, "type", "hidden");
                        __builder3.AddAttribute(36, "value", Develope.Web.Helpers.ComponentHelper.HtmlRaw(this, SuccessRedirectUrl));
                        __builder3.AddAttribute(37, "name", "redirect");
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(38, "\r\n\r\n                ");
                        __builder3.OpenElement(39, "div");
                        __builder3.AddAttribute(40, "class", "label-input");
                        __builder3.AddContent(41, label("MemberLogin.UserName"));
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(42, "\r\n                ");
                        __builder3.OpenComponent<Blazorise.Validation>(43);
                        // IsNotEmpty makes a blank user name fail ValidateAll, so doLogin stops
                        // before calling the membership service.
                        __builder3.AddAttribute(44, "Validator", (System.Action<Blazorise.ValidatorEventArgs>)Blazorise.ValidationRule.IsNotEmpty);
                        __builder3.AddAttribute(45, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.OpenComponent<Blazorise.TextEdit>(46);
                            // The name attribute is the key the field is posted under; the binding
                            // below keeps model.UserName in step for doLogin.
                            __builder4.AddAttribute(47, "name", "username");
                            __builder4.AddAttribute(48, "Class", "mail-input");
                            __builder4.AddAttribute(49, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(model.UserName));
                            __builder4.AddAttribute(50, "TextChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => model.UserName = __value, model.UserName))));
                            __builder4.AddAttribute(51, "TextExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => model.UserName));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(52, "\r\n\r\n                ");
                        __builder3.OpenElement(53, "div");
                        __builder3.AddAttribute(54, "class", "label-input");
                        __builder3.AddContent(55, label("MemberLogin.Password"));
                        __builder3.CloseElement();
                        __builder3.AddMarkupContent(56, "\r\n                ");
                        __builder3.OpenComponent<Blazorise.Validation>(57);
                        __builder3.AddAttribute(58, "Validator", (System.Action<Blazorise.ValidatorEventArgs>)Blazorise.ValidationRule.IsNotEmpty);
                        __builder3.AddAttribute(59, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                            __builder4.OpenComponent<Blazorise.TextEdit>(60);
                            // The Password role masks the typed text; the value is posted under
                            // the name password.
                            __builder4.AddAttribute(61, "Role", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.TextRole>(Blazorise.TextRole.Password));
                            __builder4.AddAttribute(62, "name", "password");
                            __builder4.AddAttribute(63, "Class", "pass-input");
                            __builder4.AddAttribute(64, "Text", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(model.Password));
                            __builder4.AddAttribute(65, "TextChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => model.Password = __value, model.Password))));
                            __builder4.AddAttribute(66, "TextExpression", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<string>>>(() => model.Password));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                        __builder3.AddMarkupContent(67, "\r\n\r\n                <div class=\"cl\"></div>\r\n                ");
                        __builder3.OpenElement(68, "a");
                        __builder3.AddAttribute(69, "href", forgotPasswordUrl);
                        __builder3.AddAttribute(70, "class", "log-lost");
                        __builder3.AddContent(71, label("MemberLogin.LostPassword"));
                        __builder3.CloseElement();
                        // With UseControllerPost the button is a submit button bound to loginForm
                        // by id, and no credential check from this component runs first.
                        if (UseControllerPost) {
                            __builder3.OpenComponent<Blazorise.Button>(72);
                            __builder3.AddAttribute(73, "Type", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.ButtonType>(Blazorise.ButtonType.Submit));
                            __builder3.AddAttribute(74, "form", "loginForm");
                            __builder3.AddAttribute(75, "Class", "log-btn");
                            __builder3.AddAttribute(76, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.AddContent(77, label("MemberLogin.Login"));
                            }
                            ));
                            __builder3.CloseComponent();
                        }
                        else {
                            // Otherwise the button is of type Button, which submits nothing on its
                            // own; the post happens only from doLogin after a successful
                            // credential check.
                            __builder3.OpenComponent<Blazorise.Button>(78);
                            __builder3.AddAttribute(79, "Type", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Blazorise.ButtonType>(Blazorise.ButtonType.Button));
                            __builder3.AddAttribute(80, "Class", "log-btn");
                            __builder3.AddAttribute(81, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, doLogin));
                            __builder3.AddAttribute(82, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                                __builder4.AddContent(83, label("MemberLogin.Login"));
                            }
                            ));
                            __builder3.CloseComponent();
                        }

                        // Shown only when set, so the first render has no error block.
                        if (!string.IsNullOrEmpty(error))
                        {
                            __builder3.OpenElement(84, "div");
                            __builder3.AddAttribute(85, "class", "error-info");
                            __builder3.AddContent(86, error);
                            __builder3.CloseElement();
                        }
                        __builder3.AddMarkupContent(87, "<div class=\"cl\"></div>");
                    }
                    ));
                    // Stores the Validations instance in the validations field each time this
                    // branch renders.
                    __builder2.AddComponentReferenceCapture(88, (__value) => validations = (Blazorise.Validations)__value);
                    __builder2.CloseComponent();
                }
                )));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Prepares all state the render needs; it runs once before the first render, so a later
        /// change to SiteName does not update site, user or the link.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            site = new Site(SiteName ?? "base").AsActual();

            // The logged-in user decides which view is rendered; null means the login form.
            user = membershipService.GetLoggedUser(SiteName ?? "base");

            // Each call passes a label code and a default text for the same site key that label()
            // reads; the seven codes here are exactly those read in BuildRenderTree and doLogin.
            frontHtmlService.CheckLabel(SiteName ?? "base", "MemberLogin.LoggedAs", "Jste přihlášen jako: ");
            frontHtmlService.CheckLabel(SiteName ?? "base", "MemberLogin.Logout", "Odhlásit");
            frontHtmlService.CheckLabel(SiteName ?? "base", "MemberLogin.UserName", "Uživatelské jméno");
            frontHtmlService.CheckLabel(SiteName ?? "base", "MemberLogin.Login", "Přihlásit");
            frontHtmlService.CheckLabel(SiteName ?? "base", "MemberLogin.Password", "Heslo");
            frontHtmlService.CheckLabel(SiteName ?? "base", "MemberLogin.LostPassword", "Zapomenuté heslo?");
            frontHtmlService.CheckLabel(SiteName ?? "base", "MemberLogin.LoginError", "Nebylo možné Vás přihlásit.");

            // The forgot-password link targets page membership/forgotpassword of the resolved
            // site.
            Develope.Web.Models.Page page = new Page(site, "membership/forgotpassword").AsActual();
            forgotPasswordUrl = (MarkupString)PageHelper.GetPageUrl(page, site);
        }

        /// <summary>
        /// Looks up the text for a label code from the front HTML service under the current site
        /// key; as a MarkupString it is rendered as raw markup.
        /// </summary>
        private MarkupString label(string code)
        {
            return frontHtmlService.GetLabel(SiteName ?? "base", code);
        }

        /// <summary>
        /// Click handler for the non-controller mode: validates the fields, checks the credentials,
        /// then either shows an error or has the browser post the form. Example: a filled user name
        /// and a wrong password pass validation, CheckLoginAsync returns false, error becomes the
        /// LoginError text and the re-render shows it under the button.
        /// </summary>
        protected async Task doLogin()
        {
            // When a field is empty nothing else runs here, and an error left from an earlier
            // attempt stays as it was.
            if (validations.ValidateAll())
            {
                // Cleared first so a successful attempt leaves no stale message after the
                // re-render below.
                error = null;

                try
                {
                    // Credentials come from the bound model; the site key falls back to "base".
                    if (!await membershipService.CheckLoginAsync(model.UserName, model.Password, SiteName ?? "base", null))
                    {
                        error = label("MemberLogin.LoginError").ToString();
                    }
                    else
                    {
                        // Passes the id loginForm to the JavaScript function webTools.submitForm;
                        // that form's post target is /member/postlogin and it carries the
                        // username, password and redirect fields.
                        await jsRuntime.InvokeVoidAsync("webTools.submitForm", "loginForm");
                    }
                }
                catch (System.Exception ex)
                {
                    // Any exception, whether from the credential check or the JavaScript call, is
                    // logged and shown as the same LoginError text as a rejected login.
                    ExceptionHelper.LogException<MembershipLogin>(ex);
                    error = label("MemberLogin.LoginError").ToString();
                }

                // A re-render is requested explicitly so the new error, or its removal, becomes
                // visible.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Form model for the two inputs; both properties start null, and the IsNotEmpty rules
        /// reject them while empty.
        /// </summary>
        public class LoginModel
        {
            public string UserName { get; set; }
            public string Password { get; set; }
        }
    }
}
