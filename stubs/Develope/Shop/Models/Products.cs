// Stand-in for the Develope shop framework: the catalogue contents (product, variant, customer price, related product) and the product list model.
using System.Collections.Generic;
using Develope.Contents;

namespace Develope.Shop.Models
{
    public class Product : ContentBase
    {
        public Product() : base("Product") { Repository = "base"; }

        public string Title { get; set; }
        public string Code { get; set; }
        public string CodeEan { get; set; }
        public string ShortText { get; set; }
        public string Text { get; set; }
        public string Image { get; set; }
        public decimal? Price { get; set; }
        public decimal? PriceWithVat { get; set; }
        /// <summary>VAT as a fraction (0.21).</summary>
        public decimal? VatRate { get; set; }
        public decimal? Amount { get; set; }
        public bool Published { get; set; } = true;
        public int? Availability { get; set; }
        public int? Sequence { get; set; }
        public string ProductAction { get; set; }
        public string TreeUUID { get; set; }

        [ForeignKey("TreeUUID")]
        public Develope.WebModules.Models.Tree Tree { get; set; }

        [ForeignKey("ProductUUID", IsSingle = false)]
        public List<ProductVariant> Variants { get; set; }

        [ForeignKey("ProductUUID", IsSingle = false)]
        public List<RelatedProduct> RelatedProducts { get; set; }
    }

    public class ProductVariant : ContentBase
    {
        public ProductVariant() : base("ProductVariant") { Repository = "base"; }

        public string ProductUUID { get; set; }
        public string Title { get; set; }
        public string Code { get; set; }
        public string CodeEan { get; set; }
        public string Image { get; set; }
        public decimal? Price { get; set; }
        public decimal? PriceWithVat { get; set; }
        public decimal? Amount { get; set; }
        public bool Published { get; set; } = true;
        public int? Availability { get; set; }
        public int? Sequence { get; set; }
    }

    /// <summary>A customer's own price of a product or variant.</summary>
    public class ProductPrice : ContentBase
    {
        public ProductPrice() : base("ProductPrice") { Repository = "base"; }

        public string ProductUUID { get; set; }
        public string VariantUUID { get; set; }
        public string MemberUUID { get; set; }
        public decimal? Price { get; set; }
        public decimal? PriceWithVat { get; set; }
    }

    public class RelatedProduct : ContentBase
    {
        public RelatedProduct() : base("RelatedProduct") { Repository = "base"; }

        public string ProductUUID { get; set; }
        public string RelatedProductUUID { get; set; }
        public string Title { get; set; }

        [ForeignKey("RelatedProductUUID")]
        public Product Related { get; set; }
    }

    /// <summary>What the product list and detail render: the page of products or the current one.</summary>
    public class ProductModel
    {
        public PagedList<Product> Items { get; set; }
        public Product Current { get; set; }
        public bool IsDetail { get; set; }
    }
}
