// Stand-in for the Develope CMS framework: lets every other endpoint (controllers' {controller}/{action}) win over the front's catch-all page.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Routing.Matching;

namespace Develope.Web.Host
{
    public class FrontPagePolicy : MatcherPolicy, IEndpointSelectorPolicy
    {
        public override int Order => 0;

        private static bool isFrontPage(Endpoint endpoint)
            => endpoint is RouteEndpoint re && re.RoutePattern.RawText?.Contains("{*") == true
               && endpoint.Metadata.GetMetadata<Microsoft.AspNetCore.Components.Endpoints.ComponentTypeMetadata>()?.Type == typeof(FrontPage);

        public bool AppliesToEndpoints(IReadOnlyList<Endpoint> endpoints) => endpoints.Count > 1 && endpoints.Any(isFrontPage);

        public Task ApplyAsync(HttpContext httpContext, CandidateSet candidates)
        {
            var other = false;
            for (int i = 0; i < candidates.Count; i++)
                if (candidates.IsValidCandidate(i) && !isFrontPage(candidates[i].Endpoint)) other = true;
            if (other)
                for (int i = 0; i < candidates.Count; i++)
                    if (isFrontPage(candidates[i].Endpoint)) candidates.SetValidity(i, false);
            return Task.CompletedTask;
        }
    }
}
