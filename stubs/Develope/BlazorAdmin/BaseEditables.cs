// Stand-in for the Develope admin framework: the framework's own editables (any content, order, product, category tree).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Develope.Contents;
using Develope.Web.Components;
using Develope.Web.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Develope.BlazorAdmin
{
    /// <summary>An editable of a content class: its plain properties as text fields, the first few as grid columns.</summary>
    public class ContentEditable<T> : IEditable<T> where T : class
    {
        private static readonly string[] hidden = { "UUID", "Repository", "FolderName", "ParentUUID", "UtcCreationDate", "UtcLastModificationDate",
            "PasswordHash", "NormalizedUserName", "NormalizedEmail", "Priority", "ContentName" };

        public virtual Type ContentType => typeof(T);
        public virtual string Title { get; init; } = typeof(T).Name;

        /// <summary>The properties shown (in this order); all plain settable ones by default.</summary>
        protected virtual IEnumerable<string> FieldNames => typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanWrite && p.CanRead && isPlain(p.PropertyType) && !hidden.Contains(p.Name)).Select(p => p.Name);

        /// <summary>The grid columns; the first four fields by default.</summary>
        protected virtual IEnumerable<string> GridNames => FieldNames.Take(4);

        /// <summary>Fields edited with the HTML editor.</summary>
        protected virtual IEnumerable<string> HtmlNames => new[] { "Text" };

        public virtual IEnumerable<EditableFieldInfo> GetFields(EditableContext context)
        {
            var grid = GridNames.ToList();
            foreach (var name in FieldNames)
            {
                var prop = typeof(T).GetProperty(name);
                if (prop == null) continue;
                var field = new EditableFieldInfo(typeof(T), new[] { prop });
                field.WithEditor(HtmlNames.Contains(name) ? FieldEditorType.Html : editorOf(prop.PropertyType));
                if (grid.Contains(name)) field.WithGrid(grid.IndexOf(name) + 1, gridOf(prop.PropertyType));
                yield return field;
            }
        }

        public virtual Task SaveAsync(object item, EditableContext context)
        {
            if (item is ContentBase content)
            {
                using var db = RepositoryDbContext.Create(content.Repository ?? context?.Repository ?? "base");
                // Save<T> by the item's own class, the one the repository maps
                try { typeof(RepositoryDbContext).GetMethod(nameof(RepositoryDbContext.Save)).MakeGenericMethod(content.GetType()).Invoke(db, new object[] { content, false }); }
                catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(ex.InnerException); }
            }
            return Task.CompletedTask;
        }

        private static bool isPlain(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
        }

        private static FieldEditorType editorOf(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t == typeof(bool) ? FieldEditorType.Checkbox : t == typeof(DateTime) ? FieldEditorType.Date
                : t == typeof(string) || t.IsEnum ? FieldEditorType.Text : FieldEditorType.Number;
        }

        private static GridFieldType gridOf(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t == typeof(bool) ? GridFieldType.Bool : t == typeof(DateTime) ? GridFieldType.Date
                : t == typeof(decimal) || t == typeof(double) || t == typeof(float) ? GridFieldType.Decimal
                : t.IsPrimitive ? GridFieldType.Integer : GridFieldType.Text;
        }
    }
}

namespace Develope.BlazorAdmin
{
    /// <summary>Members: stored through the UserManager, so a changed name or e-mail is checked and still signs in.</summary>
    public class MembershipUserEditable : ContentEditable<Develope.Membership.Models.MembershipUser>
    {
        public override async Task SaveAsync(object item, EditableContext context)
        {
            var users = context.Services.GetRequiredService<Microsoft.AspNetCore.Identity.UserManager<Develope.Membership.Models.MembershipUser>>();
            var result = await users.UpdateAsync((Develope.Membership.Models.MembershipUser)item);
            if (!result.Succeeded) throw new InvalidOperationException(string.Join(" ", result.Errors.Select(it => it.Description)));
        }
    }
}

namespace Develope.Shop.Models.Editables
{
    /// <summary>The order's admin form; a state change goes through OrderService.ChangeOrderStateAsync.</summary>
    public class OrderEditable : Develope.BlazorAdmin.ContentEditable<Order>
    {
        protected readonly Develope.Shop.Services.OrderService orderService;

        public OrderEditable(Develope.Shop.Services.OrderService orderService) { this.orderService = orderService; }

        public override string Title => "Objednávky";
        protected override IEnumerable<string> FieldNames => new[] { "Number", "Date", "OrderState", "Email", "FullName", "PriceTotal", "IC", "DIC", "Description" };
        protected override IEnumerable<string> GridNames => new[] { "Number", "Date", "OrderState", "Email", "FullName", "PriceTotal" };

        public override async Task SaveAsync(object item, EditableContext context)
        {
            var order = (Order)item;
            string stored;
            using (var db = RepositoryDbContext.Create(order.Repository ?? context?.Repository ?? "base"))
                stored = db.Set<Order>().AsNoTracking().Where(it => it.UUID == order.UUID).Select(it => it.OrderState).FirstOrDefault();
            var newState = order.OrderState;
            order.OrderState = stored;
            await base.SaveAsync(order, context);
            if (newState != stored)
                await orderService.ChangeOrderStateAsync(order, newState);
        }
    }
}

namespace Develope.Shop.Models
{
    public class ProductEditable : Develope.BlazorAdmin.ContentEditable<Product>
    {
        protected readonly Develope.Shop.Services.ShopService shopService;

        public ProductEditable(Develope.Shop.Services.ShopService shopService) { this.shopService = shopService; }

        public override string Title => "Produkty";
        protected override IEnumerable<string> GridNames => new[] { "Title", "Code", "PriceWithVat", "Amount", "ProductAction", "Published" };
        protected override IEnumerable<string> HtmlNames => new[] { "Text", "ShortText" };
    }
}

namespace Develope.WebModules.Editables
{
    public class TreeEditable : Develope.BlazorAdmin.ContentEditable<Develope.WebModules.Models.Tree>
    {
        public override string Title => "Kategorie";
    }
}
