/*
 * Shows the logged-in member's profile page. Without a user it shows a login prompt; with one it
 * shows a tab strip with an order history, an editable contact form and a logout entry.
 * OnInitializedAsync loads the user from the membership service and that user's orders from a
 * short-lived database context. It also builds the EditContext over the user and makes sure an
 * Address object exists before the form binds to it. BuildRenderTree reads the state fields
 * selectedTab, expandedOrder and userSaved, and the click handlers change them and re-render.
 * Saving validates through the validator captured from the form, writes address and user, shows a
 * timed notice and exports the data.
 */
using Blazored.FluentValidation;
using Develope.Contents;
using Develope.Helpers;
using Develope.Sites;
using Develope.Shop.Services;
using Develope.Web;
using Develope.Web.Components;
using Develope.Web.Helpers;
using Develope.Web.Models;
using GarraRex.Models.Contents;
using GarraRex.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using OrderDeliveryService = GarraRex.Services.OrderDeliveryService;

namespace GarraRex.Components;

/// <summary>
/// Uses members inherited from FrontComponentBase: site, Label, RawLabelString, LabelWithLink,
/// frontHtmlService, navigationManager and the general RenderField overload that the local
/// RenderField wraps.
/// </summary>
public class MemberProfile : FrontComponentBase
{
    /// <summary>
    /// Used only after a successful save, to export the saved address together with its user.
    /// </summary>
    [Inject] private ExportService exportService { get; set; }
    /// <summary>
    /// Looks up a product URL for each order item row, so the item title can be drawn as a link or
    /// as plain text.
    /// </summary>
    [Inject] private ProductService productService { get; set; }
    /// <summary>
    /// Turns an order's delivery and payment ids into display titles for the current site's full
    /// name.
    /// </summary>
    [Inject] private OrderDeliveryService orderDeliveryService { get; set; }
    /// <summary>
    /// Formats every price on the page in the order's own currency and for the order's own site,
    /// not the site being viewed.
    /// </summary>
    [Inject] private FrontCurrencyService frontCurrencyService { get; set; }

    /// <summary>
    /// Null means nobody is logged in, and then the whole page is the login prompt. When set, it is
    /// also the model of editContext and the object RenderField binds to, so form edits change this
    /// instance directly and saveChanges writes it back.
    /// </summary>
    private CustomMembershipUser user;
    /// <summary>
    /// Stays null when no user is logged in. The render treats null and an empty list the same way
    /// and shows the no-orders label. When loaded, it holds the newest order first.
    /// </summary>
    private List<Develope.Shop.Models.Order>? orders;
    /// <summary>
    /// 0 selects the orders list and 1 the contact form. Any other value draws only the tab strip,
    /// because the switch in BuildRenderTree has no default branch.
    /// </summary>
    private int selectedTab = 0;
    /// <summary>
    /// While true, the saved-changes notice is drawn under the form. saveChanges sets it, and the
    /// delayed task started by that same save clears it.
    /// </summary>
    private bool userSaved;
    /// <summary>
    /// Counts saves. Each delayed hide task keeps the count from its own save and acts only if no
    /// later save has raised it since.
    /// </summary>
    private int userSaves;

    private Develope.Shop.Configs.ProductConfig productConfig;

    /// <summary>
    /// Supplies the logged-in user for a site name in OnInitializedAsync.
    /// </summary>
    [Inject] private Develope.Membership.Services.MembershipService membershipService { get; set; }

    /// <summary>
    /// Built over user only when a user exists. That is also the only case in which the form tab,
    /// which hands it to EditForm, can be drawn.
    /// </summary>
    private EditContext editContext;

    /// <summary>
    /// Filled by the component reference capture inside the form, so it is set only after tab 1 has
    /// rendered once. The save button sits on that same tab, so saveChanges runs only after the
    /// capture.
    /// </summary>
    private FluentValidationValidator fluentValidationValidator;

    /// <summary>
    /// UUID of the single order whose details are drawn. It starts as null, so no order is
    /// expanded, and clicking another order number replaces it, closing the previous one.
    /// </summary>
    private string expandedOrder
        = null;

