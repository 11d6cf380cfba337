// Stand-in for the Develope CMS framework: stores a posted form in the repository and mails it (MailConfig, pickup folder).
using System.Threading.Tasks;
using Develope.Contents;
using Develope.Web.Config;
using Develope.Web.Services;
using Develope.WebModules.Models;
using Microsoft.Extensions.Configuration;

namespace Develope.WebModules.Services
{
    public class PostedFormService
    {
        private readonly MessageService messageService;
        private readonly IConfiguration configuration;

        public PostedFormService(MessageService messageService, IConfiguration configuration)
        {
            this.messageService = messageService;
            this.configuration = configuration;
        }

        /// <summary>Saves the form and mails it with the site's MailConfig (else the base site's, else a plain one to Develope:FormRecipient).</summary>
        public async Task<FormPosted> PostAsync(FormPosted form, string mailConfigUUID = "Mail.FormPosted")
        {
            using (var ctx = RepositoryDbContext.Create(form.Repository ?? "base"))
                ctx.Save(form);
            var config = new MailConfig { SiteName = form.SiteName ?? "base", UUID = mailConfigUUID }.AsActual()
                         ?? new MailConfig { SiteName = "base", UUID = mailConfigUUID }.AsActual()
                         ?? new MailConfig
                         {
                             UUID = mailConfigUUID,
                             RecipientAddresses = configuration?["Develope:FormRecipient"] ?? "info@shop.example",
                             Subject = "Formulář {FormName} ze stránek",
                             Text = "Jméno: {Name}<br/>Telefon: {Phone}<br/>E-mail: {Email}<br/>Stránka: {Url}<br/><br/>{Text}",
                         };
            await messageService.SendMessage(config, form);
            return form;
        }
    }
}
