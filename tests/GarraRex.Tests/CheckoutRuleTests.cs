/*
 * Checks the checkout rules through the program's own services, resolved in a Visitor scope. It
 * covers the order model validator's messages for a valid model with single fields spoiled, the
 * export item code for pairs of delivery and payment along with its refusals, and how
 * OrderService.UpdateAddress fills or overwrites an address. filled builds a model that passes
 * validation, so each case changes only the fields under test. errors returns the messages in the
 * validator's order.
 */
using Develope.Helpers;
using Develope.Shop.Models;
using Develope.Sites;
using FluentValidation;
using GarraRex.Models;
using GarraRex.Services;

namespace GarraRex.Tests;

/// <summary>The checkout's rules: the personal data validation, the ABF codes of deliveries and payments, the member's address.</summary>
[Collection("shop")]
public class CheckoutRuleTests(ShopFactory shop)
{
    /// <summary>
    /// Email is already validated and conditions are agreed, so the baseline model produces no
    /// errors. The phone format "+420 (123) 456 789" is accepted.
    /// </summary>
    private static CustomOrderModel filled(string site = "base") => new()
    {
        SiteName = site, Email = "rules@example.com", EmailValidated = true, ConditionAgreement = true,
        Address = new Address { Name = "Jan", Surname = "Malý", Street = "Nová 1", City = "Brno", PostCode = "60200", Phone = "+420 (123) 456 789" },
        DeliveryAddress = new Address(),
    };

    /// <summary>
    /// A fresh Visitor scope is used for each call. The model is validated as IOrderModel by the
    /// shared OrderModelValidator.
    /// </summary>
    private string[] errors(CustomOrderModel model)
    {
        using var v = new Visitor(shop);
        return v.Get<Develope.Shop.Services.OrderModelValidator>().Validate(new ValidationContext<IOrderModel>(model)).Errors.Select(it => it.ErrorMessage).ToArray();
    }

    [Fact]
    public void Validation_checks_email_company_delivery_address_and_phone_in_the_sites_language()
    {
        // The label is keyed by the classname form of the Czech message for site base~en. It is
        // saved to the database and stays there for later tests.
        new Label("base~en", StringHelper.FormatAsClassname("Název firmy je povinný údaj"), "Company name is required").Save();
        Assert.Empty(errors(filled()));

        var company = filled("base~en");
        (company.UseCompanyInfo, company.IC, company.DIC) = (true, "12A", "1234");
        // Only the company message is translated; the IČ and DIČ messages stay Czech because no
        // label was saved for them. The expected order is the validator's rule order.
        Assert.Equal(["Company name is required", "Chybný formát IČ", "Chybný formát DIČ"], errors(company));

        var delivery = filled();
        (delivery.UseDeliveryAddress, delivery.DeliveryAddress.Street, delivery.DeliveryAddress.Phone) = (true, "Jiná 5", "777-123");
        // With the delivery address turned on and only its street filled, city and postcode are
        // required, and "777-123" fails the phone format.
        Assert.Equal(["Město pro dodací adresu je povinný údaj", "PSČ pro dodací adresu je povinný údaj", "Chybný formát telefonního čísla"], errors(delivery));

        var phone = filled();
        (phone.Address.Phone, phone.Email) = ("tel. 777", null);
        // A null email and "tel. 777" each give one message.
        Assert.Equal(["E-mail je povinný údaj", "Chybný formát telefonního čísla"], errors(phone));

        var membersEmail = filled();
        membersEmail.EmailValidated = false;                        // the personal data step found a member's e-mail
        // Only the registered-member message appears, because every other field is valid.
        Assert.Equal(["Pro tento e-mail již evidujeme registrovaného uživatele, přihlaste se."], errors(membersEmail));
    }

    [Theory]
    [InlineData(Deliveries.Osobni_odber, Payments.Hotove, "700000000001")]
    [InlineData(Deliveries.Ceska_posta_nadrozmer, Payments.Dobirkou, "700000000007")]
    [InlineData(Deliveries.Ceska_posta, Payments.Kartou, "700000000004")]
    [InlineData(Deliveries.Ceska_posta_na_postu, Payments.Dobirkou, "700000000006")]
    [InlineData(Deliveries.Ceska_posta_na_postu_nadrozmer, Payments.Prevodem, "700000000003")]
    [InlineData(Deliveries.PPL, Payments.Dobirkou, "700000000009")]
    [InlineData(Deliveries.PPL, Payments.Prevodem, "700000000008")]
    [InlineData(Deliveries.Mimo_EU, Payments.Prevodem, "700000000020")]
    public void Export_item_code_of_a_delivery_and_payment(Deliveries delivery, Payments payment, string code)
    {
        using var v = new Visitor(shop);
        // Each pair of delivery and payment maps to one export code, listed in the InlineData
        // rows.
        Assert.Equal(code, v.Get<GarraRex.Services.OrderDeliveryService>().GetExportItemCode((int)delivery, (int)payment));
    }

    [Theory]
    [InlineData(2, 1, "neplatná kombinace dopravy: 2 'Česká pošta'")]
    [InlineData(5, 1, "neplatná kombinace dopravy: 5 'Česká pošta na poštu'")]
    [InlineData(4, 1, "neplatná kombinace dopravy: 4 'PPL'")]
    [InlineData(4, 9, "Neznámý kód platby: 9")]
    [InlineData(8, 3, "Neznámý kód dopravy: 8")]
    public void Export_item_code_refuses_cash_by_post_and_unknown_ids(int delivery, int payment, string message)
    {
        using var v = new Visitor(shop);
        // Assert.Throws requires exactly Exception, not a derived type.
        var ex = Assert.Throws<Exception>(() => v.Get<GarraRex.Services.OrderDeliveryService>().GetExportItemCode(delivery, payment));
        // Only the start of the message is compared; the text may continue after it.
        Assert.StartsWith(message, ex.Message);
    }

    [Fact]
    public void UpdateAddress_fills_only_empty_fields_or_overwrites_with_given_ones()
    {
        using var v = new Visitor(shop);
        var orders = v.Get<GarraRex.Services.OrderService>();
        // The member supplies Name and Surname where the target address has none.
        var member = new GarraRex.Models.Contents.CustomMembershipUser { FirstName = "Petr", Surname = "Člen" };
        var src = new Address { Street = "Nová 1", City = "Brno", Phone = "111" };

        var kept = new Address { Street = "Stará 9", Country = "CZ" };
        // In the default mode only empty fields are filled: Street and Country are kept, City and
        // Phone come from src, and the names come from the member.
        orders.UpdateAddress(src, kept, member);
        Assert.Equal(("Stará 9", "Brno", "111", "CZ", "Petr", "Člen"), (kept.Street, kept.City, kept.Phone, kept.Country, kept.Name, kept.Surname));

        var overwritten = new Address { Street = "Stará 9", PostCode = "11000", Name = "Eva" };
        // With false, src's fields overwrite the target's (Street becomes "Nová 1"). Fields that
        // src leaves empty keep their values (PostCode, Name), and Surname stays null because no
        // member is given.
        orders.UpdateAddress(src, overwritten, null, false);
        Assert.Equal(("Nová 1", "Brno", "11000", "Eva", null), (overwritten.Street, overwritten.City, overwritten.PostCode, overwritten.Name, overwritten.Surname));
    }
}
