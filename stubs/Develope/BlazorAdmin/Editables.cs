// Stand-in for the Develope admin framework: the editables (admin form and grid descriptions of a content type) and their fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Develope.Web.Components;
using Develope.Web.Components.Editable;

namespace Develope.Web.Models
{
    public enum GridFieldType { Text, Integer, Decimal, Date, Bool }

    /// <summary>What an editable works in: the request's services and repository.</summary>
    public class EditableContext
    {
        public IServiceProvider Services { get; set; }
        public string Repository { get; set; } = "base";
    }

    public interface IEditable
    {
        /// <summary>The stored class the admin lists and edits.</summary>
        Type ContentType { get; }
        string Title { get; }
        IEnumerable<EditableFieldInfo> GetFields(EditableContext context);
        /// <summary>Stores an item whose field values the admin has set.</summary>
        Task SaveAsync(object item, EditableContext context);
    }

    public interface IEditable<T> : IEditable { }

    /// <summary>The editable of a shop's class derived from a framework class: the framework editable's fields, on the derived class.</summary>
    public class EditableDescendantBase<TBase, TDescendant> : IEditable<TDescendant> where TBase : class where TDescendant : class, TBase
    {
        protected readonly IEditable<TBase> baseEditable;

        public EditableDescendantBase(IEditable<TBase> baseEditable) { this.baseEditable = baseEditable; }

        public virtual Type ContentType => typeof(TDescendant);
        public virtual string Title => baseEditable.Title;
        public virtual IEnumerable<EditableFieldInfo> GetFields(EditableContext context) => baseEditable.GetFields(context);
        public virtual Task SaveAsync(object item, EditableContext context) => baseEditable.SaveAsync(item, context);
    }

    public class EditableFieldInfo
    {
        public EditableFieldInfo(Type contentType, IReadOnlyList<PropertyInfo> path)
        {
            ContentType = contentType;
            Path = path;
            Name = string.Join(".", path.Select(it => it.Name));
            Title = Name;
        }

        public Type ContentType { get; }
        public IReadOnlyList<PropertyInfo> Path { get; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Group { get; set; }
        public string Repository { get; set; }
        public bool IsEditable { get; set; }
        public FieldEditorType EditorType { get; set; }
        /// <summary>The column's place in the grid; none keeps the field out of the grid.</summary>
        public int? GridOrder { get; set; }
        public GridFieldType GridType { get; set; }
        /// <summary>A Func&lt;TContent, string&gt; giving the shown text in place of the value.</summary>
        public Delegate DisplayTemplate { get; set; }
        public Func<StringLookupOptions> LookupOptions { get; set; }

        public EditableFieldInfo WithTitle(string title) { Title = title; return this; }
        public EditableFieldInfo WithGroup(string group) { Group = group; return this; }
        public EditableFieldInfo WithEditor(FieldEditorType editorType = FieldEditorType.Default) { IsEditable = true; EditorType = editorType; return this; }
        public EditableFieldInfo WithHtmlEditor() => WithEditor(FieldEditorType.Html);
        public EditableFieldInfo WithGrid(int order, GridFieldType type = GridFieldType.Text) { GridOrder = order; GridType = type; return this; }
        public EditableFieldInfo WithLookupEditor(Func<StringLookupOptions> options) { LookupOptions = options; return WithEditor(FieldEditorType.Lookup); }

        public object GetValue(object item)
        {
            foreach (var p in Path)
            {
                if (item == null) return null;
                item = p.GetValue(item);
            }
            return item;
        }

        public string GetDisplayValue(object item)
        {
            if (DisplayTemplate != null && DisplayTemplate.Method.GetParameters() is { Length: 1 } ps && ps[0].ParameterType.IsInstanceOfType(item))
                return DisplayTemplate.DynamicInvoke(item)?.ToString();
            return FormatValue(GetValue(item));
        }

        public static string FormatValue(object value) => value switch
        {
            null => "",
            DateTime d => d.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };

        /// <summary>Sets the value from its text (empty gives null where the type allows it, for text only from a lookup); a missing parent object is skipped.</summary>
        public void SetValue(object item, string text)
        {
            for (int i = 0; i < Path.Count - 1 && item != null; i++) item = Path[i].GetValue(item);
            var prop = Path[^1];
            if (item == null || !prop.CanWrite) return;
            var type = Nullable.GetUnderlyingType(prop.PropertyType);
            var nullable = type != null || !prop.PropertyType.IsValueType;
            type ??= prop.PropertyType;
            object value;
            if (string.IsNullOrWhiteSpace(text) && type != typeof(string)) value = nullable ? null : Activator.CreateInstance(type);
            else if (type == typeof(string)) value = EditorType == FieldEditorType.Lookup && text == "" ? null : text;   // a lookup's empty choice is none
            else if (type == typeof(bool)) value = text is "true" or "on" or "1" or "True";
            else if (type.IsEnum) value = Enum.Parse(type, text, true);
            else if (type == typeof(DateTime)) value = DateTime.Parse(text, CultureInfo.InvariantCulture);
            else value = Convert.ChangeType(text.Trim().Replace(',', '.'), type, CultureInfo.InvariantCulture);
            prop.SetValue(item, value);
        }
    }

    public static class EditableHelpers
    {
        public static EditableFieldInfo Field<T>(IEditable editable, Expression<Func<T, object>> expression)
            => new EditableFieldInfo(typeof(T), path(expression));

        /// <summary>A field of the (derived) content class stored in the repository.</summary>
        public static EditableFieldInfo ContentField<T>(IEditable editable, Expression<Func<T, object>> expression, string repository = "base")
            => new EditableFieldInfo(typeof(T), path(expression)) { Repository = repository };

        private static List<PropertyInfo> path(LambdaExpression expression)
        {
            var result = new List<PropertyInfo>();
            var body = expression.Body;
            while (body is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } u) body = u.Operand;
            for (; body is MemberExpression m; body = m.Expression)
                result.Insert(0, (PropertyInfo)m.Member);
            return result;
        }
    }
}

namespace Develope.Web.Components.Editable
{
    public enum LookupType { Select, SelectOnlyValue }

    /// <summary>The choices of a lookup editor: value and shown text (the same for SelectOnlyValue).</summary>
    public class StringLookupOptions
    {
        public StringLookupOptions(IEnumerable<string> values) : this(values.ToDictionary(it => it, it => it)) { }
        public StringLookupOptions(IDictionary<string, string> items) { Items = new Dictionary<string, string>(items); }

        public Dictionary<string, string> Items { get; }
        public LookupType LookupType { get; set; } = LookupType.Select;
        public bool AllowNull { get; set; }
    }
}
