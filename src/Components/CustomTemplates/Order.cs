/*
 * Supplies hand-built Blazor render fragments for three steps of a shop order: the personal and
 * address data form, the price recapitulation with the final order button, and a wrapper around
 * the delivery choices for non-domestic locations. A hosting front component calls
 * TemplateContentRender and passes itself in. The method looks up the logged-in member, stores it
 * in a field, and returns the fragment that matches the component's runtime type, or null for any
 * other type. Each fragment takes the OrderModel, emits markup through RenderTreeBuilder calls,
 * and reads state from and calls actions on the component it was built for (StoreModel, SetEmail,
 * ResetEmail, FinishOrder). The personal-data fragment first copies the stored member into the
 * model, so TemplateContentRender must have run before that fragment is invoked.
 */
using System;
using System.Collections.Generic;
using Develope.Shop.Models;
using Microsoft.AspNetCore.Components;
using System.Linq.Expressions;
using Blazored.FluentValidation;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Develope.Contents;
using GarraRex.Models;
using GarraRex.Models.Contents;
using Develope.Shop.Configs;
using Develope.Web.Components;
using GarraRex.Services;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;

namespace GarraRex.Components.CustomTemplates
{
    /// <summary>
    /// Implements the order template for OrderModel. Where a fragment needs LocationType it
    /// downcasts the model to CustomOrderModel, so models passed to those fragments are expected to
    /// be of that type.
    /// </summary>
    public class Order: TemplateContainer, IDevComponentTemplateContent<Develope.Shop.Models.OrderModel>
    {
        [Inject]
        private NavigationManager navManager { get; set; }
        [Inject]
        private Develope.Web.Services.FrontRequestInfoService frontRequestService { get; set; }
        [Inject]
        private Develope.Web.Services.FrontHtmlService frontHtmlService { get; set; }
        /// <summary>
        /// membershipService resolves the logged-in member for a site name inside
        /// TemplateContentRender.
        /// </summary>
        [Inject]
        private Develope.Membership.Services.MembershipService membershipService { get; set; }
        /// <summary>
        /// frontCurrencyService formats every price shown in the recapitulation in the component's
        /// FrontCurrency.
        /// </summary>
        [Inject]
        private Develope.Shop.Services.FrontCurrencyService frontCurrencyService { get; set; }
        /// <summary>
        /// orderService copies the member's address into the model when it is prefilled, and
        /// computes the grand total shown in the recapitulation.
        /// </summary>
        [Inject]
        private OrderService orderService { get; set; }


        /// <summary>
        /// Member found by the latest TemplateContentRender call, or null when nobody is logged in.
        /// The field is shared by every fragment this instance returns, so a fragment invoked later
        /// uses whatever user the most recent call stored.
        /// </summary>
        private CustomMembershipUser? registeredUser;

        /// <summary>
        /// Adds the fragment from render() as this template's own content. Sequence numbers passed
        /// to a builder must stay constant per call site so Blazor can diff successive renders.
        /// This class numbers its calls consecutively, from 0 here up to 252 in the deliveries
        /// fragment, so a new call needs a fresh number rather than a reused one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddContent(0, render());
        }

        /// <summary>
        /// Entry point for the host component: it refreshes registeredUser, then dispatches on the
        /// concrete component type. When the component or its request info is missing, the site
        /// name falls back to "base". A component of none of the three step types gets null, so the
        /// caller receives no fragment.
        /// </summary>
        public RenderFragment<OrderModel> TemplateContentRender(Develope.Web.Components.FrontComponentBase c)
        {
            // v tehle chvili jiz nastaveno (v init to mit nemusim)
            registeredUser = (CustomMembershipUser)membershipService.GetLoggedUser(c?.RequestInfo?.SiteName ?? "base");

            // A component built over a different model type matches none of these checks. Each
            // branch creates a new fragment on every call, and that fragment captures the
            // component passed in, so it acts on that component's state and handlers.
            if(c is Develope.Shop.Components.DevOrderPersonalData<OrderModel>)
            {
                return renderPersonalData((Develope.Shop.Components.DevOrderPersonalData<OrderModel>)c);
            }
            if(c is Develope.Shop.Components.DevOrderRecapilutation<OrderModel>)
            {
                return renderRecapitulation((Develope.Shop.Components.DevOrderRecapilutation<OrderModel>)c);
            }
            if(c is Develope.Shop.Components.DevOrderDeliveries<OrderModel>)
            {
                return renderDeliveries((Develope.Shop.Components.DevOrderDeliveries<OrderModel>)c);
            }

            return null;
        }

