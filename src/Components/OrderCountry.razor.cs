/*
 * Renders the delivery-country step of an order form as a Blazor component. It shows three radio
 * buttons for home, outside-EU and EU delivery, and for the last two a country drop-down. Each
 * change is written into the order model, which is then cast to CustomOrderModel. The country is
 * copied onto the billing and delivery addresses, deliveries are reset and recalculated, the model
 * is stored, and the browser may be sent to a language variant of the order page that matches the
 * choice. When an order update event arrives, missing countries are filled in from the delivery
 * location and saved.
 */
using Develope.Shop.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using Develope.Shop.EventBus;
using GarraRex.Models;
using Develope.Shop.Models;
using GarraRex.Services;
using GarraRex.Models.Import;
using Develope.Web.Models;
using Develope.Helpers;
using System;
using Microsoft.AspNetCore.Components.Forms;
using Develope.Sites;

namespace GarraRex.Components
{
    /// <summary>
    /// The component relies on TModel actually being a CustomOrderModel: every handler casts Model
    /// to it, and the cast throws if it is some other model type.
    /// </summary>
    public class OrderCountry<TModel> : OrderComponentBase<TModel> where TModel : class, IOrderModel, Develope.Web.Models.IComponentModel
    {
        /// <summary>
        /// Supplies the country list for the drop-down, filtered by location type and by the
        /// current site.
        /// </summary>
        [Inject]
        CountryService countryService { get; set; }
        /// <summary>
        /// Builds absolute URLs for the order page on other site variants when redirectDelivery
        /// switches language.
        /// </summary>
        [Inject]
        Develope.Web.Services.PageService pageService { get; set; }
        [Inject]
        OrderDeliveryService customOrderDeliveryService { get; set; }

