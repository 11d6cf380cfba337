// Stand-in for the Develope admin framework: the registry of editables and the plain admin pages (/admin, /admin/<content>).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Develope.BlazorAdmin;
using Develope.Contents;
using Develope.Membership.Services;
using Develope.Web.Components;
using Develope.Web.Models;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Develope.BlazorAdmin
{
    /// <summary>The editables the admin offers, registered by the shop with services.AddEditable&lt;TEditable&gt;().</summary>
    public static class EditableRegistry
    {
        private static readonly List<Type> types = new();
        public static IReadOnlyList<Type> Types { get { lock (types) return types.ToList(); } }
        public static void Register(Type editableType) { lock (types) if (!types.Contains(editableType)) types.Add(editableType); }

        public static IServiceCollection AddEditable<TEditable>(this IServiceCollection services) where TEditable : class, IEditable
        {
            services.AddScoped<TEditable>();
            Register(typeof(TEditable));
            return services;
        }

        /// <summary>The admin key of the editable's content: its content name in lower case.</summary>
        public static string KeyOf(IEditable editable)
            => ((Activator.CreateInstance(editable.ContentType) as ContentBase)?.ContentName ?? editable.ContentType.Name).ToLowerInvariant();
    }
}

namespace Develope.Extensions
{
    public static partial class DevelopeStartup
    {
        static partial void addAdmin(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<IEditable<Develope.WebModules.Models.Banner>>(_ => new ContentEditable<Develope.WebModules.Models.Banner> { Title = "Bannery" });
            services.AddScoped<IEditable<Develope.Membership.Models.MembershipUser>>(_ => new MembershipUserEditable { Title = "Zákazníci" });
        }

        static partial void useAdmin(WebApplication app)
        {
            app.MapGet("/admin", (HttpContext http) => adminPage(http, null, null));
            app.MapGet("/admin/{content}", (HttpContext http, string content) => adminPage(http, content, null));
            app.MapGet("/admin/{content}/{uuid}", (HttpContext http, string content, string uuid) => adminPage(http, content, uuid));
            app.MapPost("/admin/{content}/{uuid}", async (HttpContext http, string content, string uuid) =>
            {
                if (!isAdmin(http, out var denied)) return denied;
                var antiforgery = http.RequestServices.GetService<IAntiforgery>();
                if (antiforgery != null && !await antiforgery.IsRequestValidAsync(http)) return Results.BadRequest();
                var (editable, ctx) = findEditable(http, content);
                if (editable == null) return Results.NotFound();
                var fields = editable.GetFields(ctx).ToList();
                var item = uuid == NewItem ? Activator.CreateInstance(editable.ContentType) : loadItems(editable, fields, uuid, 0, 1, out _).FirstOrDefault();
                if (item == null) return Results.NotFound();
                var form = await http.Request.ReadFormAsync();
                try
                {
                    // a field missing from the form or sent as shown stays as it is (a checkbox sends a hidden "false" before its "true")
                    foreach (var f in fields.Where(it => it.IsEditable && form.ContainsKey(it.Name)))
                        if (form[f.Name].LastOrDefault() is var text && text != EditableFieldInfo.FormatValue(f.GetValue(item)))
                            f.SetValue(item, text);
                    await editable.SaveAsync(item, ctx);
                }
                catch (Exception ex)
                {
                    http.RequestServices.GetService<ILoggerFactory>()?.CreateLogger("Develope.BlazorAdmin").LogError(ex, "Saving {Content} {UUID} failed", content, uuid);
                    return Results.Redirect($"/admin/{content}/{uuid}?error={Uri.EscapeDataString(ex.Message)}");
                }
                return Results.Redirect($"/admin/{content}/{((ContentBase)item).UUID}?saved=1");
            });
        }

        /// <summary>The item key of the form that creates a new item.</summary>
        private const string NewItem = "new";

