// Stand-in for the Develope CMS framework: the plain editor RenderField draws (label, input, the EditForm's messages).
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Develope.Web.Components
{
    public class FieldEditor : ComponentBase
    {
        [CascadingParameter] public EditContext EditContext { get; set; }
        [Parameter] public object Model { get; set; }
        [Parameter] public LambdaExpression Property { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public string Name { get; set; }
        [Parameter] public string Prefix { get; set; }
        [Parameter] public FieldEditorType EditorType { get; set; }
        [Parameter] public bool UsePlaceholder { get; set; }

        /// <summary>The object holding the property (m.Address for m => m.Address.Name) and the property; null when a link is null.</summary>
        private (object target, PropertyInfo prop) resolve()
        {
            Expression body = Property?.Body;
            while (body is UnaryExpression u) body = u.Operand;
            if (body is not MemberExpression { Member: PropertyInfo prop } member) return (null, null);
            object target = Model;
            var chain = new System.Collections.Generic.Stack<PropertyInfo>();
            for (var e = member.Expression; e is MemberExpression { Member: PropertyInfo p } m; e = m.Expression) chain.Push(p);
            foreach (var p in chain)
            {
                if (target == null) break;
                target = p.GetValue(target);
            }
            return (target, prop);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var (target, prop) = resolve();
            if (target == null || prop == null) return;
            var id = (Prefix ?? "") + (string.IsNullOrEmpty(Name) ? prop.Name.ToLowerInvariant() : Name);
            var field = new FieldIdentifier(target, prop.Name);
            var messages = EditContext?.GetValidationMessages(field).ToList() ?? new();
            var value = prop.GetValue(target);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"form-field field-{id} {(messages.Count > 0 ? "invalid" : "")}");
            if (EditorType == FieldEditorType.Checkbox)
            {
                builder.OpenElement(2, "input");
                builder.AddAttribute(3, "type", "checkbox");
                builder.AddAttribute(4, "id", id);
                builder.AddAttribute(5, "checked", value is true);
                builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(target, prop, field, e.Value)));
                builder.CloseElement();
                builder.OpenElement(7, "label");
                builder.AddAttribute(8, "for", id);
                builder.AddContent(9, (MarkupString)(Title ?? ""));
                builder.CloseElement();
            }
            else
            {
                if (!UsePlaceholder && EditorType != FieldEditorType.Hidden)
                {
                    builder.OpenElement(10, "label");
                    builder.AddAttribute(11, "for", id);
                    builder.AddContent(12, (MarkupString)(Title ?? ""));
                    builder.CloseElement();
                }
                builder.OpenElement(13, EditorType == FieldEditorType.TextArea ? "textarea" : "input");
                if (EditorType != FieldEditorType.TextArea)
                    builder.AddAttribute(14, "type", EditorType switch
                    {
                        FieldEditorType.Password => "password",
                        FieldEditorType.Email => "email",
                        FieldEditorType.Number => "number",
                        FieldEditorType.Hidden => "hidden",
                        _ => "text",
                    });
                builder.AddAttribute(15, "id", id);
                builder.AddAttribute(16, "name", id);
                if (UsePlaceholder) builder.AddAttribute(17, "placeholder", System.Net.WebUtility.HtmlDecode(Title ?? ""));
                builder.AddAttribute(18, "value", Convert.ToString(value, CultureInfo.CurrentCulture));
                builder.AddAttribute(19, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => set(target, prop, field, e.Value)));
                builder.CloseElement();
            }
            foreach (var message in messages)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "validation-message");
                builder.AddContent(22, message);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void set(object target, PropertyInfo prop, FieldIdentifier field, object value)
        {
            var type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            object converted;
            if (value == null || value is string { Length: 0 } && type != typeof(string)) converted = null;
            else if (type == typeof(bool)) converted = value is bool b ? b : bool.TryParse(Convert.ToString(value), out var bb) && bb;
            else if (type == typeof(string)) converted = Convert.ToString(value);
            else
            {
                try { converted = Convert.ChangeType(value, type, CultureInfo.CurrentCulture); }
                catch (Exception) { return; }
            }
            if (converted == null && prop.PropertyType.IsValueType && Nullable.GetUnderlyingType(prop.PropertyType) == null) return;
            prop.SetValue(target, converted);
            EditContext?.NotifyFieldChanged(field);
        }
    }
}
