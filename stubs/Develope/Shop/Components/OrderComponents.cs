// Stand-in for the Develope shop framework: the checkout components (deliveries and payments, personal data, recapitulation with finishing) over the visitor's order model.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazored.FluentValidation;
using Develope.Membership.Services;
using Develope.Shop.EventBus;
using Develope.Shop.Configs;
using Develope.Shop.Models;
using Develope.Shop.Services;
using Develope.Web.Components;
using Develope.Web.EventBus;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Develope.Shop.Components
{
    /// <summary>A checkout step: loads the visitor's order model (one instance per circuit), stores it and follows the others' changes.</summary>
    public class OrderComponentBase<TModel> : FrontComponentBase, IHandle<OrderUpdateEvent>, IDisposable
        where TModel : class, IOrderModel, Develope.Web.Models.IComponentModel
    {
        [Inject] protected OrderService orderService { get; set; }
        [Inject] protected OrderDeliveryService orderDeliveryService { get; set; }
        [Inject] protected FrontCurrencyService frontCurrencyService { get; set; }
        [Inject] protected MembershipService membershipService { get; set; }
        [Inject] protected OrderModelValidator orderModelValidator { get; set; }
        [Inject] protected IScopedEventBus eventBus { get; set; }

        /// <summary>The order module (default the shop's "eshop").</summary>
        [Parameter] public string ModuleKey { get; set; }

        public TModel Model { get; set; }
        public bool Processing { get; set; }
        public MarkupString Error { get; set; }
        public FrontCurrency FrontCurrency { get; set; }
        public EditContext EditContext { get; set; }
        public IValidator ModelValidator => orderModelValidator;
        public FluentValidationValidator FluentValidationValidator { get; set; }

        protected override async Task OnInitializedAsync()
        {
            eventBus?.Subscribe(this);
            FrontCurrency = await frontCurrencyService.GetFrontCurrency(site?.FullName ?? "base");
            await loadModel();
        }

        protected virtual async Task loadModel()
        {
            try
            {
                Model = await orderService.GetOrderModel<TModel>(site?.FullName ?? "base", ModuleKey ?? "eshop");
                await orderDeliveryService.UpdateModelDeliveries(Model);
            }
            catch (Exception ex)
            {
                Error = (MarkupString)System.Net.WebUtility.HtmlEncode(ex.Message);
            }
            if (Model != null && EditContext?.Model != Model) EditContext = new EditContext(Model);
        }

        public virtual async Task HandleAsync(OrderUpdateEvent e)
        {
            if (e.Model is TModel m && !ReferenceEquals(m, Model))
            {
                Model = m;
                EditContext = new EditContext(Model);
            }
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>Keeps the model for the visitor (the other steps re-render).</summary>
        public virtual Task StoreModel(TModel model) => orderService.StoreOrderModel(model);

        public virtual Task StoreModel(TModel model, Action<TModel> change)
        {
            change?.Invoke(model);
            return StoreModel(model);
        }

        public RenderFragment RenderField(Expression<Func<TModel, object>> property, string title, string name = "", string prefix = "", FieldEditorType editorType = default, bool usePlaceholder = false)
            => RenderField(Model, property, title, name, prefix, editorType, usePlaceholder);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Model == null && (Error.Value ?? "") == "") { builder.AddContent(0, ContentLoading("order-loading")); return; }
            builder.AddContent(1, RenderContent(Model, RenderComponent()));
        }

        /// <summary>The step's own rendering (a template may use it too).</summary>
        public virtual RenderFragment<TModel> RenderComponent() => model => b => { };

        protected RenderFragment renderError() => b =>
        {
            if (string.IsNullOrWhiteSpace(Error.Value)) return;
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "error-box");
            b.AddContent(2, Error);
            b.CloseElement();
        };

        public virtual void Dispose() => eventBus?.Unsubscribe(this);
    }

    /// <summary>The deliveries and the payments of the chosen delivery.</summary>
    public class DevOrderDeliveries<TModel> : OrderComponentBase<TModel> where TModel : class, IOrderModel, Develope.Web.Models.IComponentModel
    {
        public async Task SelectDelivery(int id)
        {
            await orderDeliveryService.SelectDelivery(Model, id);
            await StoreModel(Model);
        }

        public async Task SelectPayment(int id)
        {
            await orderDeliveryService.SelectPayment(Model, id);
            await StoreModel(Model);
        }

        /// <summary>A template that renders nothing (for some destinations) leaves this step's own rendering.</summary>
        protected override RenderFragment<T> getCustomContentRender<T>(RenderFragment<T> render)
        {
            var custom = base.getCustomContentRender(render);
            return model =>
            {
                var fragment = custom(model);
                var probe = new RenderTreeBuilder();
                try { fragment(probe); } catch (Exception) { return fragment; }
                return probe.GetFrames().Count > 0 ? fragment : render(model);
            };
        }

        public override RenderFragment<TModel> RenderComponent() => model => b =>
        {
            if (model == null) return;
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "order-deliveries");
            b.AddContent(2, renderError());
            b.OpenElement(3, "h2");
            b.AddContent(4, RawLabelString("Doprava"));
            b.CloseElement();
            foreach (var d in model.Deliveries ?? new())
            {
                b.OpenElement(5, "label");
                b.SetKey("d" + d.Id);
                b.AddAttribute(6, "class", "order-delivery delivery-" + d.Id);
                b.OpenElement(7, "input");
                b.AddAttribute(8, "type", "radio");
                b.AddAttribute(9, "name", "delivery");
                b.AddAttribute(10, "value", d.Id);
                b.AddAttribute(11, "checked", model.CurrentDelivery?.Id == d.Id);
                b.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => SelectDelivery(d.Id)));
                b.CloseElement();
                b.AddContent(13, $" {d.Title} ");
                b.OpenElement(14, "span");
                b.AddAttribute(15, "class", "price");
                b.AddContent(16, (d.Price ?? 0) == 0 ? RawLabelString("zdarma").Value : frontCurrencyService.FormatFrontPrice(FrontCurrency, d.Price.Value));
                b.CloseElement();
                b.CloseElement();
            }
            if (model.CurrentDelivery != null)
            {
                b.OpenElement(17, "h2");
                b.AddContent(18, RawLabelString("Platba"));
                b.CloseElement();
                foreach (var p in orderDeliveryService.GetDeliveryPayments(model, model.CurrentDelivery))
                {
                    b.OpenElement(19, "label");
                    b.SetKey("p" + p.Id);
                    b.AddAttribute(20, "class", "order-payment payment-" + p.Id);
                    b.OpenElement(21, "input");
                    b.AddAttribute(22, "type", "radio");
                    b.AddAttribute(23, "name", "payment");
                    b.AddAttribute(24, "value", p.Id);
                    b.AddAttribute(25, "checked", model.CurrentPayment?.Id == p.Id);
                    b.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => SelectPayment(p.Id)));
                    b.CloseElement();
                    b.AddContent(27, $" {p.Title} ");
                    if ((p.Price ?? 0) != 0)
                    {
                        b.OpenElement(28, "span");
                        b.AddAttribute(29, "class", "price");
                        b.AddContent(30, frontCurrencyService.FormatFrontPrice(FrontCurrency, p.Price.Value));
                        b.CloseElement();
                    }
                    b.CloseElement();
                }
            }
            b.CloseElement();
        };
    }

    /// <summary>The customer's e-mail, address, company and delivery address.</summary>
    public class DevOrderPersonalData<TModel> : OrderComponentBase<TModel> where TModel : class, IOrderModel, Develope.Web.Models.IComponentModel
    {
        /// <summary>The e-mail belongs to a registered member who is not signed in (who should sign in).</summary>
        public bool IsMemberForEmail { get; protected set; }

        /// <summary>Takes the typed e-mail: a valid one that is no other member's becomes validated.</summary>
        public async Task SetEmail(TModel model)
        {
            var email = model.Email?.Trim();
            model.Email = email;
            IsMemberForEmail = false;
            if (string.IsNullOrEmpty(email) || !new System.ComponentModel.DataAnnotations.EmailAddressAttribute().IsValid(email)) return;
            var member = membershipService?.GetUserByEmail(email, site?.FullName ?? "base");
            if (member != null && member.UUID != model.MemberUUID)
            {
                IsMemberForEmail = true;
                await InvokeAsync(StateHasChanged);
                return;
            }
            model.EmailValidated = true;
            await StoreModel(model);
        }

        public async Task ResetEmail(TModel model)
        {
            model.EmailValidated = false;
            IsMemberForEmail = false;
            await StoreModel(model);
        }

        public override RenderFragment<TModel> RenderComponent() => model => b =>
        {
            if (model == null) return;
            b.OpenComponent<EditForm>(0);
            b.AddComponentParameter(1, "EditContext", EditContext);
            b.AddComponentParameter(2, "ChildContent", (RenderFragment<EditContext>)(ctx => b2 =>
            {
                b2.OpenComponent<FluentValidationValidator>(3);
                b2.AddComponentParameter(4, "Validator", ModelValidator);
                b2.AddComponentReferenceCapture(5, v => FluentValidationValidator = (FluentValidationValidator)v);
                b2.CloseComponent();
                b2.AddContent(6, renderError());
                b2.AddContent(7, RenderField(m => m.Email, "E-mail:", "email", "", FieldEditorType.Email));
                b2.AddContent(8, RenderField(m => m.Address.Name, "Jméno:", "name", "address-"));
                b2.AddContent(9, RenderField(m => m.Address.Surname, "Příjmení:", "surname", "address-"));
                b2.AddContent(10, RenderField(m => m.Address.Phone, "Telefon:", "phone", "address-"));
                b2.AddContent(11, RenderField(m => m.Address.Street, "Ulice a číslo popisné:", "street", "address-"));
                b2.AddContent(12, RenderField(m => m.Address.City, "Město:", "city", "address-"));
                b2.AddContent(13, RenderField(m => m.Address.PostCode, "PSČ:", "postcode", "address-"));
                b2.AddContent(14, RenderField(m => m.Note, "Poznámka:", "note", "", FieldEditorType.TextArea));
            }));
            b.CloseComponent();
        };
    }

    /// <summary>The summary with the total, the consent and finishing the order.</summary>
    public class DevOrderRecapilutation<TModel> : OrderComponentBase<TModel> where TModel : class, IOrderModel, Develope.Web.Models.IComponentModel
    {
        /// <summary>Validates the model, saves the order and goes to its confirmation (the model's RedirectUrl).</summary>
        public virtual async Task FinishOrder()
        {
            if (Processing || Model == null) return;
            Processing = true;
            Error = default;
            await InvokeAsync(StateHasChanged);
            string redirect = null;
            try
            {
                FluentValidationValidator?.Validate();
                var result = await ModelValidator.ValidateAsync(new ValidationContext<IOrderModel>(Model));
                if (Model.CurrentDelivery == null || Model.CurrentPayment == null)
                    Error = RawLabelString("Vyberte dopravu a platbu.");
                else if (!result.IsValid)
                    Error = (MarkupString)string.Join("<br/>", result.Errors.Select(it => System.Net.WebUtility.HtmlEncode(it.ErrorMessage)).Distinct());
                else
                {
                    await orderService.SaveNewOrder(Model);
                    redirect = Model.RedirectUrl;
                }
            }
            catch (Exception ex)
            {
                Error = (MarkupString)System.Net.WebUtility.HtmlEncode(ex.Message);
            }
            Processing = false;
            if (!string.IsNullOrEmpty(redirect)) navigationManager.NavigateTo(redirect, true);
            else await InvokeAsync(StateHasChanged);
        }

        public override RenderFragment<TModel> RenderComponent() => model => b =>
        {
            if (model == null) return;
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "order-recapitulation");
            b.AddContent(2, renderError());
            b.OpenElement(3, "div");
            b.AddAttribute(4, "class", "total");
            b.AddContent(5, RawLabelString("Celkem k úhradě:"));
            b.AddContent(6, " " + frontCurrencyService.FormatFrontPrice(FrontCurrency, orderService.GetTotalPrice(model)));
            b.CloseElement();
            b.OpenComponent<EditForm>(7);
            b.AddComponentParameter(8, "EditContext", EditContext);
            b.AddComponentParameter(9, "ChildContent", (RenderFragment<EditContext>)(ctx => b2 =>
            {
                b2.AddContent(10, RenderField(m => m.ConditionAgreement, "Souhlasím se zpracováním osobních údajů a s obchodními podmínkami", "", "", FieldEditorType.Checkbox));
                b2.OpenElement(11, "button");
                b2.AddAttribute(12, "type", "button");
                b2.AddAttribute(13, "disabled", Processing);
                b2.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FinishOrder));
                b2.AddContent(15, RawLabelString("Závazně objednat"));
                b2.CloseElement();
            }));
            b.CloseComponent();
            b.CloseElement();
        };
    }
}