        /// <summary>
        /// The integer arguments are sequence numbers that Blazor's diff uses to match frames
        /// between renders. They must stay fixed, unique and increasing when markup is added or
        /// moved, or the diff matches the wrong frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "order-country");
            // Until the order model is loaded, only a loading placeholder is rendered inside the
            // wrapper div.
            if ((null == this.Model))
            {
                __builder.AddContent(2, this.ContentLoading("order-country"));
            }
            else
            {
                CustomOrderModel m = (CustomOrderModel)(object)Model;
                if (this.Processing)
                {
                                            // While changeDelivery is running, this overlay covers
                                            // the form; it disappears on the re-render that
                                            // changeDelivery triggers at its end.
                                            __builder.AddMarkupContent(3, "<div class=\"procession-box\"><div class=\"processing-loader\"></div></div>");
                    
                }
                __builder.OpenComponent<EditForm>(4);
                // The EditForm wraps the order model so that the InputSelect below has an
                // EditContext to bind against.
                __builder.AddAttribute(5, "Model", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<object>(Model));
                __builder.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder2) =>
                {
                    __builder2.OpenElement(7, "div");
                    __builder2.AddAttribute(8, "class", "order-row form-item-country");
                    __builder2.OpenElement(9, "label");
                    __builder2.AddAttribute(10, "class", "order-country");
                    __builder2.AddContent(11, this.RawLabelString("Kam budeme zboží doručovat?", "front", true));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(12, "\r\n\r\n                ");
                    __builder2.OpenElement(13, "div");
                    __builder2.AddAttribute(14, "class", "country-type-select");
                    __builder2.OpenElement(15, "div");
                    __builder2.AddAttribute(16, "class", "order-country-item");
                    __builder2.OpenElement(17, "input");
                    __builder2.AddAttribute(18, "type", "radio");
                    __builder2.AddAttribute(19, "id", "radio_CZ");
                    __builder2.AddAttribute(20, "value", "cz");
                    __builder2.AddAttribute(21, "name", "country-type");
                    // Each radio has its own handler rather than a shared one reading the value,
                    // so the event data is never parsed.
                    __builder2.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(22, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (e) => this.onCzechSelected(e)));
                    // The checked state is derived from LocationType on every render, so the
                    // selected radio always mirrors the model after a re-render rather than the
                    // browser's own state.
                    __builder2.AddAttribute(23, "checked", m.LocationType == DeliveryLocationType.Czech);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(24, "\r\n                      ");
                    __builder2.OpenElement(25, "label");
                    __builder2.AddAttribute(26, "for", "radio_CZ");
                    __builder2.AddContent(27, this.RawLabelString("Česká republika", "front", true));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(28, "\r\n                    ");
                    __builder2.OpenElement(29, "div");
                    __builder2.AddAttribute(30, "class", "order-country-item");
                    __builder2.OpenElement(31, "input");
                    __builder2.AddAttribute(32, "type", "radio");
                    __builder2.AddAttribute(33, "id", "radio_nonEU");
                    __builder2.AddAttribute(34, "value", "noneu");
                    __builder2.AddAttribute(35, "name", "country-type");
                    __builder2.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(36, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (e) => this.onOutsideEUSelected(e)));
                    __builder2.AddAttribute(37, "checked", m.LocationType == DeliveryLocationType.OutsideEU);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(38, "\r\n                      ");
                    __builder2.OpenElement(39, "label");
                    __builder2.AddAttribute(40, "for", "radio_nonEU");
                    __builder2.AddContent(41, this.RawLabelString("Mimo Evropskou unii", "front", true));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(42, "\r\n                    ");
                    __builder2.OpenElement(43, "div");
                    __builder2.AddAttribute(44, "class", "order-country-item");
                    __builder2.OpenElement(45, "input");
                    __builder2.AddAttribute(46, "type", "radio");
                    __builder2.AddAttribute(47, "id", "radio_EU");
                    __builder2.AddAttribute(48, "value", "eu");
                    __builder2.AddAttribute(49, "name", "country-type");
                    __builder2.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(50, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (e) => this.onEUSelected(e)));
                    __builder2.AddAttribute(51, "checked", m.LocationType == DeliveryLocationType.EU);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(52, "\r\n                      ");
                    __builder2.OpenElement(53, "label");
                    __builder2.AddAttribute(54, "for", "radio_EU");
                    __builder2.AddContent(55, this.RawLabelString("V rámci Evropské unie", "front", true));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    var locationType = m.LocationType;
                    // The country drop-down exists only for the EU and outside-EU choices; home
                    // delivery has its country fixed in changeDelivery.
                    if (locationType == DeliveryLocationType.EU || locationType == DeliveryLocationType.OutsideEU)
                    {
                        __builder2.OpenComponent<InputSelect<string>>(56);
                        __builder2.AddAttribute(57, "class", "form-control valid select-state");
                        // ValueChanged sends every selection straight to changeDelivery, which
                        // does the full recalculation instead of a plain two-way binding.
                        __builder2.AddAttribute<string>(58, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, new Func<string, Task>(this.changeDelivery))));
                        __builder2.AddAttribute(59, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(m.DeliveryLocation));
                        // InputSelect needs ValueExpression to find the bound field; it points at
                        // DeliveryLocation so validation messages attach to that property.
                        __builder2.AddAttribute(60, "ValueExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => m.DeliveryLocation));
                        __builder2.AddAttribute(61, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                        {
                            __builder3.OpenElement(62, "option");
                            __builder3.AddAttribute(63, "value");
                            // The placeholder option stays selected until a country is chosen,
                            // that is while DeliveryLocation is null or empty.
                            __builder3.AddAttribute(64, "selected", string.IsNullOrEmpty(m.DeliveryLocation));
                            __builder3.AddContent(65, this.RawLabelString("vyberte stát", "front", true));
                            __builder3.CloseElement();
                            // The options are rebuilt from the service on each render, so
                            // switching between EU and outside-EU changes the list to match the
                            // new LocationType.
                            foreach (var item in countryService.GetCountries(m.LocationType, site.FullName))
                            {
                                __builder3.OpenElement(66, "option");
                                __builder3.AddAttribute(67, "value", item.ISOCode);
                                __builder3.AddAttribute(68, "selected", item.ISOCode == m.DeliveryLocation);
                                // The option label comes from the country's Translated lookup,
                                // keyed by the lower-cased full name of the current site.
                                __builder3.AddContent(69, item.Translated[site.FullName.ToLower()]);
                                __builder3.CloseElement();
                            }
                        }));
                        __builder2.CloseComponent();
                    }
                    __builder2.AddMarkupContent(70, "<div class=\"cl\"></div>");
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
                
            }
            __builder.CloseElement();
        }
        /// <summary>
        /// The change handlers for the home, outside-EU and EU radios; the event
        /// data is not used.
        /// </summary>
        private async Task onCzechSelected(ChangeEventArgs e)
        {
            await setLocationType(DeliveryLocationType.Czech);
        }
        private async Task onOutsideEUSelected(ChangeEventArgs e)
        {
            await setLocationType(DeliveryLocationType.OutsideEU);

        }
        private async Task onEUSelected(ChangeEventArgs e)
        {
            await setLocationType(DeliveryLocationType.EU);
        }
        /// <summary>
        /// Switching the region clears the previously chosen country before recalculating, so a
        /// country from the old region cannot stay selected.
        /// </summary>
        protected new async Task setLocationType(DeliveryLocationType locationType)
        {
            CustomOrderModel m = (CustomOrderModel)(object)Model;
            m.LocationType = locationType;
            m.DeliveryLocation = "";
            await changeDelivery("");
        }
        /// <summary>
        /// The steps run in this order: set the location, copy it to the addresses, reset and
        /// recompute deliveries, store, and maybe redirect. Then Processing is cleared and the
        /// component re-renders.
        /// </summary>
        protected new async Task changeDelivery(string value)
        {
            Processing = true;
            CustomOrderModel m = (CustomOrderModel)(object)Model;
            // Home delivery ignores the value and always uses CZ. For example,
            // setLocationType(Czech) passes an empty value and the result is still CZ; an EU
            // selection of AT stores AT.
            m.DeliveryLocation = m.LocationType == DeliveryLocationType.Czech ? "CZ" : value;
            // Either address may be missing, so each is updated only when present.
            if (null != m.Address)
            {
                m.Address.Country = m.DeliveryLocation;
            }
            if (null != m.DeliveryAddress)
            {
                m.DeliveryAddress.Country = m.DeliveryLocation;
            }

            // Existing delivery choices are reset before the available deliveries are recomputed
            // for the new country, so nothing from the old country stays selected.
            await orderDeliveryService.ResetDelivery(Model);

            await orderDeliveryService.UpdateModelDeliveries(Model);
            // The model is stored before redirectDelivery, because a redirect forces a full page
            // load and the new page must read the updated order.
            await StoreModel(Model);
            await redirectDelivery();
            Processing = false;
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// stateChanged re-renders only when the caller asks; changeDelivery re-renders itself
        /// afterwards, so it leaves this false.
        /// </summary>
        private async Task redirectDelivery(bool stateChanged = false)
        {
            CustomOrderModel m = (CustomOrderModel)(object)Model;
            string host = null;
            // The target is always the katalog/objednavka page, resolved on the base site and then
            // looked up per language variant.
            Page page = new Page(new Site("base"), "katalog/objednavka").AsActual<Page>();
            // If home delivery is chosen on a site whose language is not cs, the customer is sent
            // to the base site's version of the order page.
            if (m.LocationType == DeliveryLocationType.Czech && this.site.Language != "cs")
            {
                host = this.pageService.GetPageUrl(page, new Site("base").AsActual<Site>());
            }
            // EU delivery redirects only once a country is chosen, so picking the EU radio alone
            // never navigates away.
            if (m.LocationType == DeliveryLocationType.EU && !string.IsNullOrEmpty(m.DeliveryLocation))
            {
                // For example, EU with DE on an en site gives the base~de URL; EU with FR on a de
                // site gives base~en. If the site already has the target language, host stays null
                // and nothing happens.
                if ((m.DeliveryLocation == "AT" || m.DeliveryLocation == "DE") && this.site.Language != "de")
                {
                    host = this.pageService.GetPageUrl(page, new Site("base~de").AsActual<Site>());
                }
                if ((m.DeliveryLocation != "AT" && m.DeliveryLocation != "DE") && this.site.Language != "en")
                {
                    host = this.pageService.GetPageUrl(page, new Site("base~en").AsActual<Site>());
                }
            }
            // Outside-EU delivery always targets the English variant unless the site is already
            // English; it does not wait for a country to be picked.
            if ((m.LocationType == DeliveryLocationType.OutsideEU) && this.site.Language != "en")
            {
                host = this.pageService.GetPageUrl(page, new Site("base~en").AsActual<Site>());
            }

            if (!string.IsNullOrEmpty(host))
            {
            // The true argument forces a full page reload, so the new site variant renders from
            // scratch with the stored order.
            this.navigationManager.NavigateTo(host, true);
            }

            if (stateChanged)
            {
                await InvokeAsync(StateHasChanged);
            }
        }
        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// The base handling runs first, and then the delivery location and the address countries
        /// are filled in if they are missing.
        /// </summary>
        public override async Task HandleAsync(OrderUpdateEvent e)
        {
            await base.HandleAsync(e);

            // The model is stored only if an address country was actually filled in here, so
            // repeated events without gaps cause no extra writes.
            Boolean save = false;
            CustomOrderModel m = (CustomOrderModel)(object)Model;
            // A null location defaults to the home country, but an empty string is kept, so a
            // customer midway through picking an EU country is not reset. A model not loaded yet
            // is left alone.
            if (null != m && null == m.DeliveryLocation)
            {
                m.DeliveryLocation = "CZ";
            }


            // Only a null country is filled in; a country already set on an address is never
            // overwritten by the delivery location.
            if (null != Model && null != Model.Address && null == Model.Address.Country)
            {
                Model.Address.Country = m.DeliveryLocation;
                save = true;
            }
            if (null != Model && null != Model.DeliveryAddress && null == Model.DeliveryAddress.Country)
            {
                Model.DeliveryAddress.Country = m.DeliveryLocation;
                save = true;
            }

            if (save)
            {
                await StoreModel(Model);
            }
        }
    }
}