    /// <summary>
    /// The integer first argument of each builder call is a sequence number that the renderer uses
    /// to match frames between renders. Each one is fixed to its position in this method, so keep
    /// them constant and unique when adding or moving elements. Every OpenElement or OpenComponent
    /// needs its matching Close call in the same branch.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Login prompt: the site name, a label, and a link to the "prihlaseni" page built for the
        // current site.
        if (user == null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddContent(1, site.FullName);
            __builder.AddMarkupContent(2, "\r\n        ");
            __builder.AddContent(3, Label("profile-no-logged", "Pro zobrazení profilu musíte být přihlášeni", "front"));
            __builder.AddMarkupContent(4, "\r\n        ");
            __builder.AddContent(5, LabelWithLink(frontHtmlService.PageUrl("prihlaseni", site, null), "login", "login", "přihlásit", "front"));
            __builder.CloseElement();
        }
        else
        {
            // Tab strip. The first two items get the "selected" class from selectedTab. The third
            // is not a tab: clicking it leaves the page through logout.
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "tabs");
            __builder.OpenElement(8, "ul");
            __builder.OpenElement(9, "li");
            __builder.AddAttribute(10, "class", (selectedTab == 0 ? "selected" : ""));
            __builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => selectTab(0)));
            __builder.AddContent(12, RawLabelString("Objednávky", "front", true));
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\r\n            ");
            __builder.OpenElement(14, "li");
            __builder.AddAttribute(15, "class", (selectedTab == 1 ? "selected" : ""));
            __builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => selectTab(1)));
            __builder.AddContent(17, RawLabelString("Kontaktní údaje", "front", true));
            __builder.CloseElement();
            __builder.AddMarkupContent(18, "\r\n            ");
            __builder.OpenElement(19, "li");
            __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => logout()));
            __builder.AddContent(21, RawLabelString("Odhlásit", "front", true));
            __builder.CloseElement();
            __builder.CloseElement();
            // Draws the body of the chosen tab under the tab strip, inside the same outer div.
            switch (selectedTab)
            {
                case 0:
                    __builder.OpenElement(64, "div");
                    __builder.AddAttribute(65, "class", "orders");
                    // Local copy that shadows the field, so this branch reads the list once.
                    List<global::Develope.Shop.Models.Order> orders = this.orders;
                    // Header row and order rows appear only when at least one order exists.
                    // Otherwise the no-orders label is shown.
                    if (orders != null && orders.Any())
                    {
                        __builder.OpenElement(66, "div");
                        __builder.AddAttribute(67, "class", "seznam-head");
                        __builder.OpenElement(68, "span");
                        __builder.AddContent(69, RawLabelString("Číslo", "front", true));
                        __builder.CloseElement();
                        __builder.OpenElement(70, "span");
                        __builder.AddContent(71, RawLabelString("Datum", "front", true));
                        __builder.CloseElement();
                        __builder.OpenElement(72, "span");
                        __builder.AddContent(73, RawLabelString("Částka", "front", true));
                        __builder.CloseElement();
                        __builder.OpenElement(74, "span");
                        __builder.AddContent(75, RawLabelString("Stav", "front", true));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        // Each order renders a summary line. The detail block under it appears
                        // only for the expanded order.
                        foreach (global::Develope.Shop.Models.Order order in orders)
                        {
                            __builder.OpenElement(76, "div");
                            __builder.AddAttribute(77, "class", "order");
                            __builder.OpenElement(78, "div");
                            __builder.AddAttribute(79, "class", "seznam-line");
                            __builder.OpenElement(80, "span");
                            // Each foreach iteration has its own order variable, so every lambda
                            // expands the order of its own row.
                            __builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => expandOrder(order.UUID)));
                            __builder.AddAttribute(82, "class", "expand-under");
                            __builder.AddContent(83, order.Number);
                            __builder.CloseElement();
                            __builder.OpenElement(84, "span");
                            // Formats the date as a two-digit day and month and a four-digit year,
                            // separated by dots.
                            __builder.AddContent(85, order.Date.Value.ToString("dd.MM.yyyy"));
                            __builder.CloseElement();
                            __builder.AddMarkupContent(86, "\r\n                                    ");
                            __builder.OpenElement(87, "span");
                            // A missing PriceTotal is shown as zero, because GetValueOrDefault
                            // turns null into 0 before formatting.
                            __builder.AddContent(88, frontCurrencyService.FormatFrontPrice(order.PriceTotal.GetValueOrDefault(), order.Currency, order.OrderSite, true, false));
                            __builder.CloseElement();
                            __builder.OpenElement(89, "span");
                            __builder.AddContent(90, order.OrderState);
                            __builder.CloseElement();
                            // Only one order can match, because expandedOrder holds a single UUID.
                            if (expandedOrder == order.UUID)
                            {
                                __builder.OpenElement(91, "div");
                                __builder.AddAttribute(92, "class", "order-details");
                                __builder.OpenElement(93, "div");
                                __builder.AddAttribute(94, "class", "detail-doprava");
                                __builder.AddContent(95, RawLabelString("Doprava:", "front", true));
                                __builder.AddContent(96, " ");
                                // A missing delivery or payment id is passed to the title lookup
                                // as 0. The lookup is keyed by the site being viewed.
                                __builder.AddContent(97, orderDeliveryService.GetDeliveryTitle(order.DeliveryId.GetValueOrDefault(), site.FullName));
                                __builder.AddMarkupContent(98, " <br>\r\n                                                ");
                                __builder.AddContent(99, RawLabelString("Platba:", "front", true));
                                __builder.AddContent(100, "  ");
                                __builder.AddContent(101, orderDeliveryService.GetPaymentTitle(order.PaymentId.GetValueOrDefault(), site.FullName));
                                __builder.AddMarkupContent(102, " <br>");
                                __builder.CloseElement();
                                __builder.AddMarkupContent(103, "\r\n\r\n                                            ");
                                __builder.OpenElement(104, "div");
                                __builder.AddAttribute(105, "class", "order-nad");
                                __builder.AddContent(106, RawLabelString("POLOŽKY OBJEDNÁVKY", "front", true));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(107, "\r\n                                            ");
                                __builder.OpenElement(108, "table");
                                __builder.OpenElement(109, "tr");
                                __builder.OpenElement(110, "th");
                                __builder.AddContent(111, RawLabelString("Artikl", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(112, "th");
                                __builder.AddContent(113, RawLabelString("Název", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(114, "th");
                                __builder.AddContent(115, RawLabelString("Množství", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(116, "th");
                                __builder.AddContent(117, RawLabelString("Cena za ks", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(118, "th");
                                __builder.AddContent(119, RawLabelString("Cena celkem", "front", true));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                // One table row per item. Columns: code, title (linked when a URL
                                // exists), amount, unit price with VAT, line total.
                                foreach (global::Develope.Shop.Models.OrderItem item in order.Items)
                                {
                                    // Looked up per row. An empty URL string means the title is
                                    // drawn without a link.
                                    MarkupString productUrl = productService.GetProductUrl(item.ProductUUID, "base");
                                    __builder.OpenElement(120, "tr");
                                    __builder.OpenElement(121, "td");
                                    __builder.AddContent(122, item.Code);
                                    __builder.CloseElement();
                                    if (string.IsNullOrEmpty(productUrl.ToString()))
                                    {
                                        __builder.OpenElement(123, "td");
                                        __builder.AddContent(124, item.Title);
                                        __builder.CloseElement();
                                    }
                                    else
                                    {
                                        __builder.OpenElement(125, "td");
                                        __builder.OpenElement(126, "a");
                                        __builder.AddAttribute(127, "href", productUrl);
                                        __builder.AddContent(128, item.Title);
                                        __builder.CloseElement();
                                        __builder.CloseElement();
                                    }
                                    __builder.OpenElement(129, "td");
                                    __builder.AddContent(130, item.Amount);
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(131, "\r\n                                                        ");
                                    __builder.OpenElement(132, "td");
                                    // Unit price including VAT, with a missing value shown as
                                    // zero.
                                    __builder.AddContent(133, frontCurrencyService.FormatFrontPrice(item.ItemPriceWithVat.GetValueOrDefault(), order.Currency, order.OrderSite, true, false));
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(134, "\r\n                                                        ");
                                    __builder.OpenElement(135, "td");
                                    // Line total of the item, with a missing value shown as zero.
                                    __builder.AddContent(136, frontCurrencyService.FormatFrontPrice(item.PriceTotal.GetValueOrDefault(), order.Currency, order.OrderSite, true, false));
                                    __builder.CloseElement();
                                    __builder.CloseElement();
                                }
                                __builder.CloseElement();
                                __builder.AddMarkupContent(137, "\r\n\r\n                                            ");
                                __builder.OpenElement(138, "div");
                                __builder.AddAttribute(139, "class", "detail-ceny detail-group");
                                __builder.OpenElement(140, "span");
                                __builder.AddAttribute(141, "class", "det-label");
                                __builder.AddContent(142, RawLabelString("Cena zboží s DPH:", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(143, "span");
                                __builder.AddAttribute(144, "class", "det-hodnota");
                                // Goods total is summed here from the item lines rather than read
                                // from the order. Sum over nullable decimals skips nulls, so lines
                                // of 100, null and 50 give 150. No items give 0.
                                __builder.AddContent(145, frontCurrencyService.FormatFrontPrice(order.Items.Sum(it => it.PriceTotal).GetValueOrDefault(), order.Currency, order.OrderSite, true, false));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(147, "<br>\r\n                                                ");
                                __builder.OpenElement(148, "span");
                                __builder.AddAttribute(149, "class", "det-label");
                                __builder.AddContent(150, RawLabelString("Cena dopravy a platby:", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(151, "span");
                                __builder.AddAttribute(152, "class", "det-hodnota");
                                // Delivery and payment are shown as one combined figure taken from
                                // DeliveryPrice.
                                __builder.AddContent(153, frontCurrencyService.FormatFrontPrice(order.DeliveryPrice.GetValueOrDefault(), order.Currency, order.OrderSite, true, false));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(154, "<br>\r\n                                                ");
                                __builder.OpenElement(155, "span");
                                __builder.AddAttribute(156, "class", "det-label");
                                __builder.OpenElement(157, "strong");
                                __builder.AddContent(158, RawLabelString("Celková cena objednávky:", "front", true));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.OpenElement(159, "span");
                                __builder.AddAttribute(160, "class", "det-hodnota");
                                __builder.OpenElement(161, "strong");
                                // Grand total is the stored order PriceTotal, the same value as in
                                // the summary line, and is not recomputed from the figures above.
                                __builder.AddContent(162, frontCurrencyService.FormatFrontPrice(order.PriceTotal.GetValueOrDefault(), order.Currency, order.OrderSite, true, false));
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.AddMarkupContent(163, "\r\n\r\n                                            ");
                                __builder.OpenElement(164, "div");
                                __builder.AddAttribute(165, "class", "detail-kontakt detail-group");
                                __builder.OpenElement(166, "h2");
                                __builder.AddContent(167, RawLabelString("OSOBNÍ ÚDAJE", "front", true));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(168, "\r\n                                                ");
                                // Personal data comes from the billing Address. The
                                // null-conditional reads draw empty values when the order has no
                                // address.
                                __builder.OpenElement(169, "span");
                                __builder.AddAttribute(170, "class", "det-label");
                                __builder.AddContent(171, RawLabelString("Jméno a příjmení:", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(172, "span");
                                __builder.AddAttribute(173, "class", "det-hodnota");
                                __builder.AddContent(174, order.FullName);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(175, "<br>\r\n                                                ");
                                __builder.OpenElement(176, "span");
                                __builder.AddAttribute(177, "class", "det-label");
                                __builder.AddContent(178, RawLabelString("Telefon:", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(179, "span");
                                __builder.AddAttribute(180, "class", "det-hodnota");
                                __builder.AddContent(181, order.Address?.Phone);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(182, "<br>\r\n                                                ");
                                __builder.OpenElement(183, "span");
                                __builder.AddAttribute(184, "class", "det-label");
                                __builder.AddContent(185, RawLabelString("Ulice a číslo popisné:", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(186, "span");
                                __builder.AddAttribute(187, "class", "det-hodnota");
                                __builder.AddContent(188, order.Address?.Street);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(189, "<br>\r\n                                                ");
                                __builder.OpenElement(190, "span");
                                __builder.AddAttribute(191, "class", "det-label");
                                __builder.AddContent(192, RawLabelString("Město:", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(193, "span");
                                __builder.AddAttribute(194, "class", "det-hodnota");
                                __builder.AddContent(195, order.Address?.City);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(196, "<br>\r\n                                                ");
                                __builder.OpenElement(197, "span");
                                __builder.AddAttribute(198, "class", "det-label");
                                __builder.AddContent(199, RawLabelString("PSČ:", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(200, "span");
                                __builder.AddAttribute(201, "class", "det-hodnota");
                                __builder.AddContent(202, order.Address?.PostCode);
                                __builder.CloseElement();
                                __builder.CloseElement();
                                // The delivery block appears only when a delivery address exists
                                // and is not empty. "?? true" makes a null address count as empty,
                                // which is why the reads below it need no null checks.
                                if (!(order.DeliveryAddress?.IsEmpty ?? true))
                                {
                                    __builder.OpenElement(203, "div");
                                    __builder.AddAttribute(204, "class", "detail-dodaci detail-group");
                                    __builder.OpenElement(205, "h2");
                                    __builder.AddContent(206, RawLabelString("DODACÍ ÚDAJE", "front", true));
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(207, "\r\n                                                    ");
                                    __builder.OpenElement(208, "span");
                                    __builder.AddAttribute(209, "class", "det-label");
                                    __builder.AddContent(210, RawLabelString("Jméno a příjmení:", "front", true));
                                    __builder.CloseElement();
                                    __builder.OpenElement(211, "span");
                                    __builder.AddAttribute(212, "class", "det-hodnota");
                                    __builder.AddContent(213, order.DeliveryAddress.FullName);
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(214, "<br>\r\n                                                    ");
                                    __builder.OpenElement(215, "span");
                                    __builder.AddAttribute(216, "class", "det-label");
                                    __builder.AddContent(217, RawLabelString("Firma:", "front", true));
                                    __builder.CloseElement();
                                    __builder.OpenElement(218, "span");
                                    __builder.AddAttribute(219, "class", "det-hodnota");
                                    __builder.AddContent(220, order.DeliveryAddress.Company);
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(221, "<br>\r\n                                                    ");
                                    __builder.OpenElement(222, "span");
                                    __builder.AddAttribute(223, "class", "det-label");
                                    __builder.AddContent(224, RawLabelString("Telefon:", "front", true));
                                    __builder.CloseElement();
                                    __builder.OpenElement(225, "span");
                                    __builder.AddAttribute(226, "class", "det-hodnota");
                                    __builder.AddContent(227, order.DeliveryAddress.Phone);
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(228, "<br>\r\n                                                    ");
                                    __builder.OpenElement(229, "span");
                                    __builder.AddAttribute(230, "class", "det-label");
                                    __builder.AddContent(231, RawLabelString("Ulice a číslo popisné:", "front", true));
                                    __builder.CloseElement();
                                    __builder.OpenElement(232, "span");
                                    __builder.AddAttribute(233, "class", "det-hodnota");
                                    __builder.AddContent(234, order.DeliveryAddress.Street);
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(235, "<br>\r\n                                                    ");
                                    __builder.OpenElement(236, "span");
                                    __builder.AddAttribute(237, "class", "det-label");
                                    __builder.AddContent(238, RawLabelString("Město:", "front", true));
                                    __builder.CloseElement();
                                    __builder.OpenElement(239, "span");
                                    __builder.AddAttribute(240, "class", "det-hodnota");
                                    __builder.AddContent(241, order.DeliveryAddress.City);
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(242, "<br>\r\n                                                    ");
                                    __builder.OpenElement(243, "span");
                                    __builder.AddAttribute(244, "class", "det-label");
                                    __builder.AddContent(245, RawLabelString("PSČ:", "front", true));
                                    __builder.CloseElement();
                                    __builder.OpenElement(246, "span");
                                    __builder.AddAttribute(247, "class", "det-hodnota");
                                    __builder.AddContent(248, order.DeliveryAddress.PostCode);
                                    __builder.CloseElement();
                                    __builder.CloseElement();
                                }
                                // Clearing div placed between the address blocks and the company
                                // block.
                                __builder.AddMarkupContent(249, "<div class=\"cl\"></div>\r\n\r\n                                            ");
                                __builder.OpenElement(250, "div");
                                // The company block is always drawn, even when every field is
                                // blank. The company name comes from the billing address, while IC
                                // and DIC are read from the order itself.
                                __builder.AddAttribute(251, "class", "detail-firemni detail-group");
                                __builder.OpenElement(252, "h2");
                                __builder.AddContent(253, RawLabelString("FIREMNÍ ÚDAJE", "front", true));
                                __builder.CloseElement();
                                __builder.AddMarkupContent(254, "\r\n                                                ");
                                __builder.OpenElement(255, "span");
                                __builder.AddAttribute(256, "class", "det-label");
                                __builder.AddContent(257, RawLabelString("Firma:", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(258, "span");
                                __builder.AddAttribute(259, "class", "det-hodnota");
                                __builder.AddContent(260, order.Address?.Company);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(261, "<br>\r\n                                                ");
                                __builder.OpenElement(262, "span");
                                __builder.AddAttribute(263, "class", "det-label");
                                __builder.AddContent(264, RawLabelString("IČ:", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(265, "span");
                                __builder.AddAttribute(266, "class", "det-hodnota");
                                __builder.AddContent(267, order.IC);
                                __builder.CloseElement();
                                __builder.AddMarkupContent(268, "<br>\r\n                                                ");
                                __builder.OpenElement(269, "span");
                                __builder.AddAttribute(270, "class", "det-label");
                                __builder.AddContent(271, RawLabelString("DIČ:", "front", true));
                                __builder.CloseElement();
                                __builder.OpenElement(272, "span");
                                __builder.AddAttribute(273, "class", "det-hodnota");
                                __builder.AddContent(274, order.DIC);
                                __builder.CloseElement();
                                __builder.CloseElement();
                                __builder.AddMarkupContent(275, "\r\n\r\n                                            ");
                                __builder.OpenElement(276, "button");
                                __builder.AddAttribute(277, "class", "collapse-order");
                                // Replaces expandedOrder with an empty string, so this order's
                                // UUID no longer matches and its details close.
                                __builder.AddAttribute(278, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => expandOrder("")));
                                __builder.AddContent(279, RawLabelString("ZAVŘÍT DETAIL", "front", true));
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                    }
                    else
                    {
                        // Shown both when orders is null and when the list is empty.
                        __builder.OpenElement(280, "div");
                        __builder.AddContent(281, Label("profile-no-orders", "Žádné objednávky nabyly nalezeny", "front"));
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    break;
                case 1:
                    // Contact form tab. Fields edit user in place through editContext, and nothing
                    // is stored until the save button is clicked.
                    __builder.OpenElement(22, "div");
                    __builder.AddAttribute(23, "class", "member-data");
                    __builder.OpenComponent<EditForm>(24);
                    __builder.AddAttribute(25, "EditContext", editContext);
                    __builder.AddAttribute(26, "ChildContent", (RenderFragment<EditContext>)((context) => (__builder2) =>
                    {
                        __builder2.OpenComponent<FluentValidationValidator>(27);
                        // Turns off assembly scanning in Blazored.FluentValidation, so the
                        // validator for the model is resolved from dependency injection instead.
                        __builder2.AddAttribute(28, "DisableAssemblyScanning", true);
                        // Stores the validator instance so saveChanges can call Validate on it
                        // from outside the form.
                        __builder2.AddComponentReferenceCapture(29, value => { fluentValidationValidator = (global::Blazored.FluentValidation.FluentValidationValidator)value; });
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(30, "\r\n                        ");
                        // Lists the messages produced when saveChanges validates the form.
                        __builder2.OpenComponent<ValidationSummary>(31);
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(32, "\r\n\r\n\r\n                        ");
                        // Each field goes through the local RenderField overload, which binds to
                        // user. Every field uses the "address-" prefix, including IC and DIC.
                        __builder2.AddContent(33, RenderField(m => m.Address.Name, "Jméno:", "name", "address-"));
                        __builder2.AddMarkupContent(34, "\r\n                        ");
                        // Surname, phone, street, city, postcode and company all live on
                        // user.Address. OnInitializedAsync creates that object when it is missing,
                        // so these bindings always have a target.
                        __builder2.AddContent(35, RenderField(m => m.Address.Surname, "Příjmení:", "surname", "address-"));
                        __builder2.AddMarkupContent(36, "\r\n                        ");
                        __builder2.AddContent(37, RenderField(m => m.Address.Phone, "Telefon:", "phone", "address-"));
                        __builder2.AddMarkupContent(38, "\r\n                        ");
                        __builder2.AddContent(39, RenderField(m => m.Address.Street, "Ulice a číslo popisné:", "street", "address-"));
                        __builder2.AddMarkupContent(40, "\r\n                        ");
                        __builder2.AddContent(41, RenderField(m => m.Address.City, "Město:", "city", "address-"));
                        __builder2.AddMarkupContent(42, "\r\n                        ");
                        __builder2.AddContent(43, RenderField(m => m.Address.PostCode, "PSČ:", "postcode", "address-"));
                        __builder2.AddMarkupContent(44, "\r\n\r\n                        ");
                        __builder2.AddContent(45, RenderField(m => m.Address.Company, "Firma:", "company", "address-"));
                        __builder2.AddMarkupContent(46, "\r\n                        ");
                        // IC and DIC are properties of the user itself, not of its Address,
                        // although they share the same prefix.
                        __builder2.AddContent(47, RenderField(m => m.IC, "IČ:", "ic", "address-"));
                        __builder2.AddMarkupContent(48, "\r\n                        ");
                        __builder2.AddContent(49, RenderField(m => m.DIC, "DIČ:", "dic", "address-"));
                    }));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(50, "\r\n\r\n                    ");
                    __builder.OpenElement(51, "button");
                    __builder.AddAttribute(52, "class", "save");
                    // Save lives outside the EditForm and runs as a plain click; it validates the
                    // form itself.
                    __builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, saveChanges));
                    __builder.AddContent(54, RawLabelString("Uložit změny", "front", true));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(55, "                    \r\n                    ");
                    __builder.OpenElement(56, "button");
                    __builder.AddAttribute(57, "class", "changepass");
                    // Leaves the component by a full page load, so unsaved form edits are not
                    // kept.
                    __builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => changePassword()));
                    __builder.AddContent(59, RawLabelString("Změna hesla", "front", true));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(60, "\r\n                    <div class=\"cl\"></div>");
                    // The notice stays until the delayed task started by the latest save sets
                    // userSaved back to false, about 5.1 seconds later.
                    if (userSaved)
                    {
                        __builder.OpenElement(61, "div");
                        __builder.AddAttribute(62, "class", "user-saved hide-transition-5s");
                        __builder.AddContent(63, Label("profile-saved", "Změny byly v pořádku uloženy", "front"));
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    break;
            }
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Runs once when the component starts. It sets user, orders, editContext and the default
    /// address that the render and the save depend on.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // site and the other inherited members are read only after the base initialization has
        // finished.
        await base.OnInitializedAsync();

        // A null site falls back to the "base" site name. The explicit cast throws
        // InvalidCastException if the service returns a non-null object that is not a
        // CustomMembershipUser.
        user = (CustomMembershipUser)membershipService.GetLoggedUser(site?.FullName ?? "base");

        if (user != null)
        {
            // The context is disposed when this block ends. The Include and ThenInclude calls load
            // addresses, items and their products eagerly, so the render never needs the context
            // again.
            using (var dbContext = RepositoryDbContext.Create("base"))
            {
                // Only the logged-in member's orders are loaded, sorted by Date from newest to
                // oldest.
                orders = dbContext.Set<global::Develope.Shop.Models.Order>()
                    .Include(it => it.Address).Include(it => it.DeliveryAddress)
                    .Include(it => it.Items).ThenInclude(it => it.Product)
                    .Where(it => it.MemberUUID == user.UUID)
                    .OrderByDescending(it => it.Date).ToList();
            }

            // The EditContext keeps a reference to user, so the Address assigned just below is the
            // one the form edits.
            editContext = new EditContext(user);

            // A user without an address gets a new, unsaved Address in the "base" repository. Its
            // ParentUUID is the user's UUID. Its folder is the result of
            // StringHelper.IsNullOrEmpty on the user's folder with "Membership~Users" as the
            // fallback, followed by "~Addresses". If that helper yields "Membership~Users", the
            // folder becomes "Membership~Users~Addresses". The address is written to the database
            // only when saveChanges runs.
            if (user.Address == null)
            {
                user.Address = new global::Develope.Shop.Models.Address()
                {
                    Repository = "base",
                    FolderName = StringHelper.IsNullOrEmpty(user.FolderName, "Membership~Users", true) + "~Addresses",
                    ParentUUID = user.UUID,
                };
            }
        }

        productConfig = new Develope.Shop.Configs.ProductConfig { SiteName = site?.FullName ?? "base", ModuleKey = "katalog" }.AsActual();
    }

    /// <summary>
    /// The new tab is drawn on the next render. expandedOrder and any unsaved form edits stay as
    /// they are across tab switches.
    /// </summary>
    protected void selectTab(int tab)
    {
        selectedTab = tab;
        StateHasChanged();
    }

    /// <summary>
    /// Any string is accepted. Only an order whose UUID equals it is drawn expanded, so at most one
    /// order is open at a time.
    /// </summary>
    protected void expandOrder(string uuid)
    {
        expandedOrder = uuid;
        StateHasChanged();
    }

    /// <summary>
    /// Saves the address first, then the user, in one SaveChanges call. After that it shows the
    /// confirmation and exports the saved data. If user is null or the form is not valid (its
    /// messages are then shown), the method saves nothing.
    /// </summary>
    protected void saveChanges(MouseEventArgs e)
    {
        // && stops early, so Validate is never called when user is null. A failed validation
        // leaves its messages in the ValidationSummary and skips everything below.
        if (user != null && fluentValidationValidator.Validate())
        {
            // Uses the user's own repository, or "base" when it has none.
            using (var dbContext = RepositoryDbContext.Create(user.Repository ?? "base"))
            {
                dbContext.Save(user.Address);
                dbContext.Save(user);

                // A single SaveChanges writes both entities. If it throws, the lines below do not
                // run, so neither the notice nor the export happens.
                dbContext.SaveChanges();
            }

            userSaved = true;
            // Example: the first save makes userSaves 1 and its task keeps 1. A second save two
            // seconds later makes it 2. When the first task wakes, 1 does not equal 2 and it does
            // nothing. The second task hides the notice about 5.1 seconds after the second save.
            var save = ++userSaves;
            StateHasChanged();
            // Not awaited, so the handler returns at once and the notice renders while the delay
            // runs in the background.
            Task.Run(async () => {
                await Task.Delay(5100);
                // InvokeAsync is needed because this code runs on a pool thread. The flag and
                // StateHasChanged belong to the renderer's context. Only the last save's timer
                // hides the notice, so a second save shows it for the full time again.
                await InvokeAsync(() =>
                {
                    if (save == userSaves)
                    {
                        userSaved = false;
                        StateHasChanged();
                    }
                });
            });

            // Runs synchronously in the click handler, after the database save and after the hide
            // task has been scheduled.
            exportService.ExportAddress(user.Address, user);
        }
    }

    /// <summary>
    /// Fixes the model to user for every field of the contact form. The remaining arguments are
    /// passed on unchanged to the base RenderField.
    /// </summary>
    public virtual RenderFragment RenderField(System.Linq.Expressions.Expression<Func<CustomMembershipUser, object>> property, string title, string name = "", string prefix = "", FieldEditorType editorType = default, bool usePlaceholder = false)
    {
        return base.RenderField(user, property, title, name, prefix, editorType, usePlaceholder);
    }

    /// <summary>
    /// Forced full page load to the logout address, which is given "/" as the redirect target.
    /// </summary>
    private void logout()
    {
        navigationManager.NavigateTo("/member/logout?redirect=/", true);
    }

    /// <summary>
    /// Builds the change-password page URL for the current site and navigates there with a forced
    /// full page load.
    /// </summary>
    private void changePassword()
    {
        string url = PageHelper.GetPageUrl(new Page(site, "membership/changepassword"), site);
        navigationManager.NavigateTo(url, true);
    }
}
