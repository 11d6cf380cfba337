// Stand-in for the Develope CMS framework: small helpers the shop calls (reflection, strings, dictionaries, JSON, logging).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Develope.Helpers
{
    public static class ReflectionHelper
    {
        public static T GetPropertyValue<T>(object obj, string propertyName)
        {
            var value = obj.GetType().GetProperty(propertyName)?.GetValue(obj);
            return value == null ? default : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }

        public static T ChangeType<T, TFrom>(TFrom value, IFormatProvider provider)
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum) return (T)Enum.Parse(type, Convert.ToString(value, provider));
            return (T)Convert.ChangeType(value, type, provider);
        }
    }

    public static class ExceptionHelper
    {
        public static void LogException<T>(Exception ex)
        {
            var logger = Develope.Environment.Current?.Services.GetService<ILogger<T>>();
            logger?.LogError(ex, ex.Message);
        }
    }

    public static class StringHelper
    {
        /// <summary>"Jméno a příjmení" gives "jmeno-a-prijmeni".</summary>
        public static string FormatAsClassname(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            var sb = new StringBuilder();
            foreach (var c in value.Normalize(NormalizationForm.FormD).ToLowerInvariant())
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                sb.Append(char.IsLetterOrDigit(c) ? c : '-');
            }
            return string.Join("-", sb.ToString().Split('-', StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>Empty (or, with <paramref name="whiteSpace"/>, blank) counts as no value.</summary>
        public static bool IsNullOrEmpty(string value, bool whiteSpace)
            => whiteSpace ? string.IsNullOrWhiteSpace(value) : string.IsNullOrEmpty(value);

        /// <summary>The value, or <paramref name="defaultValue"/> when it is empty.</summary>
        public static string IsNullOrEmpty(string value, string defaultValue, bool whiteSpace)
            => IsNullOrEmpty(value, whiteSpace) ? defaultValue : value;

        public static string IsNullOrEmpty(this string value, string defaultValue) => IsNullOrEmpty(value, defaultValue, false);
    }

    public static class ContentHelper
    {
        public static T CastTo<T>(this object obj) where T : class => obj as T;
    }
}

namespace Develope.Extensions
{
    public static class ExceptionExtensions
    {
        public static void LogException<T>(this Exception ex) => Develope.Helpers.ExceptionHelper.LogException<T>(ex);
    }
}

namespace Develope.Helpers.Extension
{
    public static class DictionaryExtensions
    {
        public static void SetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
            => dictionary[key] = value;

        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
            => dictionary.TryGetValue(key, out var value) ? value : defaultValue;
    }

    public static class JsonExtensions
    {
        public static string ToJson(this object obj, Action<JsonSerializerOptions> configure = null)
        {
            var options = new JsonSerializerOptions();
            configure?.Invoke(options);
            return JsonSerializer.Serialize(obj, obj?.GetType() ?? typeof(object), options);
        }
    }

    public static class ExpressionExtensions
    {
        public static string GetPropertyName<T, TValue>(this Expression<Func<T, TValue>> expression)
        {
            var body = expression.Body is UnaryExpression u ? u.Operand : expression.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