        /// <summary>
        /// Prefills the order from the logged-in member. It sets MemberUUID, lets
        /// orderService.UpdateAddress work with the member's address and model.Address, copies the
        /// member's e-mail, and marks that e-mail as validated. It does nothing when either the
        /// model or registeredUser is null, for example for an anonymous visitor. It runs every
        /// time the personal-data fragment is evaluated, so these member values are reapplied on
        /// every render.
        /// </summary>
        private void initModel(OrderModel model)
        {
            if(model != null && registeredUser != null)
            {
                model.MemberUUID = registeredUser.UUID;
                orderService.UpdateAddress(registeredUser.Address, model.Address, registeredUser);
                model.Email = registeredUser.Email;
                // With MemberUUID and Email both non-blank, the personal-data form takes its
                // read-only e-mail branch instead of showing the editable input.
                model.EmailValidated = true;
            }
        }

        /// <summary>
        /// Builds the personal-data step. On each render, the returned function prefills the model
        /// from the member and then emits an outer box that is always present. That box gets a
        /// hiding class until both delivery and payment are chosen. Inside it sits a loading
        /// placeholder for a null model, a prompt when the choices are incomplete, and otherwise
        /// the full form.
        /// </summary>
        private RenderFragment<OrderModel> renderPersonalData(Develope.Shop.Components.DevOrderPersonalData<OrderModel> component)
        {
            return (model) =>
            {
                initModel(model);
                
                // Direct cast: a null model stays null, and any other type that is not a
                // CustomOrderModel makes the cast throw. customModel is read for LocationType only
                // inside the form, which is reached only with a non-null model.
                var customModel = (CustomOrderModel)model;

                return __builder2 =>
                {
                    __builder2.OpenElement(1, "div");
                    // Example: with CurrentDelivery set and CurrentPayment null, the class is
                    // "order-personal-data-box personal-data-box-hidden". With both set, it is the
                    // first class name followed by a trailing space.
                    __builder2.AddAttribute(2, "class", "order-personal-data-box " + (model?.CurrentDelivery != null && model?.CurrentPayment != null ? "" : "personal-data-box-hidden"));

                        __builder2.OpenElement(3, "div");
                        __builder2.AddAttribute(4, "class", "data-nadpis");
                        __builder2.AddContent(5, component.RawLabelString("Osobní a dodací údaje"));
                        __builder2.CloseElement();

                        // A null model means the order is not loaded yet. The final else branch
                        // then shows the component's loading content under the same key that the
                        // recapitulation step uses.
                        if (model != null)
                        {
                        if (model.CurrentDelivery != null && model.CurrentPayment != null)
                        {
                            // EditForm receives the component's EditContext rather than a Model,
                            // so validation state lives on the component and survives re-renders
                            // of this fragment.
                            __builder2.OpenComponent<EditForm>(6);
                            __builder2.AddAttribute(7, "EditContext", component.EditContext);
                            __builder2.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)((context) => __builder3 =>
                            {
                                // DisableAssemblyScanning stops the Blazored validator from
                                // searching assemblies for a validator, because the component's
                                // ModelValidator is passed explicitly. The reference capture
                                // stores the rendered validator instance in the component's
                                // FluentValidationValidator property.
                                __builder3.OpenComponent<FluentValidationValidator>(9);
                                __builder3.AddAttribute(10, "DisableAssemblyScanning", true);
                                __builder3.AddAttribute(11, "Validator", component.ModelValidator);
                                __builder3.AddComponentReferenceCapture(12, (__value) => component.FluentValidationValidator = (FluentValidationValidator)__value);
                                __builder3.CloseComponent();

                                // The error box appears only when component.Error holds text. The
                                // content added is Error itself, not its Value.
                                if (!Develope.Helpers.StringHelper.IsNullOrEmpty(component.Error.Value, true))
                                {
                                    __builder3.OpenElement(13, "div");
                                    __builder3.AddAttribute(14, "class", "error-box");
                                    __builder3.AddContent(15, component.Error);
                                    __builder3.CloseElement();
                                }
                                // While the component reports Processing, a loader overlay is
                                // emitted as raw markup inside the form, above the fields.
                                if (component.Processing)
                                {
                                    __builder3.AddMarkupContent(16, "<div class=\"procession-box\"><div class=\"processing-loader\"></div></div>");
                                }

                                __builder3.OpenElement(17, "div");
                                __builder3.AddAttribute(18, "class", "personal-data");

                                    __builder3.OpenElement(19, "div");
                                    __builder3.AddAttribute(20, "class", "mail-box");


                                        __builder3.OpenElement(21, "div");
                                        __builder3.AddAttribute(22, "class", "order-row");

                                            // Logged-in branch: a member with both MemberUUID and
                                            // Email set, as initModel arranges, sees the address
                                            // in a disabled input. Everyone else gets the editable
                                            // or the validated e-mail UI in the else branch.
                                            if (!string.IsNullOrWhiteSpace(model.MemberUUID) && !string.IsNullOrWhiteSpace(model.Email))
                                            {
                                                __builder3.OpenElement(23, "div");
                                                __builder3.AddAttribute(24, "class", "order-name");
                                                __builder3.AddContent(25, component.RawLabelString("Zadejte Váš e-mail:"));
                                                __builder3.CloseElement();

                                                __builder3.AddMarkupContent(26, "\r\n                                    ");

                                                __builder3.OpenElement(27, "input");
                                                __builder3.AddAttribute(28, "type", "email");
                                                __builder3.AddAttribute(29, "class", "order-input order-input-mail");
                                                __builder3.AddAttribute(30, "name", "email");
                                                __builder3.AddAttribute(31, "disabled", true);
                                                __builder3.AddAttribute(32, "value", BindConverter.FormatValue(model.Email));
                                                // The binder and SetUpdatesAttributeName together
                                                // form the usual two-way value binding. They tell
                                                // the renderer that the onchange handler updates the
                                                // value attribute.
                                                __builder3.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, __value => model.Email = __value, model.Email));
                                                __builder3.SetUpdatesAttributeName("value");
                                                __builder3.CloseElement();
                                            }
                                            else
                                            {
                                                __builder3.OpenElement(34, "div");
                                                __builder3.OpenElement(35, "div");
                                                __builder3.AddAttribute(36, "class", "order-row form-item-email");
                                                    __builder3.OpenElement(37, "label");
                                                    __builder3.AddAttribute(38, "for", "email");
                                                    __builder3.AddAttribute(39, "class", "order-email");
                                                    __builder3.AddContent(40, component.RawLabelString("Zadejte Váš e-mail:"));
                                                    __builder3.CloseElement();

                                                // Unvalidated e-mail: an InputText bound to
                                                // model.Email. ValueExpression identifies the field
                                                // to the EditContext so that validation messages for
                                                // Email can be matched to it.
                                                if (!model.EmailValidated)
                                                {
                                                    __builder3.OpenComponent<InputText>(41);
                                                    __builder3.AddAttribute(42, "Value", model.Email);
                                                    __builder3.AddAttribute(43, "ValueExpression", (Expression<Func<string>>)(() => model.Email));
                                                    // ValueChanged writes the new text into the model
                                                    // before awaiting SetEmail, so SetEmail sees the
                                                    // updated address. SetEmail is also awaited on blur.
                                                    // It can therefore run for both events of a single
                                                    // edit and has to give the same outcome when
                                                    // repeated.
                                                    __builder3.AddAttribute(44, "ValueChanged", EventCallback.Factory.Create<string>(this, async (v) =>
                                                    {
                                                        model.Email = v;
                                                        await component.SetEmail(model);
                                                    }));
                                                    __builder3.AddAttribute(45, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, async () =>
                                                    {
                                                        await component.SetEmail(model);
                                                    }));
                                                    __builder3.AddAttribute(46, "class", "form-control");
                                                    __builder3.CloseComponent();


                                                    __builder3.AddMarkupContent(47, "\r\n                                                ");

                                                    // Uses the same expression as ValueExpression, so it
                                                    // shows the Email messages. These messages appear
                                                    // only in this unvalidated branch; the read-only
                                                    // branches render none.
                                                    __builder3.OpenComponent<ValidationMessage<string>>(48);
                                                    __builder3.AddAttribute(49, "For", (Expression<Func<string>>)(() => model.Email));
                                                    __builder3.CloseComponent();


                                                }
                                                else
                                                {
                                                    // Validated e-mail of a visitor who is not a
                                                    // logged-in member. The address is shown in a
                                                    // disabled input, and the button below hands the
                                                    // model to component.ResetEmail.
                                                    __builder3.OpenElement(50, "input");
                                                    __builder3.AddAttribute(51, "type", "email");
                                                    __builder3.AddAttribute(52, "class", "order-input order-input-mail");
                                                    __builder3.AddAttribute(53, "name", "email");
                                                    __builder3.AddAttribute(54, "value", model.Email);
                                                    __builder3.AddAttribute(55, "disabled", true);
                                                    __builder3.CloseElement();


                                                    __builder3.AddMarkupContent(56, "\r\n                                                ");

                                                    __builder3.OpenElement(57, "input");
                                                    __builder3.AddAttribute(58, "type", "button");
                                                    __builder3.AddAttribute(59, "value", component.RawLabelString("Změnit e-mail"));
                                                    __builder3.AddAttribute(60, "class", "row-btn btn-email-change");
                                                    __builder3.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                                                    {
                                                        await component.ResetEmail(model);
                                                    }));
                                                    __builder3.CloseElement();
                                                }

                                                __builder3.AddMarkupContent(62, @"<div class=""cl""></div>");

                                                // These two closes pair with the two divs opened at
                                                // the start of the non-member branch. Open and Close
                                                // calls must balance on every path, or the render
                                                // tree is malformed.
                                                __builder3.CloseElement();
                                                __builder3.CloseElement();

                                                __builder3.AddMarkupContent(63, "<div class=\"cl\"></div>");

                                                // Shown when the component reports an existing
                                                // registered account for the entered address. It
                                                // asks the visitor to sign in through a link whose
                                                // return URL leads back to the order page.
                                                if (component.IsMemberForEmail)
                                                {
                                                    __builder3.OpenElement(64, "div");
                                                    __builder3.AddAttribute(65, "class", "must-login");
                                                    __builder3.AddContent(66, component.RawLabelString("Pro tento e-mail již evidujeme registrovaného uživatele, "));
                                                    __builder3.AddMarkupContent(67, @"<a href=""/Member/Login?returnUrl=/objednavka?page=1"">přihlaste se...</a>");
                                                    __builder3.CloseElement();
                                                }
                                            }
                                        // Closes the order-row div; the next close ends the
                                        // mail-box div.
                                        __builder3.CloseElement();

                                    __builder3.CloseElement();

                                __builder3.AddMarkupContent(68, "\r\n\r\n                        ");

                                // Address area: the billing fields, the company and delivery
                                // toggles with their optional blocks, and the note, all inside one
                                // order-box.
                                __builder3.OpenElement(69, "div");
                                __builder3.AddAttribute(70, "class", "order-box");

                                __builder3.AddMarkupContent(71, "<div class=\"order-box-over\"></div>\r\n\r\n                            ");

                                // order-left holds the billing address and both toggle blocks. It
                                // stays open until after the optional delivery-address block.
                                __builder3.OpenElement(72, "div");
                                __builder3.AddAttribute(73, "class", "order-left");

                                    __builder3.OpenElement(74, "div");
                                    __builder3.AddAttribute(75, "class", "order-box-top");
                                    // Each RenderField call takes an expression that selects the
                                    // model property, the label text, a field name and a prefix.
                                    // Billing fields use "address-", company fields use "company-"
                                    // and alternate delivery fields use "delivery-address-".
                                    __builder3.AddContent(76, component.RenderField(m => m.Address.Name, "Jméno:","name","address-"));
                                    __builder3.AddMarkupContent(77, "\r\n                                    ");
                                    __builder3.AddContent(78, component.RenderField(m => m.Address.Surname, "Příjmení:", "surname", "address-"));
                                    __builder3.AddMarkupContent(79, "\r\n                                    ");
                                    __builder3.AddContent(80, component.RenderField(m => m.Address.Phone, "Telefon:","phone", "address-"));
                                    __builder3.AddMarkupContent(81, "\r\n                                    ");
                                    __builder3.AddContent(82, component.RenderField(m => m.Address.Street, "Ulice a číslo popisné:", "street", "address-"));
                                    __builder3.AddMarkupContent(83, "\r\n                                    ");
                                    __builder3.AddContent(84, component.RenderField(m => m.Address.City, "Město:","city", "address-"));
                                    __builder3.AddMarkupContent(85, "\r\n                                    ");
                                    __builder3.AddContent(86, component.RenderField(m => m.Address.PostCode, "PSČ:","postcode", "address-"));

                                    // Country is editable only for OutsideEU locations. For every
                                    // other location type it is shown in a disabled input, so this
                                    // form never changes it for those locations.
                                    if (customModel.LocationType == DeliveryLocationType.OutsideEU)
                                    {
                                        __builder3.AddContent(87, component.RenderField(m => m.Address.Country, "Stát:", "country", "address-"));
                                    }
                                    else
                                    {
                                        __builder3.OpenElement(88, "div");
                                        __builder3.AddAttribute(89, "class", "order-row form-item-address-Country");
                                        __builder3.AddMarkupContent(90, @"<label for=""address_Country"" class=""order-address-Country"">Stát:</label>");

                                        __builder3.OpenElement(91, "input");
                                        __builder3.AddAttribute(92, "class", "form-control valid");
                                        __builder3.AddAttribute(93, "disabled", true);
                                        // The null-conditional keeps a missing Address from
                                        // throwing here; the input is then rendered without a
                                        // value.
                                        __builder3.AddAttribute(94, "value", model.Address?.Country);
                                        __builder3.CloseElement();
                                        
                                        __builder3.AddMarkupContent(95, "\r\n                                            <div class=\"cl\"></div>");

                                        __builder3.CloseElement();
                                    }

                                    __builder3.CloseElement();

                                __builder3.AddMarkupContent(96, "\r\n\r\n                                ");

                                    //select checkboxes
                                    __builder3.OpenElement(97, "div");
                                    __builder3.AddAttribute(98, "class", "order-box-selection order-box-selection-company");

                                    // The checkbox is not bound two-way. checked mirrors
                                    // model.UseCompanyInfo, and the change handler passes the
                                    // model to component.StoreModel together with a lambda that
                                    // assigns the new flag. The flag is cast from e.Value, which
                                    // arrives as a bool for a checkbox change.
                                    __builder3.OpenElement(99, "input");
                                    __builder3.AddAttribute(100, "class", "order-company-info");
                                    __builder3.AddAttribute(101, "id", "useCompanyInfo");
                                    __builder3.AddAttribute(102, "type", "checkbox");
                                    __builder3.AddAttribute(103, "checked", model.UseCompanyInfo);
                                    __builder3.AddAttribute(104, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async e => await component.StoreModel(model, m => m.UseCompanyInfo = (bool)e.Value)));
                                    __builder3.CloseElement();

