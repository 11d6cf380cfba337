// Stand-in for the Develope CMS framework: front helpers (translations, page URLs and routes, URL parameters, queries, components).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Develope.Contents;
using Develope.Sites;
using Develope.Web.Models;
using Develope.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;

namespace Develope.Web.Helpers
{
    public static class TranslationHelper
    {
        private static string mainLanguage;

        /// <summary>The property's value translated into the language (LangTranslation), else the value itself.</summary>
        public static TValue GetTranslated<TValue, T>(this T obj, Expression<Func<T, TValue>> property, string language)
        {
            if (obj == null) return default;
            var prop = (property.Body as MemberExpression)?.Member as PropertyInfo;
            var value = prop != null && prop.DeclaringType!.IsInstanceOfType(obj) ? (TValue)prop.GetValue(obj) : property.Compile()(obj);
            if (prop == null || typeof(TValue) != typeof(string) || string.IsNullOrEmpty(language) || obj is not ContentBase content) return value;
            mainLanguage ??= Develope.Environment.Current == null ? "cs" : Develope.Environment.GetService<ISiteManager>()?.GetSite("base")?.Language ?? "cs";
            if (string.Equals(language, mainLanguage, StringComparison.OrdinalIgnoreCase)) return value;

            string translated;
            if (obj is ITranslatedContent tc && tc.Translations != null)
                translated = tc.Translations.FirstOrDefault(it => it.Language == language && it.PropertyName == prop.Name)?.Value;
            else
            {
                if (string.IsNullOrEmpty(content.UUID) || Develope.Environment.Current == null) return value;
                using var ctx = RepositoryDbContext.Create(content.Repository ?? "base");
                var uuid = content.UUID;
                translated = ctx.Set<LangTranslation>().AsNoTracking()
                    .Where(it => it.ObjectUUID == uuid && it.Language == language && it.PropertyName == prop.Name)
                    .Select(it => it.Value).FirstOrDefault();
            }
            return string.IsNullOrEmpty(translated) ? value : (TValue)(object)translated;
        }
    }

    public static class PageHelper
    {
        /// <summary>"/prefix/route": the page's Route (or FullName) with {Name} filled from the parameters (object or
        /// dictionary); parameters the route does not take become the query string. Null for no page.</summary>
        public static string GetPageUrl(Page page, Site site, object parameters = null)
        {
            if (page == null) return null;
            site ??= Develope.Environment.GetService<FrontRequestInfoService>()?.GetSite();
            var prefix = site == null ? "" : (Develope.Environment.GetService<ISiteManager>()?.GetSite(site.FullName)?.UrlPrefix ?? site.UrlPrefix ?? "");
            var values = ToDictionary(parameters);
            var segments = new List<string>();
            foreach (var segment in (page.Route ?? page.FullName ?? "").Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (segment.StartsWith("{") && segment.EndsWith("}"))
                {
                    var name = segment.Trim('{', '}', '*');
                    if (values.Remove(name, out var v) && v != null && Convert.ToString(v, CultureInfo.InvariantCulture) is { Length: > 0 } s)
                        segments.Add(segment.StartsWith("{*") ? string.Join("/", s.Split('/').Select(Uri.EscapeDataString)) : Uri.EscapeDataString(s));
                }
                else segments.Add(segment);
            }
            var url = "/" + prefix.Trim('/');
            url = url.TrimEnd('/') + "/" + string.Join("/", segments);
            if (url.Length > 1) url = url.TrimEnd('/');
            var query = string.Join("&", values.Where(it => it.Value != null)
                .Select(it => Uri.EscapeDataString(it.Key) + "=" + Uri.EscapeDataString(Convert.ToString(it.Value, CultureInfo.InvariantCulture))));
            return query.Length > 0 ? url + "?" + query : url;
        }

        /// <summary>The route values when the path fits the route ("{x}" one segment, "{*x}" the rest, maybe none), else null.</summary>
        public static Dictionary<string, object> MatchRoute(string route, string path)
        {
            var r = (route ?? "").Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            var p = (path ?? "").Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < r.Length; i++)
            {
                if (r[i].StartsWith("{*"))
                {
                    values[r[i].Trim('{', '}', '*')] = i < p.Length ? string.Join("/", p.Skip(i)) : null;
                    return values;
                }
                if (i >= p.Length) return null;
                if (r[i].StartsWith("{")) values[r[i].Trim('{', '}')] = p[i];
                else if (!string.Equals(r[i], p[i], StringComparison.OrdinalIgnoreCase)) return null;
            }
            return r.Length == p.Length ? values : null;
        }

