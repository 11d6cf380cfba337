// Stand-in for the Develope CMS framework: an e-mail's settings (App_Data/mailconfigs.json, key "site:UUID").
using System.Text.Json.Serialization;
using Develope.Config;

namespace Develope.Web.Config
{
    /// <summary>
    /// A mail: recipients, sender, subject and text. "{Name}" in the subject, text and recipients is replaced by the
    /// property Name of the model sent with it.
    /// </summary>
    public class MailConfig : Persistable
    {
        public string SiteName { get; set; } = "base";
        public string UUID { get; set; }
        /// <summary>Addresses separated by ',' or ';'.</summary>
        public string RecipientAddresses { get; set; }
        public string CopyAddresses { get; set; }
        public string SenderAddress { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public bool IsHtml { get; set; } = true;
        public string[] AttachmentFiles { get; set; }
        public bool DeleteAtachmentsAfterSend { get; set; }

        [JsonIgnore] public override string PersistKey => $"{SiteName}:{UUID}";
    }
}