                                    __builder3.AddMarkupContent(105, "\r\n                                    ");

                                    __builder3.OpenElement(106, "label");
                                    __builder3.AddAttribute(107, "for", "useCompanyInfo");
                                    __builder3.AddAttribute(108, "class", "order-company-info");
                                    __builder3.AddContent(109, component.RawLabelString("Nakupuji na firmu"));
                                    
                                    __builder3.CloseElement();
                                    
                                    __builder3.AddMarkupContent(110, "\r\n                                    <div class=\"cl\"></div>");
                                    
                                    __builder3.CloseElement();

                                    // Company fields are emitted only while UseCompanyInfo is
                                    // true, so unchecking the box removes them from the tree.
                                    // Their stored values in Company, IC and DIC are not cleared
                                    // here.
                                    if (model.UseCompanyInfo)
                                    {
                                        __builder3.OpenElement(111, "div");
                                        __builder3.AddAttribute(112, "class", "order-box-company");

                                        __builder3.AddContent(113, component.RenderField(m => m.Address.Company, "Firma","company","company-"));
                                        __builder3.AddMarkupContent(114, "\r\n                                        ");
                                        __builder3.AddContent(115, component.RenderField(m => m.IC,"IČ","ic", "company-"));
                                        __builder3.AddMarkupContent(116, "\r\n                                        ");
                                        __builder3.AddContent(117, component.RenderField(m => m.DIC,"DIČ","dic", "company-"));

                                        __builder3.CloseElement();
                                    }

