// Stand-in for the Develope CMS framework: languages and the translations of contents' properties (LangTranslation rows).
using System;
using System.Collections.Generic;
using System.Linq;
using Develope.Contents;
using Develope.Web.Models;
using Microsoft.EntityFrameworkCore;

namespace Develope.Web.Services
{
    /// <summary>A content whose translations are loaded with it (LangTranslation.ObjectUUID = UUID).</summary>
    public interface ITranslatedContent
    {
        List<LangTranslation> Translations { get; set; }
    }

    public class TranslationService
    {
        public Language GetLanguageByCode(string code, string repository = "base")
        {
            using var ctx = RepositoryDbContext.Create(repository ?? "base");
            return ctx.Set<Language>().AsNoTracking().FirstOrDefault(it => it.Code == code);
        }

        public Language AddLanguage(Language language)
        {
            using var ctx = RepositoryDbContext.Create(language.Repository ?? "base");
            return ctx.Save(language);
        }

        /// <summary>Stores (or updates) the translation; a content not yet saved already has its UUID (ContentBase gives it at creation).</summary>
        public LangTranslation AddTranslation(ContentBase obj, string language, string propertyName, string value)
        {
            using var ctx = RepositoryDbContext.Create(obj.Repository ?? "base");
            var uuid = obj.UUID;
            var t = ctx.Set<LangTranslation>().FirstOrDefault(it => it.ObjectUUID == uuid && it.Language == language && it.PropertyName == propertyName)
                    ?? new LangTranslation { ObjectUUID = uuid, Language = language, PropertyName = propertyName, Repository = obj.Repository ?? "base" };
            t.Value = value;
            return ctx.Save(t);
        }

        public void RemoveTranslation(ContentBase obj, string language, string propertyName)
        {
            if (string.IsNullOrEmpty(obj.UUID)) return;
            using var ctx = RepositoryDbContext.Create(obj.Repository ?? "base");
            var uuid = obj.UUID;
            var rows = ctx.Set<LangTranslation>().Where(it => it.ObjectUUID == uuid && it.Language == language && it.PropertyName == propertyName).ToList();
            if (rows.Count == 0) return;
            ctx.RemoveRange(rows);
            ctx.SaveChanges();
        }
    }
}
