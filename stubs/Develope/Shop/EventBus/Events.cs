// Stand-in for the Develope shop framework: the shop's events on the scoped event bus (basket changed, item added, order updated).
using Develope.Shop.Models;

namespace Develope.Shop.EventBus
{
    public class BasketChangedEvent
    {
        public BasketChangedEvent(Basket basket) { Basket = basket; }
        public Basket Basket { get; }
    }

    /// <summary>An amount of a product was put in the basket (the header box shows it in its popup).</summary>
    public class BasketItemAddedEvent
    {
        public Basket Basket { get; set; }
        public BasketItem Item { get; set; }
        public Product Product { get; set; }
        public ProductVariant ProductVariant { get; set; }
        public decimal Amount { get; set; }
    }

    /// <summary>The visitor's order model changed (stored); the order components reload it.</summary>
    public class OrderUpdateEvent
    {
        public OrderUpdateEvent(IOrderModel model) { Model = model; }
        public IOrderModel Model { get; }
    }
}
