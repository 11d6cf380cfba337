/*
 * Shows the thank-you page for the order matching the OrderUUID parameter and, for card orders,
 * starts an online card payment and sends the browser to the payment gateway. OnInitializedAsync
 * loads the order with its items, marks the lookup as done and then calls checkPayment.
 * BuildRenderTree reads the order, payUrl and payError fields that those steps fill in.
 * checkPayment gets the csob service from the payment service, registers the order there when it
 * has no PaySystemCode yet, fetches the pay URL and schedules a full-page navigation to it. A
 * failure in that step is shown as an error with a retry button that runs checkPayment again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Develope.BlazorAdmin.Components.Front;
using Develope.Contents;
using Develope.Shop.Models;
using Develope.Shop.Services;
using Develope.Web.Components;
using Develope.Web.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;

namespace GarraRex.Components.CustomTemplates
{
    public class OrderConversion : FrontComponentBase
    {
        [Parameter]
        public string OrderUUID { get; set; }

        [Inject]
        private FrontRequestInfoService frontInfoService { get; set; }

        [Inject]
        private NavigationManager navManager { get; set; }

        [Inject]
        private PaymentService paymentService { get; set; }

        private Develope.Shop.Models.Order order;

        private string payUrl;        

        /// <summary>
        /// Set after the database query even when no order matched, so the page can tell "still
        /// loading" from "not found".
        /// </summary>
        private bool orderLookedUp;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders only a not-found notice when no order matched the UUID, and nothing while
            // the order is still being looked up, so no later step touches a null order.
            if (order == null)
            {
                if (orderLookedUp)
                    builder.AddMarkupContent(0, "<div>Objednávka nebyla nalezena.</div>");
                return;
            }

            // Sequence numbers are fixed literals for each source position, which Blazor's diff
            // uses to match frames between renders.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "order-conversions");

            builder.OpenElement(3, "h1");
            builder.AddContent(4, ProjectHelper.RawLabelString(site, "Děkujeme za Vaši objednávku."));
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n        ");

            builder.OpenElement(6, "p");
            builder.AddContent(7, ProjectHelper.RawLabelString(site, "Objednávka byla zaevidována pod číslem:"));
            builder.AddContent(8, " ");
            builder.AddContent(9, order.Number);
            builder.AddContent(10, ".");
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n\r\n        ");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "dokonceni-txt");
            builder.OpenComponent<DevHtmlBlock>(14);
            builder.AddAttribute(15, "Name", "dokonceni-obj");
            builder.CloseComponent();
            builder.CloseElement();

            // Only card orders (Payments.Kartou, id 4) show gateway status; other payment methods
            // get only the static text.
            if (order.PaymentId == (int)GarraRex.Services.Payments.Kartou)
            {
                if (!string.IsNullOrWhiteSpace(payUrl))
                {
                    builder.OpenComponent<DevLabel>(16);
                    builder.AddAttribute(17, "Name", "PaymentRedirect");
                    builder.AddAttribute(18, "Category", "front");
                    builder.AddAttribute(19, "Value", "Probíhá přesměrování na platební bránu. Vyčkejte, případně klikněte <a href='{url}'>zde.</a>");
                    builder.AddAttribute(20, "FormatingParameters", new { url = payUrl });
                    builder.CloseComponent();
                }

                if (!string.IsNullOrEmpty(payError))
                {
                    builder.OpenComponent<DevLabel>(21);
                    builder.AddAttribute(22, "Name", "PaymentError");
                    builder.AddAttribute(23, "Category", "front");
                    builder.AddAttribute(24, "Value", "Došlo k chybě platební brány: '{msg}'");
                    builder.AddAttribute(25, "FormatingParameters", new { msg = payError });
                    builder.CloseComponent();
                    builder.AddMarkupContent(26, "\r\n                ");

                    builder.OpenElement(27, "button");
                    // The retry button reruns the whole payment step, which clears payError first,
                    // so the old message disappears once a retry succeeds.
                    builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => checkPayment()));
                    builder.OpenComponent<DevLabel>(29);
                    builder.AddAttribute(30, "Name", "PaymentRetry");
                    builder.AddAttribute(31, "Category", "front");
                    builder.AddAttribute(32, "Value", "Znovu zaplatit");
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }

            builder.OpenElement(33, "a");
            builder.AddAttribute(34, "href", "/");
            builder.AddContent(35, ProjectHelper.RawLabelString(site, "Zpět na hlavní stránku"));
            builder.CloseElement();

            builder.CloseElement();

            // Emits an inline script that registers an 'order-conversions' handler with the page's
            // app.load and logs the order number; the number goes through AddContent, so it is
            // HTML-encoded inside the script text.
            builder.OpenElement(36, "script");
            builder.AddMarkupContent(37, "\r\n        app.load('order-conversions', function () {\r\n\r\n            console.log('Conversions for order number ");
            builder.AddContent(38, order.Number);
            builder.AddMarkupContent(39, " has started');\r\n            // conversions, payments, ...\r\n\r\n        });\r\n    ");
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            await frontInfoService.GetStateAsync(10000,true);

            using (var db = RepositoryDbContext.Create("base"))
            {
                // Items are loaded eagerly here because the context is disposed right after this
                // query; FirstOrDefault leaves order null when no UUID matches, which
                // BuildRenderTree reports as not found.
                order = db.Set<Develope.Shop.Models.Order>().Include(it => it.Items).Where(it => it.UUID == OrderUUID).FirstOrDefault();
            }
            orderLookedUp = true;

            // Runs after orderLookedUp is set; checkPayment does nothing beyond clearing payError
            // when order is null or not paid by card.
            await checkPayment();
        }

        private async Task checkPayment()
        {
            // Cleared on every call, including retries, so a message left by an earlier failure
            // does not persist.
            payError = "";

            try
            {
                if (order != null && order.PaymentId == (int)GarraRex.Services.Payments.Kartou)
                {
                    // The cast assumes the service under key "csob" is the CSOB implementation;
                    // any other type throws InvalidCastException, which the catch below turns into
                    // payError.
                    var csob = (Develope.Payments.CSOB.CSOBPaymentService)paymentService.GetKeyService("csob");
                    csob.OrderText = ProjectHelper.RawLabelString(site, "Objednávka na eshop.example").ToString();

                    // NewOrder runs only while PaySystemCode is empty; an order that already has
                    // one goes straight to GetPayUrl.
                    if (string.IsNullOrEmpty(order.PaySystemCode))
                    {
                        await csob.NewOrder(order, true);
                    }

                    payUrl = await csob.GetPayUrl(order);

                    // Rerenders now so the redirect notice with its link appears before the
                    // delayed navigation.
                    await InvokeAsync(StateHasChanged);

                    if (!string.IsNullOrWhiteSpace(payUrl))
                    {

                        // Not awaited, so checkPayment returns at once and the notice stays
                        // visible during the delay; forceLoad true makes NavigateTo do a full
                        // browser load of the gateway URL.
                        _ = Task.Run(async () =>
                        {
                            await Task.Delay(2000);
                            navManager.NavigateTo(payUrl, true);
                        });// Vlastní přesměrování v prohlížeči po 2s
                    }

                }
            }
            catch (Exception ex)
            {
                // The prefixed message becomes the text shown in the PaymentError label, and
                // StateHasChanged through InvokeAsync shows it together with the retry button.
                payError = "Chyba platby: " + ex.Message;
                await InvokeAsync(StateHasChanged);
            }
        }


        private string payError;

    }
}