        private static bool isAdmin(HttpContext http, out IResult denied)
        {
            var ms = http.RequestServices.GetRequiredService<MembershipService>();
            var user = ms.GetLoggedUser();
            denied = user == null ? Results.Redirect("/Member/Login?ReturnUrl=" + Uri.EscapeDataString(http.Request.Path + http.Request.QueryString))
                : !ms.IsAdmin(user) ? Results.Content(html("Admin", "<p>Nemáte oprávnění správce.</p>"), "text/html; charset=utf-8", Encoding.UTF8, 403) : null;
            return denied == null;
        }

        private static (IEditable, EditableContext) findEditable(HttpContext http, string content)
        {
            var ctx = new EditableContext { Services = http.RequestServices };
            var editable = EditableRegistry.Types.Select(t => (IEditable)http.RequestServices.GetRequiredService(t))
                .FirstOrDefault(e => EditableRegistry.KeyOf(e) == content?.ToLowerInvariant());
            return (editable, ctx);
        }

        private static List<object> loadItems(IEditable editable, List<EditableFieldInfo> fields, string uuid, int skip, int take, out int total)
        {
            var includes = fields.Where(f => f.Path.Count > 1).Select(f => f.Path[0].Name).Distinct().ToArray();
            var args = new object[] { includes, uuid, skip, take, 0 };
            var result = (List<object>)typeof(DevelopeStartup).GetMethod(nameof(loadItemsOf), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .MakeGenericMethod(editable.ContentType).Invoke(null, args);
            total = (int)args[4];
            return result;
        }

        private static List<object> loadItemsOf<T>(string[] includes, string uuid, int skip, int take, out int total) where T : ContentBase
        {
            using var db = RepositoryDbContext.Create();
            IQueryable<T> q = db.Set<T>().AsNoTracking();
            foreach (var inc in includes) q = q.Include(inc);
            if (uuid != null) q = q.Where(it => it.UUID == uuid);
            total = q.Count();
            return q.OrderByDescending(it => it.UtcCreationDate).Skip(skip).Take(take).Cast<object>().ToList();
        }

        private static IResult adminPage(HttpContext http, string content, string uuid)
        {
            if (!isAdmin(http, out var denied)) return denied;
            string e(object s) => WebUtility.HtmlEncode(s?.ToString() ?? "");
            var sb = new StringBuilder();
            if (content == null)
            {
                sb.Append("<ul>");
                foreach (var t in EditableRegistry.Types)
                {
                    var ed = (IEditable)http.RequestServices.GetRequiredService(t);
                    sb.Append($"<li><a href=\"/admin/{e(EditableRegistry.KeyOf(ed))}\">{e(ed.Title)}</a></li>");
                }
                sb.Append("</ul>");
                return Results.Content(html("Admin", sb.ToString()), "text/html; charset=utf-8");
            }
            var (editable, ctx) = findEditable(http, content);
            if (editable == null) return Results.NotFound();
            var fields = editable.GetFields(ctx).ToList();
            sb.Append($"<p><a href=\"/admin\">Admin</a> / <a href=\"/admin/{e(content)}\">{e(editable.Title)}</a></p>");
            if (uuid == null)
            {
                var columns = fields.Where(f => f.GridOrder != null).OrderBy(f => f.GridOrder)
                    .Concat(fields.Where(f => f.GridOrder == null && f.DisplayTemplate != null)).ToList();
                int.TryParse(http.Request.Query["page"], out var page);
                var items = loadItems(editable, fields, null, page * 50, 50, out var total);
                sb.Append("<table class=\"admin-grid\"><tr>").Append(string.Concat(columns.Select(c => $"<th>{e(c.Title)}</th>"))).Append("<th></th></tr>");
                foreach (var item in items)
                {
                    sb.Append("<tr>").Append(string.Concat(columns.Select(c => $"<td class=\"{c.GridType.ToString().ToLowerInvariant()}\">{e(c.GetDisplayValue(item))}</td>")));
                    sb.Append($"<td><a href=\"/admin/{e(content)}/{e(((ContentBase)item).UUID)}\">Upravit</a></td></tr>");
                }
                sb.Append("</table>");
                sb.Append($"<p><a href=\"/admin/{e(content)}/{NewItem}\">Nový</a></p>");
                for (int p = 0; p * 50 < total; p++)
                    sb.Append(p == page ? $" <b>{p + 1}</b>" : $" <a href=\"?page={p}\">{p + 1}</a>");
                return Results.Content(html(editable.Title, sb.ToString()), "text/html; charset=utf-8");
            }
            var entity = uuid == NewItem ? Activator.CreateInstance(editable.ContentType) : loadItems(editable, fields, uuid, 0, 1, out _).FirstOrDefault();
            if (entity == null) return Results.NotFound();
            if (http.Request.Query.ContainsKey("saved")) sb.Append("<p class=\"info\">Uloženo.</p>");
            if (http.Request.Query.TryGetValue("error", out var error)) sb.Append($"<p class=\"error-info\">{e(error)}</p>");
            var tokens = http.RequestServices.GetService<IAntiforgery>()?.GetAndStoreTokens(http);
            sb.Append("<form method=\"post\">");
            if (tokens != null) sb.Append($"<input type=\"hidden\" name=\"{e(tokens.FormFieldName)}\" value=\"{e(tokens.RequestToken)}\" />");
            foreach (var group in fields.GroupBy(f => f.Group ?? ""))
            {
                sb.Append("<fieldset>").Append(group.Key == "" ? "" : $"<legend>{e(group.Key)}</legend>");
                foreach (var f in group)
                {
                    var value = f.GetValue(entity);
                    var text = EditableFieldInfo.FormatValue(value);
                    sb.Append($"<div class=\"field\"><label>{e(f.Title)}</label> ");
                    if (!f.IsEditable) sb.Append($"<span>{e(f.GetDisplayValue(entity))}</span>");
                    else if (f.EditorType is FieldEditorType.Html or FieldEditorType.TextArea)
                        sb.Append($"<textarea name=\"{e(f.Name)}\" class=\"{(f.EditorType == FieldEditorType.Html ? "html-editor" : "")}\" rows=\"10\" cols=\"80\">{e(text)}</textarea>");
                    else if (f.EditorType == FieldEditorType.Checkbox)
                        sb.Append($"<input type=\"hidden\" name=\"{e(f.Name)}\" value=\"false\" /><input type=\"checkbox\" name=\"{e(f.Name)}\" value=\"true\"{(value is true ? " checked" : "")} />");
                    else if (f.EditorType == FieldEditorType.Lookup && f.LookupOptions?.Invoke() is { } options)
                    {
                        sb.Append($"<select name=\"{e(f.Name)}\">");
                        if (options.AllowNull) sb.Append("<option value=\"\"></option>");
                        foreach (var o in options.Items)
                            sb.Append($"<option value=\"{e(o.Key)}\"{(o.Key == text ? " selected" : "")}>{e(o.Value)}</option>");
                        sb.Append("</select>");
                    }
                    else sb.Append($"<input type=\"text\" name=\"{e(f.Name)}\" value=\"{e(text)}\" />");
                    if (f.DisplayTemplate != null && f.IsEditable) sb.Append($" <span>{e(f.GetDisplayValue(entity))}</span>");
                    sb.Append("</div>");
                }
                sb.Append("</fieldset>");
            }
            sb.Append("<button type=\"submit\">Uložit</button></form>");
            return Results.Content(html(editable.Title, sb.ToString()), "text/html; charset=utf-8");
        }

        private static string html(string title, string body)
            => $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head><body class=\"admin\"><h1>{WebUtility.HtmlEncode(title)}</h1>{body}</body></html>";
    }
}
