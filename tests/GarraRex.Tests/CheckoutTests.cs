/*
 * Checkout tests that combine bunit renders of the shop's basket and order components with direct
 * service calls. Everything runs in one Visitor scope, so components and services share one basket
 * and order model. The tests cover basket totals and quantity controls, and the deliveries and
 * payments offered by weight, size and destination. They also follow a full order through the
 * checkout steps to the saved order, its export row and its mail, the card redirect to the
 * gateway, and a state change that mails and queues its payment only once.
 */
using Bunit;
using Develope.Shop.Components;
using Develope.Shop.Services;
using GarraRex.Components;
using Develope.Shop.Models;
using GarraRex.Models;
using GarraRex.Services;
using Microsoft.AspNetCore.Components;
using OrderService = Develope.Shop.Services.OrderService;

namespace GarraRex.Tests;

/// <summary>
/// Tests in the "shop" collection share one ShopFactory and run one after another, so database rows
/// persist between them; unique product codes keep the tests apart.
/// </summary>
[Collection("shop")]
public class CheckoutTests(ShopFactory shop)
{
    [Fact]
    public async Task Basket_filled_and_changed_shows_lines_and_totals()
    {
        using var v = new Visitor(shop, "/katalog/kosik");
        var a = Seed.Product("B-100", 100, weight: 1.5m);
        var b = Seed.Product("B-200", 200, weight: 0.5m);
        // Both components read the scope's basket, so changes made through BasketService appear in
        // each.
        var info = v.Bunit.Render<BasketInfo>();
        var page = v.Bunit.Render<DevBasket>(ps => ps.AddChildContent<GarraRex.Components.CustomTemplates.Basket>());
        var baskets = v.Get<BasketService>();
        var basket = await baskets.GetBasketAsync();

        // InvokeAsync runs the change on the renderer's dispatcher, where the components react to
        // it.
        await page.InvokeAsync(() => baskets.AddToBasketAsync(basket, a.UUID, 2));
        await page.InvokeAsync(() => baskets.AddToBasketAsync(basket, b.UUID, 1));

        info.WaitForAssertion(() => Assert.Contains("Přidáno do košíku", info.Markup));
        Assert.Equal("3", info.Find(".count").TextContent);
        // 100 and 200 with 21 % VAT are 121 and 242, so 2 × 121 + 242 = 484.
        Assert.Equal(2 * 121 + 242, basket.PriceWithVat);
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".basketItem").Count));
        Assert.Contains("Výrobek B-100", page.Markup);
        // 2 × 1.5 + 0.5 = 3.5 kg; the decimal separator depends on culture, hence [.,].
        Assert.Matches(@"3[.,]5 kg", page.Find(".info-hmotnost").TextContent);

        page.FindAll(".spin-up")[0].Click();              // 3 × A
        page.FindAll(".pocet-ks")[1].Change("4");          // 4 × B
        Assert.Equal(3 * 100 + 4 * 200, basket.Price);
        Assert.Equal(3 * 121 + 4 * 242, basket.PriceWithVat);
        // 3 × 121 + 4 × 242 = 1331. Non-breaking spaces in the formatted price are replaced before
        // comparing.
        Assert.Contains("1 331 Kč", page.Find(".basket-overall").TextContent.Replace('\u00A0', ' '));

        page.FindAll(".spin-down")[0].Click();
        page.FindAll(".spin-down")[0].Click();
        // Three clicks take A from 3 to 0, which removes its line.
        page.FindAll(".spin-down")[0].Click();             // A gone
        Assert.Single(basket.Items);
        // The count is the total number of pieces (4 × B), not the number of lines.
        Assert.Equal("4", info.Find(".count").TextContent);
        await page.InvokeAsync(() => baskets.RemoveItemAsync(basket, basket.Items[0]));
        page.WaitForAssertion(() => Assert.Contains("Nákupní košík je prázdný", page.Markup));
    }

    /// <summary>
    /// Each row lists the offered deliveries as id:price and the payment ids of the last offered
    /// delivery. In the first row, 25 kg at 3000 gives PPL (4) at 150, the other deliveries free,
    /// and payments 2, 3 and 4 for delivery 5.
    /// </summary>
    [Theory]
    [InlineData(DeliveryLocationType.Czech, 25, false, 3000, "1:0 2:0 4:150 5:0", "2 3 4")]      // heavy: PPL by weight, free post above the limit
    [InlineData(DeliveryLocationType.Czech, 2, true, 100, "1:0 3:249 4:99 6:229", "2 3 4")]      // oversize: the oversize post variants
    [InlineData(DeliveryLocationType.EU, 3, false, 100, "4:345", "3 4")]                          // EU: PPL only, no cash on delivery
    [InlineData(DeliveryLocationType.OutsideEU, 3, false, 100, "7:1200", "3")]                    // outside the EU: transfer only
    public async Task Deliveries_follow_weight_size_and_destination(DeliveryLocationType location, decimal weight, bool oversize, decimal price, string deliveries, string paymentsOfLast)
    {
        using var v = new Visitor(shop);
        // The product code includes every parameter, so each row seeds its own product.
        var product = Seed.Product($"D-{location}-{weight}-{oversize}", price, weight, oversize);
        var model = await v.Get<OrderService>().GetOrderModel<OrderModel>("base", "eshop");
        await v.Get<BasketService>().AddToBasketAsync(model.Basket, product.UUID, 1);
        ((CustomOrderModel)model).LocationType = location;
        var service = v.Get<Develope.Shop.Services.OrderDeliveryService>();

        await service.UpdateModelDeliveries(model);

        // Prices are formatted with "0", so there are no decimals in the comparison.
        Assert.Equal(deliveries, string.Join(" ", model.Deliveries.Select(it => $"{it.Id}:{it.Price:0}")));
        Assert.Equal(paymentsOfLast, string.Join(" ", service.GetDeliveryPayments(model, model.Deliveries[^1]).Select(it => it.Id)));
    }

    [Fact]
    public async Task Order_finished_through_the_checkout_is_saved_queued_and_confirmed()
    {
        using var v = new Visitor(shop);
        var product = Seed.Product("O-100", 1000, weight: 2);
        await v.Get<BasketService>().AddToBasketAsync(await v.Get<BasketService>().GetBasketAsync(), product.UUID, 2);
        // The four step components are rendered side by side on the same order model, so a choice
        // made in one is seen by the others.
        var country = v.Bunit.Render<OrderCountry<OrderModel>>();
        var deliveries = v.Bunit.Render<DevOrderDeliveries<OrderModel>>(ps => ps.AddChildContent<GarraRex.Components.CustomTemplates.Order>());
        var personal = v.Bunit.Render<DevOrderPersonalData<OrderModel>>(ps => ps.AddChildContent<GarraRex.Components.CustomTemplates.Order>());
        var recap = v.Bunit.Render<DevOrderRecapilutation<OrderModel>>(ps => ps.AddChildContent<GarraRex.Components.CustomTemplates.Order>());

        country.Find("#radio_CZ").Change(new ChangeEventArgs { Value = "cz" });
        var unloaded = v.Bunit.Render<OrderCountry<OrderModel>>();
        unloaded.Instance.Model = null;                                // an update arriving before its model is loaded
        // The handler must cope with a null model; the check is only that no exception is thrown.
        await unloaded.InvokeAsync(() => unloaded.Instance.HandleAsync(new Develope.Shop.EventBus.OrderUpdateEvent(null)));
        // Delivery 2 and payment 4 are picked through their CSS classes; WaitForElement waits
        // until the country choice has refreshed the offer.
        deliveries.WaitForElement(".delivery-2 input").Change(new ChangeEventArgs());
        deliveries.WaitForElement(".payment-4 input").Change(new ChangeEventArgs());
        personal.WaitForElement(".form-item-email input").Change("guest-o100@example.com");
        foreach (var (field, value) in new[] { ("name", "Jan"), ("surname", "Novák"), ("phone", "+420 777 123 456"), ("street", "Dlouhá 1"), ("city", "Brno"), ("postcode", "60200") })
            personal.Find("#address-" + field).Change(value);
        recap.Find("#conditionagreement").Change(true);
        // The final step saves the order and navigates to the completion page.
        recap.Find(".nextOrderStep").Click();

        recap.WaitForAssertion(() => Assert.Contains("/katalog/objednavka/dokonceni?OrderUUID=", v.Uri));
        // The order's UUID is the text after "OrderUUID=" in the URL.
        var uuid = v.Uri.Split("OrderUUID=")[1];
        var order = v.Get<OrderService>().GetOrder(uuid);
        // 1000 with 21 % VAT is 1210, two pieces give 2420, and 129 is added for the chosen
        // delivery and payment.
        Assert.Equal(("guest-o100@example.com", "Jan Novák", 2, 4, 2420m + 129), (order.Email, order.FullName, order.DeliveryId, order.PaymentId, order.PriceTotal));
        Assert.Equal(("O-100", 2m, 1210m), (order.Items.Single().Code, order.Items.Single().Amount, order.Items.Single().ItemPriceWithVat));
        Assert.Equal(("Dlouhá 1", "CZ"), (order.Address.Street, order.Address.Country));
        // Saving queues exactly one export row of type Order that contains the order number.
        var queued = Assert.Single(Seed.Queued(uuid));
        Assert.Equal((int)ExportType.Order, queued.Type);
        Assert.Contains(order.Number, queued.Data);
        Assert.Empty((await v.Get<BasketService>().GetBasketAsync()).Items);
        // Directory.GetFiles throws if the mail folder was never created.
        Assert.Contains(Directory.GetFiles(Path.Combine(shop.ContentRoot, "App_Data", "mail")), f => File.ReadAllText(f).Contains("guest-o100@example.com"));
    }

    [Fact]
    public async Task Confirmation_of_a_card_order_leads_to_the_gateway_showing_it_unpaid()
    {
        using var v = new Visitor(shop, "/katalog/objednavka/dokonceni");
        var order = await Seed.Order(v, "C-100", (int)Payments.Kartou);

        // OrderConversion loads the order from its OrderUUID parameter.
        var page = v.Bunit.Render<GarraRex.Components.CustomTemplates.OrderConversion>(ps => ps.Add(it => it.OrderUUID, order.UUID));

        Assert.Contains("Objednávka byla zaevidována pod číslem: " + order.Number, page.Markup);
        Assert.Contains("Probíhá přesměrování na platební bránu", page.Markup);
        // The polling waits at most 50 × 100 ms = 5 s; if no redirect happens, the gateway request
        // below fails.
        for (var i = 0; i < 50 && !v.Uri.Contains("/payments/csob/pay/"); i++) await Task.Delay(100);   // it goes there after 2 s
        // The gateway page is fetched over real HTTP using only the path and query of the URL it
        // navigated to.
        var gateway = await shop.CreateClient().GetStringAsync(new Uri(v.Uri).PathAndQuery);
        Assert.Contains(order.Number, gateway);
        Assert.Contains("nezaplaceno", gateway);
        // The gateway visit leaves a PaySystemCode on the order.
        Assert.NotNull(v.Get<OrderService>().GetOrder(order.UUID).PaySystemCode);
    }

    [Fact]
    public async Task Order_state_change_mails_and_queues_the_payment_once()
    {
        using var v = new Visitor(shop);
        var order = await Seed.Order(v, "S-100", (int)Payments.Prevodem);
        var orders = v.Get<OrderService>();
        // The mail count is taken before the change, so only new mails are counted.
        var mails = Directory.GetFiles(Path.Combine(shop.ContentRoot, "App_Data", "mail")).Length;

        await orders.ChangeOrderStateAsync(order, GarraRex.Services.OrderService.OrderState_Paid);
        // Repeating the same state must neither mail nor queue again.
        await orders.ChangeOrderStateAsync(order, GarraRex.Services.OrderService.OrderState_Paid);

        Assert.Equal(GarraRex.Services.OrderService.OrderState_Paid, orders.GetOrder(order.UUID).OrderState);
        Assert.Equal(mails + 1, Directory.GetFiles(Path.Combine(shop.ContentRoot, "App_Data", "mail")).Length);
        var queued = Seed.Queued(order.UUID);
        // Sorting removes the dependence on insertion order: one Order row comes from the save and
        // one Payed row from the change.
        Assert.Equal([(int)ExportType.Order, (int)ExportType.Payed], queued.Select(it => it.Type).Order());
        Assert.Contains(order.Number, queued.Single(it => it.Type == (int)ExportType.Payed).Data);
    }
}
