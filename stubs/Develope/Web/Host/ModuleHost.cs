// Stand-in for the Develope CMS framework: renders one module of a page (component type, parameters, template) inside an error boundary.
using Develope.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Develope.Web.Models;
using Develope.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;

namespace Develope.Web.Host
{
    public class ModuleHost : ComponentBase
    {
        private static readonly JsonSerializerOptions jsonOptions = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };

        [Parameter] public PageModule Module { get; set; }
        [Parameter] public FrontRequestInfo Info { get; set; }
        [Inject] private ILogger<ModuleHost> logger { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var type = TypeResolver.Resolve(Module?.Component);
            if (type == null || !typeof(IComponent).IsAssignableFrom(type))
            {
                logger.LogWarning("Module component '{Component}' not found", Module?.Component);
                builder.AddMarkupContent(0, $"<!-- module '{System.Net.WebUtility.HtmlEncode(Module?.Component)}' not found -->");
                return;
            }
            var parameters = buildParameters(type);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "module module-" + type.Name.Split('`')[0].ToLowerInvariant() + " " + (Module.CssClass ?? ""));
            builder.OpenComponent<ModuleErrorBoundary>(3);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenComponent<DynamicComponent>(0);
                b.AddComponentParameter(1, nameof(DynamicComponent.Type), type);
                b.AddComponentParameter(2, nameof(DynamicComponent.Parameters), parameters);
                b.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private Dictionary<string, object> buildParameters(Type type)
        {
            var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.IsDefined(typeof(ParameterAttribute), true) && p.CanWrite)
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            var result = new Dictionary<string, object>();
            foreach (var kv in Module.Parameters ?? new())
            {
                if (!props.TryGetValue(kv.Key, out var prop)) { logger.LogWarning("Module {Component} has no parameter {Name}", Module.Component, kv.Key); continue; }
                try { result[prop.Name] = kv.Value.Deserialize(prop.PropertyType, jsonOptions); }
                catch (Exception ex) { logger.LogWarning(ex, "Module {Component}: bad value of {Name}", Module.Component, kv.Key); }
            }
            var query = QueryHelpers.ParseQuery(new Uri(new Uri("http://localhost/"), Info?.Url ?? "/").Query);
            foreach (var prop in props.Values.Where(p => !result.ContainsKey(p.Name)))
            {
                object value = null;
                if (Info?.RouteValues.TryGetValue(prop.Name, out var rv) == true) value = rv;
                else if (query.TryGetValue(prop.Name, out var qv)) value = qv.ToString();
                if (value == null) continue;
                if (prop.PropertyType == typeof(string)) result[prop.Name] = Convert.ToString(value);
                else if (value is string s && TypeResolver.TryConvert(s, prop.PropertyType, out var converted)) result[prop.Name] = converted;
            }
            var template = TypeResolver.Resolve(Module.Template);
            if (template != null && props.TryGetValue("ChildContent", out var child) && child.PropertyType == typeof(RenderFragment))
                result[child.Name] = (RenderFragment)(b => { b.OpenComponent(0, template); b.CloseComponent(); });
            return result;
        }
    }

    /// <summary>Shows a module's failure (or its 404 message) in place of the module.</summary>
    public class ModuleErrorBoundary : ErrorBoundaryBase
    {
        [Inject] private ILogger<ModuleErrorBoundary> logger { get; set; }

        protected override Task OnErrorAsync(Exception exception)
        {
            if (exception is not NotFoundException) logger.LogError(exception, "Module failed");
            return Task.CompletedTask;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (CurrentException == null) { builder.AddContent(0, ChildContent); return; }
            builder.OpenElement(1, "div");
            if (CurrentException is NotFoundException nf)
            {
                builder.AddAttribute(2, "class", "page-not-found");
                builder.AddMarkupContent(3, "<h1>404</h1>");
                builder.OpenElement(4, "p");
                builder.AddContent(5, nf.Message);
                builder.CloseElement();
            }
            else
            {
                builder.AddAttribute(6, "class", "module-error");
                builder.AddContent(7, "Modul se nepodařilo zobrazit.");
            }
            builder.CloseElement();
        }
    }

    /// <summary>Finds a type by full or short name among the loaded assemblies; "Name&lt;Arg&gt;" closes a generic one.</summary>
    public static class TypeResolver
    {
        private static readonly ConcurrentDictionary<string, Type> cache = new();

        public static Type Resolve(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            return cache.GetOrAdd(name.Replace(" ", ""), n => resolve(n));
        }

        private static Type resolve(string name)
        {
            var lt = name.IndexOf('<');
            if (lt > 0 && name.EndsWith(">"))
            {
                var args = splitArgs(name.Substring(lt + 1, name.Length - lt - 2)).Select(Resolve).ToArray();
                if (args.Any(a => a == null)) return null;
                var open = find(name.Substring(0, lt) + "`" + args.Length);
                try { return open?.MakeGenericType(args); } catch (ArgumentException) { return null; }
            }
            return find(name);
        }

        private static IEnumerable<string> splitArgs(string s)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '<') depth++;
                else if (s[i] == '>') depth--;
                else if (s[i] == ',' && depth == 0) { yield return s.Substring(start, i - start); start = i + 1; }
            }
            yield return s.Substring(start);
        }

        private static Type find(string name)
        {
            var entry = Assembly.GetEntryAssembly();
            var candidates = new List<Type>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                var exact = assembly.GetType(name, false);
                if (exact != null) return exact;
                if (name.Contains('.')) continue;
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                candidates.AddRange(types.Where(t => t.Name == name && t.IsPublic && (typeof(IComponent).IsAssignableFrom(t) || t.IsGenericTypeDefinition || !t.IsAbstract && t.Namespace?.StartsWith("System") != true)));
            }
            // a short name the shop and the framework share means the shop's own class
            return candidates.OrderBy(t => typeof(IComponent).IsAssignableFrom(t) ? 0 : 1)
                .ThenBy(t => t.Assembly == entry || !(t.Namespace ?? "").StartsWith("Develope") ? 0 : 1).FirstOrDefault();
        }

        public static bool TryConvert(string value, Type type, out object result)
        {
            result = null;
            try
            {
                var t = Nullable.GetUnderlyingType(type) ?? type;
                result = t.IsEnum ? Enum.Parse(t, value, true) : System.ComponentModel.TypeDescriptor.GetConverter(t).ConvertFromInvariantString(value);
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