	                                // Same pattern as the company toggle, here driving
	                                // UseDeliveryAddress and the alternate delivery-address block
	                                // below it.
	                                __builder3.OpenElement(118, "div");
	                                __builder3.AddAttribute(119, "class", "order-box-selection order-box-selection-delivery");

                                    __builder3.OpenElement(120, "input");
                                    __builder3.AddAttribute(121, "class", "order-company-info");
                                    __builder3.AddAttribute(122, "id", "useDelivery");
                                    __builder3.AddAttribute(123, "type", "checkbox");
                                    __builder3.AddAttribute(124, "checked", model.UseDeliveryAddress);
                                    __builder3.AddAttribute(125, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async e => await component.StoreModel(model, m => m.UseDeliveryAddress = (bool)e.Value)));
                                    __builder3.CloseElement();

                                    __builder3.AddMarkupContent(126, "\r\n                                    ");

                                    __builder3.OpenElement(127, "label");
                                    __builder3.AddAttribute(128, "for", "useDelivery");
                                    __builder3.AddAttribute(129, "class", "order-company-info");
                                    __builder3.AddContent(130, component.RawLabelString("Dodat zboží na jinou adresu"));
                                    __builder3.CloseElement();

                                    __builder3.AddMarkupContent(131, "\r\n                                    <div class=\"cl\"></div>");

                                    __builder3.CloseElement();

                                    // Alternate delivery fields, shown only while
                                    // UseDeliveryAddress is true. They read and write
                                    // model.DeliveryAddress, which is separate from the billing
                                    // Address.
                                    if (model.UseDeliveryAddress)
                                    {
                                        __builder3.OpenElement(132, "div");
                                        __builder3.AddAttribute(133, "class", "order-box-delivery");

                                        __builder3.AddContent(134, component.RenderField(m => m.DeliveryAddress.Name,"Jméno","name", "delivery-address-"));
                                        __builder3.AddMarkupContent(135, "\r\n                                        ");
                                        __builder3.AddContent(136, component.RenderField(m => m.DeliveryAddress.Surname,"Příjmení","surname", "delivery-address-"));
                                        __builder3.AddMarkupContent(137, "\r\n                                        ");
                                        __builder3.AddContent(138, component.RenderField(m => m.DeliveryAddress.Company,"Firma","company", "delivery-address-"));
                                        __builder3.AddMarkupContent(139, "\r\n                                        ");
                                        __builder3.AddContent(140, component.RenderField(m => m.DeliveryAddress.Phone,"Telefon","phone", "delivery-address-"));
                                        __builder3.AddMarkupContent(141, "\r\n                                        ");
                                        __builder3.AddContent(142, component.RenderField(m => m.DeliveryAddress.Street,"Ulice a číslo popisné","street", "delivery-address-"));
                                        __builder3.AddMarkupContent(143, "\r\n                                        ");
                                        __builder3.AddContent(144, component.RenderField(m => m.DeliveryAddress.City,"Město","city", "delivery-address-"));
                                        __builder3.AddMarkupContent(145, "\r\n                                        ");
                                        __builder3.AddContent(146, component.RenderField(m => m.DeliveryAddress.PostCode,"PSČ","postcode", "delivery-address-"));
                                        
                                        // Delivery country follows the same rule as the billing
                                        // country. It is editable only for OutsideEU locations and
                                        // is otherwise shown disabled from
                                        // model.DeliveryAddress?.Country.
                                        if (customModel.LocationType == DeliveryLocationType.OutsideEU)
                                        {
                                            __builder3.AddContent(147, component.RenderField(m => m.DeliveryAddress.Country, "Stát:", "country", "delivery-address-"));
                                        }
                                        else
                                        {
                                            __builder3.OpenElement(148, "div");
                                            __builder3.AddAttribute(149, "class", "order-row form-item-delivery-address-Country");
                                            __builder3.AddMarkupContent(150, @"<label for=""address_Country"" class=""order-delivery-address-Country"">Stát:</label>");

                                            __builder3.OpenElement(151, "input");
                                            __builder3.AddAttribute(152, "class", "form-control valid");
                                            __builder3.AddAttribute(153, "disabled", true);
                                            __builder3.AddAttribute(154, "value", model.DeliveryAddress?.Country);
                                            __builder3.CloseElement();

                                            __builder3.AddMarkupContent(155, "\r\n                                                <div class=\"cl\"></div>");

                                            __builder3.CloseElement();
                                        }

                                        __builder3.CloseElement();
                                    }

                                    // Closes order-left; the note box below sits beside it inside
                                    // order-box.
                                    __builder3.CloseElement();

                                __builder3.AddMarkupContent(156, "\r\n\r\n                            ");

                                    __builder3.OpenElement(157, "div");
                                    __builder3.AddAttribute(158, "class", "order-box-note");
                                    // The note passes empty name and prefix arguments and asks
                                    // RenderField for a TextArea editor.
                                    __builder3.AddContent(159, component.RenderField(m => m.Note, "Poznámka:","", "", FieldEditorType.TextArea));
                                    __builder3.CloseElement();

                                    __builder3.AddMarkupContent(160, "\r\n                            <div class=\"cl\"></div>");

                                // Closes order-box. The next close ends the personal-data div
                                // opened at the top of the form content.
                                __builder3.CloseElement();

                                __builder3.CloseElement();

                            __builder3.AddMarkupContent(161, "\r\n                    <div class=\"cl\"></div>");
                            }));

                            // Ends the EditForm component. Everything above was passed to it as
                            // ChildContent, which the form invokes with its EditContext.
                            __builder2.CloseComponent();
                        }
                        else
                        {
                            // This prompt appears in exactly the case where the outer box carries
                            // its hiding class, so whether it is visible depends on that class's
                            // styling.
                            __builder2.OpenElement(162, "div");
                            __builder2.AddAttribute(163, "class", "payment-no-delivery");
                            __builder2.AddContent(164, component.RawLabelString("Nejprve zvolte dopravu a platbu."));
                            __builder2.CloseElement();
                        }
                        }
                        else
                        {
                            __builder2.AddContent(165, component.ContentLoading("order-deliveries"));
                        }
                
                        
                    // Closes the outer personal-data box, which all three branches share.
                    __builder2.CloseElement();
                };
            };
        }


        /// <summary>
        /// Builds the summary step: subtotals without and with VAT, optional delivery and payment
        /// fees, the grand total, and a second form holding the consent checkbox and the order
        /// button. A null model shows the loading placeholder. A model whose BasketModel lacks
        /// Config or ProductConfig shows an inline error with ModuleKey instead of the summary.
        /// </summary>
        private RenderFragment<OrderModel> renderRecapitulation(Develope.Shop.Components.DevOrderRecapilutation<OrderModel> component)
        {
            return (model) =>
            {
                return __builder2 =>
                {
                    __builder2.OpenElement(166, "div");
                    __builder2.AddAttribute(167, "class", "order-racapitulation-box");

                    if (model != null )
                    {
                        if (model.BasketModel?.Config != null && model.BasketModel?.ProductConfig != null)
                        {
                            // Site of the current request, read once per render. Only its Name is
                            // used, to decide whether the payment fee row appears.
                            var webSite = frontRequestService.GetSite();
                            __builder2.OpenElement(168, "div");
                            __builder2.AddAttribute(169, "class", "order-basket");

                            __builder2.OpenElement(170, "div");
                            __builder2.AddAttribute(171, "class", "souhrn-left");

                            __builder2.OpenElement(172, "div");
                            __builder2.AddAttribute(173, "class", "box-souhrn");

                            __builder2.OpenElement(174, "div");
                            __builder2.AddAttribute(175, "class", "order-basket-item");

                            __builder2.OpenElement(176, "span");
                            __builder2.AddContent(177, component.RawLabelString("Cena zboží bez DPH:"));
                            __builder2.CloseElement();

                            __builder2.AddMarkupContent(178, "\r\n                                ");

                            __builder2.OpenElement(179, "div");
                            __builder2.AddAttribute(180, "class", "price");
                            // Both subtotals come from model.Basket and are formatted in the
                            // component's FrontCurrency.
                            __builder2.AddContent(181, frontCurrencyService.FormatFrontPrice(component.FrontCurrency, model.Basket.Price));
                            __builder2.CloseElement();

                            __builder2.CloseElement();

                            __builder2.AddMarkupContent(182, "\r\n\r\n                            ");

                            __builder2.OpenElement(183, "div");
                            __builder2.AddAttribute(184, "class", "order-basket-item");

                            __builder2.OpenElement(185, "span");
                            __builder2.AddContent(186, component.RawLabelString("Cena zboží s DPH:"));
                            __builder2.CloseElement();

                            __builder2.AddMarkupContent(187, "\r\n                                ");
                            __builder2.OpenElement(188, "div");
                            __builder2.AddAttribute(189, "class", "price");
                            __builder2.AddContent(190, frontCurrencyService.FormatFrontPrice(component.FrontCurrency, model.Basket.PriceWithVat));
                            __builder2.CloseElement();

                            __builder2.CloseElement();

                            // The delivery fee row appears only for a positive price. Price is
                            // nullable, and a null price compares as false, so GetValueOrDefault
                            // below always receives a value. Example: a price of 0 hides the row,
                            // while 99 shows it formatted.
                            if (model != null && model.CurrentDelivery != null && model.CurrentDelivery.Price > 0)
                            {
                                var delivery = model.CurrentDelivery;
                                __builder2.OpenElement(191, "div");
                                __builder2.AddAttribute(192, "class", "order-basket-item");
                                __builder2.OpenElement(193, "span");
                                __builder2.AddContent(194, component.RawLabelString("Cena dopravy:"));
                                __builder2.CloseElement();

                                __builder2.AddMarkupContent(195, "\r\n                                    ");

                                __builder2.OpenElement(196, "div");
                                __builder2.AddAttribute(197, "class", "price");
                                __builder2.AddContent(198, frontCurrencyService.FormatFrontPrice(component.FrontCurrency, delivery.Price.GetValueOrDefault()));
                                __builder2.CloseElement();

                                __builder2.CloseElement();
                            }

                            if (model != null && model.CurrentPayment != null )
                            {
                                // The payment fee row needs both a positive price and a site named
                                // "base". On any other site the row is omitted even for a paid
                                // payment method.
                                if (model.CurrentPayment.Price > 0 && webSite.Name == "base")
                                {
                                    var payment = model.CurrentPayment;
                                    __builder2.OpenElement(199, "div");
                                    __builder2.AddAttribute(200, "class", "order-basket-item");
                                    __builder2.OpenElement(201, "span");
                                    __builder2.AddContent(202, component.RawLabelString("Cena platby:"));
                                    __builder2.CloseElement();

                                    __builder2.AddMarkupContent(203, "\r\n                                    ");

                                    __builder2.OpenElement(204, "div");
                                    __builder2.AddAttribute(205, "class", "price");
                                    __builder2.AddContent(206, frontCurrencyService.FormatFrontPrice(component.FrontCurrency, payment.Price.GetValueOrDefault()));
                                    __builder2.CloseElement();

                                    __builder2.CloseElement();
                                }
                            }

                            __builder2.CloseElement();

                            __builder2.AddMarkupContent(207, "\r\n                        ");

                            __builder2.OpenElement(208, "div");
                            __builder2.AddAttribute(209, "class", "order-basket-summary");
                            __builder2.AddContent(210, component.RawLabelString("Celkem k úhradě:"));
                            __builder2.AddContent(211, " ");
                            
                            __builder2.OpenElement(212, "strong");
                            // The total comes from orderService.GetTotalPrice on the whole model,
                            // not from adding up the rows above. Hiding a fee row here therefore
                            // does not change the amount shown.
                            __builder2.AddContent(213, frontCurrencyService.FormatFrontPrice(component.FrontCurrency, orderService.GetTotalPrice(model)));
                            __builder2.CloseElement();

                            __builder2.CloseElement();

                            

                            __builder2.CloseElement();

                            __builder2.AddMarkupContent(214, "\r\n\r\n                    ");

                            __builder2.OpenElement(215, "div");
                            __builder2.AddAttribute(216, "class", "souhrn-right");
                            // The consent form uses this component's own EditContext and
                            // validator, captured the same way as in the personal-data step.
                            __builder2.OpenComponent<EditForm>(217);
                            __builder2.AddAttribute(218, "EditContext", component.EditContext);
                            __builder2.AddAttribute(219, "ChildContent", (RenderFragment<EditContext>)((context) => __builder3 =>
                            {

                                __builder3.OpenComponent<FluentValidationValidator>(220);
                                __builder3.AddAttribute(221, "DisableAssemblyScanning", true);
                                __builder3.AddAttribute(222, "Validator", component.ModelValidator);
                                __builder3.AddComponentReferenceCapture(223, (__value) => component.FluentValidationValidator = (FluentValidationValidator)__value);
                                __builder3.CloseComponent();

                                __builder3.AddMarkupContent(224, "\r\n\r\n                            ");

                                // ValidationSummary lists every message held by the EditContext,
                                // not only those for the consent field.
                                __builder3.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationSummary>(225);
                                __builder3.CloseComponent();


                                __builder3.AddMarkupContent(226, "\r\n\r\n                            ");

                                // Consent is a Checkbox editor bound to ConditionAgreement, with
                                // empty name and prefix arguments.
                                __builder3.AddContent(227, component.RenderField(m => m.ConditionAgreement,"Souhlasím se zpracováním osobních údajů a s obchodními podmínkami", "", "", FieldEditorType.Checkbox));


                                __builder3.AddMarkupContent(228, "\r\n\r\n\r\n                            ");

                                __builder3.OpenElement(229, "div");
                                __builder3.AddAttribute(230, "class", "dokonceni-btns");

                                // Without both a delivery and a payment chosen, the order button
                                // is replaced by a message, so FinishOrder can only be triggered
                                // once both are set.
                                if (model.CurrentDelivery == null || model.CurrentPayment == null)
                                {
                                    __builder3.OpenElement(231, "div");
                                    __builder3.AddAttribute(232, "class", "validation-message");
                                    __builder3.AddContent(233, component.RawLabelString("Před dokončením objednávky vyberte prosím dopravu, platbu a zadejte Váš e-mail"));
                                    __builder3.CloseElement();
                                }
                                else
                                {
                                    __builder3.OpenElement(234, "button");
                                    __builder3.AddAttribute(235, "class", "btn-go nextOrderStep");
                                    // The button carries the disabled attribute while the
                                    // component is Processing, so it cannot be clicked again
                                    // during a running submission.
                                    __builder3.AddAttribute(236, "disabled", component.Processing);
                                    __builder3.AddAttribute(237, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await component.FinishOrder()));
                                    __builder3.AddContent(238, component.RawLabelString("Závazně objednat"));
                                    __builder3.CloseElement();
                                }

                                __builder3.OpenElement(239, "a");
                                // The back link is built for the request's site.
                                __builder3.AddAttribute(240, "href", frontHtmlService.PageUrl("katalog/kosik", component.RequestInfo.GetSite()));
                                __builder3.AddAttribute(241, "class", "btn btn-back");
                                __builder3.AddContent(242, component.RawLabelString("Zpět do košíku"));
                                __builder3.CloseElement();

                                __builder3.CloseElement();
                            }
                            ));
                            // Closes the EditForm, then the souhrn-right div.
                            __builder2.CloseComponent();
                            __builder2.CloseElement();

                            __builder2.AddMarkupContent(243, "\r\n\r\n                    <div class=\"cl\"></div>");

                            __builder2.CloseElement();
                        }
                        else
                        {
                            // Fallback when the basket configuration is missing: a red inline
                            // message followed by the model's ModuleKey.
                            __builder2.OpenElement(244, "div");
                            __builder2.AddAttribute(245, "style", "color: red");
                            __builder2.AddMarkupContent(246, "Nebyl nalezen košík s modulekey: ");
                            __builder2.AddContent(247, model.ModuleKey);
                            __builder2.CloseElement();
                        }
                    }
                    else
                    {
                        // Null model: the same loading placeholder and key as the personal-data
                        // step.
                        __builder2.AddContent(248, component.ContentLoading("order-deliveries"));
                    }

                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(249, "\r\n");
                };
            };
        }




        /// <summary>
        /// Builds the deliveries step. For a domestic order, or one without a delivery location, it
        /// returns an empty fragment that renders nothing. Otherwise it wraps the component's own
        /// rendering for this model in a custom-delivery-box div.
        /// </summary>
        private RenderFragment<OrderModel> renderDeliveries(Develope.Shop.Components.DevOrderDeliveries<OrderModel> component)
        {
            return (model) =>
            {
                // pokud tuzemsko
                var customModel = (CustomOrderModel)model;

                // Example: LocationType Czech, or a DeliveryLocation that is null or "", gives the
                // empty fragment, while OutsideEU with a non-empty DeliveryLocation renders the
                // box. A whitespace-only location counts as set because IsNullOrEmpty is used. The
                // null check also covers a null model, which the cast passes through.
                if (customModel == null || customModel.LocationType == DeliveryLocationType.Czech || string.IsNullOrEmpty(customModel.DeliveryLocation))
                {
                    return __builder2 =>
                    {
                    };
                }
                
                    
                
                return __builder2 =>
                {
                    __builder2.OpenElement(250, "div");
                    __builder2.AddAttribute(251, "class", "custom-delivery-box");
                    
                    // RenderComponent() returns a fragment that takes the model. It is invoked
                    // with the same model, and its output is added inside this wrapper div.
                    __builder2.AddContent(252, component.RenderComponent()(model));
                    
                    __builder2.CloseElement();
                };
            };
        }


    }
}
