// Stand-in for the Develope CMS framework: full-text search over the contents' titles, codes and translated titles, paged.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Develope.Contents;
using Develope.Web.Helpers;
using Develope.Web.Models;
using Microsoft.EntityFrameworkCore;

namespace Develope.Web.Services
{
    public class SearchService
    {
        public int PageSize { get; set; } = 12;
        public int AutocompletePageSize { get; set; } = 10;

        /// <summary>
        /// Contents whose Title or Code contains each word of the term (words joined by spaces or "+", any case),
        /// or whose title translated into the index's language ("katalog_en" → en) does; published ones only, by title. Page from 0.
        /// </summary>
        public PagedList<T> Search<T>(string term, string index, int page, string repository = "base") where T : class
        {
            var size = (index ?? "").StartsWith("autocomplete", StringComparison.OrdinalIgnoreCase) ? AutocompletePageSize : PageSize;
            term = (term ?? "").Trim();
            if (term.Length == 0) return new PagedList<T>(Array.Empty<T>(), page, size, 0);
            var lang = (index ?? "").Contains('_') ? index.Substring(index.LastIndexOf('_') + 1) : null;
            var words = term.ToLowerInvariant().Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);

            using var ctx = RepositoryDbContext.Create(repository);
            IQueryable<T> query = ctx.Set<T>();
            var it = Expression.Parameter(typeof(T), "it");
            Expression match = null;
            var like = typeof(DbFunctionsExtensions).GetMethod(nameof(DbFunctionsExtensions.Like),
                new[] { typeof(DbFunctions), typeof(string), typeof(string), typeof(string) });
            var lower = typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes);
            foreach (var word in words)
            {
                var pattern = "%" + word.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";
                Expression wordMatch = null;
                foreach (var name in new[] { "Title", "Code", "Name" })
                {
                    var prop = typeof(T).GetProperty(name);
                    if (prop?.PropertyType != typeof(string)) continue;
                    var call = Expression.Call(like, Expression.Constant(EF.Functions), Expression.Call(Expression.Property(it, prop), lower), Expression.Constant(pattern), Expression.Constant("\\"));
                    wordMatch = wordMatch == null ? call : Expression.OrElse(wordMatch, call);
                }
                if (!string.IsNullOrEmpty(lang) && typeof(ContentBase).IsAssignableFrom(typeof(T)))
                {
                    var translated = ctx.Set<LangTranslation>().Where(t => t.Language == lang && EF.Functions.Like(t.Value.ToLower(), pattern, "\\")).Select(t => t.ObjectUUID);
                    var contains = Expression.Call(typeof(Queryable), nameof(Queryable.Contains), new[] { typeof(string) },
                        translated.Expression, Expression.Property(it, nameof(ContentBase.UUID)));
                    wordMatch = wordMatch == null ? contains : Expression.OrElse(wordMatch, contains);
                }
                if (wordMatch == null) break;
                match = match == null ? wordMatch : Expression.AndAlso(match, wordMatch);
            }
            if (match == null) return new PagedList<T>(Array.Empty<T>(), page, size, 0);
            query = query.Where(Expression.Lambda<Func<T, bool>>(match, it));
            query = QueryHelper.WherePublished(query);
            query = QueryHelper.OrderByProperty(query, typeof(T).GetProperty("Title") != null ? "Title" : "UtcCreationDate");
            var result = new PagedList<T>(query, Math.Max(page, 0), size);
            ctx.LoadLists(result);
            return result;
        }
    }
}
