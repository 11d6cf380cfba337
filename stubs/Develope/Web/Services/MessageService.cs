// Stand-in for the Develope CMS framework: sends mails with System.Net.Mail into the pickup folder (setting Mail:PickupDirectory).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Develope.Web.Config;
using Microsoft.Extensions.Configuration;

namespace Develope.Web.Services
{
    public class MessageService
    {
        public const string DefaultSender = "webmailer@shop.example";
        private readonly IConfiguration configuration;

        public MessageService(IConfiguration configuration = null)
        {
            this.configuration = configuration;
        }

        /// <summary>The folder the mails are written to: Mail:PickupDirectory (relative to the content root), default App_Data/mail.</summary>
        public string PickupDirectory
        {
            get
            {
                var dir = configuration?["Mail:PickupDirectory"];
                var root = Develope.Environment.Current?.ContentRootPath ?? Directory.GetCurrentDirectory();
                dir = string.IsNullOrWhiteSpace(dir) ? Path.Combine(Develope.Environment.Current?.CmsDataPhysicalPath ?? Path.Combine(root, "App_Data"), "mail") : Path.Combine(root, dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public Task SendMessage(MailConfig config) => SendMessage(config, null, null);

        /// <summary>Sends the mail; "{Name}" in subject, text and recipients takes the model's property Name. The recipients
        /// are the given ones, else the config's, else the model's Email.</summary>
        public Task SendMessage(MailConfig config, object model, string recipients = null)
        {
            config ??= new MailConfig { Subject = model?.GetType().Name, Text = describe(model) };
            var to = fill(!string.IsNullOrWhiteSpace(recipients) ? recipients : config.RecipientAddresses, model);
            if (string.IsNullOrWhiteSpace(to)) to = model?.GetType().GetProperty("Email")?.GetValue(model) as string;
            if (string.IsNullOrWhiteSpace(to)) throw new InvalidOperationException($"The mail '{config.UUID}' has no recipient.");

            using var message = new MailMessage
            {
                From = new MailAddress(string.IsNullOrWhiteSpace(config.SenderAddress) ? DefaultSender : config.SenderAddress),
                Subject = fill(config.Subject ?? "", model).Replace("\r", " ").Replace("\n", " "),
                Body = fill(config.Text ?? "", model, config.IsHtml),
                IsBodyHtml = config.IsHtml,
                BodyEncoding = System.Text.Encoding.UTF8,
                SubjectEncoding = System.Text.Encoding.UTF8,
            };
            foreach (var address in split(to)) message.To.Add(address);
            foreach (var address in split(fill(config.CopyAddresses, model))) message.CC.Add(address);
            foreach (var file in config.AttachmentFiles ?? Array.Empty<string>())
                if (File.Exists(file)) message.Attachments.Add(new Attachment(file));

            using (var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = PickupDirectory })
                client.Send(message);
            message.Attachments.Dispose();

            if (config.DeleteAtachmentsAfterSend)
                foreach (var file in config.AttachmentFiles ?? Array.Empty<string>())
                    if (File.Exists(file)) File.Delete(file);
            return Task.CompletedTask;
        }

        private static string[] split(string addresses)
            => (addresses ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        /// <summary>Replaces "{Name}" by the model's property; in an HTML body the values are HTML-encoded (a visitor's text stays text).</summary>
        private static string fill(string text, object model, bool html = false)
        {
            if (string.IsNullOrEmpty(text) || model == null) return text;
            return Regex.Replace(text, @"\{(\w+)\}", m =>
            {
                var p = model.GetType().GetProperty(m.Groups[1].Value);
                if (p == null) return m.Value;
                var value = Convert.ToString(p.GetValue(model), System.Globalization.CultureInfo.GetCultureInfo("cs-CZ")) ?? "";
                return html ? value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;") : value;
            });
        }

        private static string describe(object model)
            => model == null ? "" : string.Join("<br/>", model.GetType().GetProperties()
                .Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType.IsValueType || p.PropertyType == typeof(string)))
                .Select(p => $"{p.Name}: {System.Net.WebUtility.HtmlEncode(Convert.ToString(p.GetValue(model)))}"));
    }
}
