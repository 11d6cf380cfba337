// Stand-in for the Develope shop framework: the basket module (lines, counts, totals) and the header basket box with its added-to-basket popup.
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Develope.Shop.Configs;
using Develope.Shop.EventBus;
using Develope.Shop.Models;
using Develope.Shop.Services;
using Develope.Web.Components;
using Develope.Web.EventBus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Develope.Shop.Components
{
    /// <summary>The basket page: renders a BasketModel through its template (IDevComponentTemplateContent&lt;BasketModel&gt;) or plainly.</summary>
    public class DevBasket : FrontComponentBase, IHandle<BasketChangedEvent>, IDisposable
    {
        [Inject] protected BasketService basketService { get; set; }
        [Inject] protected FrontCurrencyService frontCurrencyService { get; set; }
        [Inject] protected IScopedEventBus eventBus { get; set; }

        /// <summary>The basket module (default the shop's).</summary>
        [Parameter] public string ModuleKey { get; set; }

        public BasketModel Model { get; protected set; }

        protected override async Task OnInitializedAsync()
        {
            eventBus?.Subscribe(this);
            var basket = await basketService.GetBasketAsync(ModuleKey);
            var config = new BasketConfig { SiteName = site?.FullName ?? "base", ModuleKey = basket.ModuleKey }.AsActual()
                ?? new BasketConfig { SiteName = site?.FullName ?? "base", ModuleKey = basket.ModuleKey };
            Model = new BasketModel { Basket = basket, Config = config, ProductConfig = ProductConfig.Get(site?.FullName, config.ProductModuleKey), Site = site };
        }

        public async Task HandleAsync(BasketChangedEvent e)
        {
            if (Model != null && e.Basket != null && e.Basket.ModuleKey == Model.Basket?.ModuleKey)
            {
                Model.Basket = e.Basket;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>Changes the line's count by diff, or sets the count typed in the input (e).</summary>
        public async Task ChangeCount(BasketItem item, int diff, ChangeEventArgs e = null)
        {
            var count = item.Count + diff;
            if (e != null)
            {
                if (!decimal.TryParse(Convert.ToString(e.Value, CultureInfo.InvariantCulture)?.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out count))
                    return;
            }
            await basketService.ChangeCountAsync(Model.Basket, item, Math.Max(0, Math.Floor(count)));
        }

        public Task RemoveItem(BasketItem item) => basketService.RemoveItemAsync(Model.Basket, item);

        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, RenderContent(Model, renderBasket()));

        protected virtual RenderFragment<BasketModel> renderBasket() => model => b =>
        {
            if (model?.Basket == null) { b.AddContent(0, ContentLoading("basket-loading")); return; }
            if (model.Basket.Items.Count == 0) { b.AddContent(1, RawLabelString("Nákupní košík je prázdný...")); return; }
            var currency = model.Basket.Currency;
            b.OpenElement(2, "table");
            b.AddAttribute(3, "class", "basket");
            foreach (var item in model.Basket.Items)
            {
                b.OpenElement(4, "tr");
                b.SetKey(item.Id);
                b.OpenElement(5, "td");
                b.OpenElement(6, "a");
                b.AddAttribute(7, "href", model.ProductConfig?.GetUrl(item.Product, model.Site).Value);
                b.AddContent(8, basketService.GetItemFullTitle(item));
                b.CloseElement();
                b.CloseElement();
                b.OpenElement(9, "td");
                b.OpenElement(10, "button");
                b.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeCount(item, -1)));
                b.AddContent(12, "-");
                b.CloseElement();
                b.OpenElement(13, "input");
                b.AddAttribute(14, "value", item.Count.ToString("0", CultureInfo.InvariantCulture));
                b.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChangeCount(item, 0, e)));
                b.CloseElement();
                b.OpenElement(16, "button");
                b.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeCount(item, 1)));
                b.AddContent(18, "+");
                b.CloseElement();
                b.CloseElement();
                b.OpenElement(19, "td");
                b.AddContent(20, frontCurrencyService.FormatFrontPrice(currency, item.PriceWithVat));
                b.CloseElement();
                b.OpenElement(21, "td");
                b.OpenElement(22, "button");
                b.AddAttribute(23, "class", "remove");
                b.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveItem(item)));
                b.AddContent(25, "×");
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
            b.OpenElement(26, "div");
            b.AddAttribute(27, "class", "basket-total");
            b.AddContent(28, frontCurrencyService.FormatFrontPrice(currency, model.Basket.PriceWithVat));
            b.CloseElement();
        };

        public void Dispose() => eventBus?.Unsubscribe(this);
    }

    /// <summary>The header basket box: count and total, and a popup after an item was added.</summary>
    public class DevBasketInfo : FrontComponentBase, IHandle<BasketChangedEvent>, IHandle<BasketItemAddedEvent>, IDisposable
    {
        [Inject] protected BasketService basketService { get; set; }
        [Inject] protected FrontCurrencyService frontCurrencyService { get; set; }
        [Inject] protected IScopedEventBus eventBus { get; set; }

        [Parameter] public string ModuleKey { get; set; }
        [Parameter] public bool ShowAddPopup { get; set; } = true;
        [Parameter] public RenderFragment<BasketItemAddedEvent> PopupContent { get; set; }

        protected Basket basket;
        /// <summary>The last add, shown in the popup until closed.</summary>
        protected BasketItemAddedEvent addEvent;

        protected override async Task OnInitializedAsync()
        {
            eventBus?.Subscribe(this);
            var b = await basketService.GetBasketAsync(ModuleKey);
            if (basket == null || basket != b) { basket = b; await basketChanged(); }
        }

        public async Task HandleAsync(BasketChangedEvent e)
        {
            if (!matches(e.Basket)) return;
            basket = e.Basket;
            await basketChanged();
        }

        public async Task HandleAsync(BasketItemAddedEvent e)
        {
            if (!matches(e.Basket)) return;
            basket = e.Basket;
            addEvent = e;
            await basketChanged();
        }

        private bool matches(Basket b) => b != null && (ModuleKey == null || b.ModuleKey == ModuleKey);

        protected virtual Task basketChanged() => InvokeAsync(StateHasChanged);

        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, renderComponent());

        protected virtual RenderFragment renderComponent() => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "basket-info");
            if (basket != null) b.AddContent(2, renderInfo());
            b.AddContent(3, renderPopup());
            b.CloseElement();
        };

        protected virtual RenderFragment renderInfo() => b =>
        {
            b.OpenElement(0, "a");
            b.AddAttribute(1, "href", frontHtmlService.PageUrl("katalog/kosik", site));
            b.AddContent(2, basket.Count.ToString("N0"));
            b.AddContent(3, " / ");
            b.AddContent(4, frontCurrencyService.FormatFrontPrice(basket.Currency, basket.PriceWithVat));
            b.CloseElement();
        };

        protected virtual RenderFragment renderPopup() => b =>
        {
            if (addEvent == null || !ShowAddPopup) return;
            if (PopupContent != null) { b.AddContent(0, PopupContent(addEvent)); return; }
            b.OpenElement(1, "div");
            b.AddAttribute(2, "class", "basket-popup");
            b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => addEvent = null));
            b.AddContent(4, RawLabelString("Přidáno do košíku"));
            b.AddContent(5, $" {addEvent.Product?.Title} ({addEvent.Amount:N0})");
            b.CloseElement();
        };

        public void Dispose() => eventBus?.Unsubscribe(this);
    }
}