        public static Dictionary<string, object> ToDictionary(object parameters)
        {
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (parameters is IDictionary dict)
                foreach (DictionaryEntry e in dict) result[Convert.ToString(e.Key)] = e.Value;
            else if (parameters is IEnumerable<KeyValuePair<string, object>> pairs)
                foreach (var kv in pairs) result[kv.Key] = kv.Value;
            else if (parameters != null)
                foreach (var p in parameters.GetType().GetProperties().Where(it => it.GetIndexParameters().Length == 0))
                    result[p.Name] = p.GetValue(parameters);
            return result;
        }
    }

    public static class UrlHelper
    {
        /// <summary>The URL with another path (when given) and its query parameters set (a null value removes one).</summary>
        public static string ChangeUrl(this string url, string path, Dictionary<string, object> parameters)
        {
            var uri = new Uri(new Uri("http://localhost/"), url ?? "/");
            var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query)
                .ToDictionary(it => it.Key, it => (object)it.Value.ToString(), StringComparer.OrdinalIgnoreCase);
            foreach (var kv in parameters ?? new Dictionary<string, object>())
                if (kv.Value == null) query.Remove(kv.Key); else query[kv.Key] = kv.Value;
            var result = path ?? uri.AbsolutePath;
            var q = string.Join("&", query.Select(it => Uri.EscapeDataString(it.Key) + "=" + Uri.EscapeDataString(Convert.ToString(it.Value, CultureInfo.InvariantCulture))));
            return q.Length > 0 ? result + "?" + q : result;
        }

        public static T GetParam<T>(this string url, string name, T defaultValue = default)
        {
            var uri = new Uri(new Uri("http://localhost/"), url ?? "/");
            var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);
            return query.TryGetValue(name, out var v) ? FrontRequestInfoService.ConvertValue(v.ToString(), defaultValue) : defaultValue;
        }
    }

    public static class QueryHelper
    {
        /// <summary>Only the rows whose bool Published is true, when the type has it.</summary>
        public static IQueryable<T> WherePublished<T>(IQueryable<T> query)
        {
            var prop = typeof(T).GetProperty("Published");
            if (prop == null || (prop.PropertyType != typeof(bool) && prop.PropertyType != typeof(bool?))) return query;
            var it = Expression.Parameter(typeof(T), "it");
            Expression body = Expression.Property(it, prop);
            body = prop.PropertyType == typeof(bool) ? body : Expression.Equal(body, Expression.Constant(true, typeof(bool?)));
            return query.Where(Expression.Lambda<Func<T, bool>>(body, it));
        }

        public static IQueryable<T> OrderByProperty<T>(IQueryable<T> query, string name, bool descending = false)
        {
            var prop = typeof(T).GetProperty(name);
            if (prop == null) return query;
            var it = Expression.Parameter(typeof(T), "it");
            var lambda = Expression.Lambda(Expression.Property(it, prop), it);
            var method = descending ? nameof(Queryable.OrderByDescending) : nameof(Queryable.OrderBy);
            return query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method, new[] { typeof(T), prop.PropertyType }, query.Expression, Expression.Quote(lambda)));
        }

        /// <summary>Rows whose string property equals the value.</summary>
        public static IQueryable<T> WhereEquals<T>(IQueryable<T> query, string name, string value)
        {
            var prop = typeof(T).GetProperty(name);
            if (prop == null) return query;
            var it = Expression.Parameter(typeof(T), "it");
            var body = Expression.Equal(Expression.Property(it, prop), Expression.Constant(value, prop.PropertyType));
            return query.Where(Expression.Lambda<Func<T, bool>>(body, it));
        }
    }

    public static class ComponentHelper
    {
        public static MarkupString HtmlRaw(ComponentBase component, string value) => (MarkupString)(value ?? "");
    }

    /// <summary>The fixed label of an enum member.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
    public class FixLabelAttribute : Attribute
    {
        public FixLabelAttribute(string label) { Label = label; }
        public string Label { get; }

        public static string GetLabel(Enum value)
            => value.GetType().GetField(value.ToString())?.GetCustomAttribute<FixLabelAttribute>()?.Label ?? value.ToString();
    }
}
