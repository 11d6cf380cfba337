// Stand-in for the Develope membership framework: the base of the plain member pages (message from the query, current path).
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;

namespace Develope.Membership.Components
{
    public abstract class MemberPageBase : ComponentBase
    {
        [Parameter] public string SiteName { get; set; }
        /// <summary>Where to go after success (a local URL); none stays on the page with its success message.</summary>
        [Parameter] public string SuccessRedirectUrl { get; set; }
        /// <summary>Whatever else the page's module passes is accepted and ignored.</summary>
        [Parameter(CaptureUnmatchedValues = true)] public System.Collections.Generic.Dictionary<string, object> OtherParameters { get; set; }

        [Inject] protected NavigationManager Navigation { get; set; }
        [Inject] protected Services.MembershipService MembershipService { get; set; }

        protected string Error { get; private set; }
        protected bool Ok { get; private set; }
        /// <summary>This page's path, where the endpoint returns with ?error= or ?ok=1.</summary>
        protected string Back { get; private set; }

        protected override void OnParametersSet()
        {
            var uri = new Uri(Navigation.Uri);
            Back = uri.AbsolutePath;
            var query = QueryHelpers.ParseQuery(uri.Query);
            Error = query.TryGetValue("error", out var e) ? e.ToString() : null;
            Ok = query.ContainsKey("ok");
        }
    }
}
