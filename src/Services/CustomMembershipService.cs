/*
 * Extends membership handling so users are read as the project's own user type together with their
 * addresses, and newly registered users are handed to ExportService.
 */
using Develope.Membership.Models;
using Develope.Membership.Services;
using Develope.Payments.CSOB;
using GarraRex.Models.Contents;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;
using PaymentMethod = Develope.Shop.Models.PaymentMethod;
using Develope.Contents;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Develope.Helpers;
using System;
using Microsoft.Extensions.DependencyInjection;

namespace GarraRex.Services
{
    public class CustomMembershipService : MembershipService
    {
        private readonly IServiceProvider serviceProvider;

        public CustomMembershipService(IServiceProvider _serviceProvider) : base(_serviceProvider)
        {
            serviceProvider = _serviceProvider;
        }

        public override MembershipUser? GetUser(string UUID, string siteName = "base", string? modulekey = null)
        {
            // The repository is chosen from the config of the given site and module and is
            // disposed when the method returns. FirstOrDefault runs the query before that and
            // returns null when no user has the UUID.
            using var repo = RepositoryDbContext.Create(GetConfig(siteName, modulekey).RepositoryName);
            // Include loads the Addresses collection in the same query, so callers can still read
            // it after the context is disposed.
            var query = repo.Set<CustomMembershipUser>()
                .Include(it => it.Addresses)
                .Where(it => it.UUID == UUID);
            return query.FirstOrDefault();
        }

        public async override Task<MembershipUser?> RegisterUser(MembershipUser user, string siteName = "base", string? modulekey = null, bool sendEmail = true)
        {
            // The as cast gives null when the base returns another user type; then nothing is
            // exported and null is returned.
            var createdUser = (await base.RegisterUser(user, siteName, modulekey, sendEmail)) as CustomMembershipUser;

            // Export is tied to sendEmail, so a registration made without an e-mail skips the
            // export as well.
            if (createdUser != null && sendEmail)
            {
                // ExportService is resolved from the provider at call time, not passed in through
                // the constructor.
                var exportService = serviceProvider.GetRequiredService<ExportService>();
                exportService.ExportAddress(null, createdUser);
            }

            return createdUser;
        }
    }
}
