/*
 * Describes the catalogue tree as Json.NET reads it from the server. Each response holds
 * categories, each category holds subcategories, each subcategory holds products, and each product
 * can hold child categories of child items. LoadCatalogData deserializes a list of these
 * responses, one per service, into CatalogDataStore. No property has a JSON attribute, so each
 * property is filled from the field of the same name, ignoring case. A field that is absent keeps
 * the property's default: null for lists, 0 for numbers, false for bools.
 */
using System.Collections.Generic;

namespace TELVETO.DTO.Response
{
    /// <summary>
    /// Catalogue of one service (ServiceType = Service.Id) of a location
    /// </summary>
    public class ProductCatalogResponse
    {
        public int ServiceType { get; set; }

        /// <summary>
        /// A list of categories, despite the singular name.
        /// </summary>
        public List<CatalogCategory> Category { get; set; }
    }

    public class CatalogCategory
    {
        public int CategoryId { get; set; }

        public string CategoryName { get; set; }

        public List<CategoryAvailability> CategoryAvailability { get; set; }

        public List<CatalogSubCategory> SubCategory { get; set; }
    }

    public class CategoryAvailability
    {
        public string AO { get; set; }

        public int AT { get; set; }

        public long ID { get; set; }

        public string VF { get; set; }

        public string VT { get; set; }
    }

    public class CatalogSubCategory
    {
        public int SubCategoryId { get; set; }

        public string SubCategoryName { get; set; }

        /// <summary>
        /// An array here, while the other collections in this tree are Lists.
        /// </summary>
        public Product[] Products { get; set; }
    }

    public class Product
    {
        public int PLId { get; set; }

        public int PId { get; set; }

        public long PPId { get; set; }

        public string Name { get; set; }

        public decimal BP { get; set; }

        public int ImgVer { get; set; }

        public string Desc { get; set; }

        public bool IStk { get; set; }

        public bool PrepTime { get; set; }

        public List<ProductAvailability> PA { get; set; }

        /// <summary>
        /// Child categories of this product. Each one groups ChildProductItem entries.
        /// </summary>
        public List<ChildProductCategory> CProds { get; set; }
    }

    public class ProductAvailability
    {
        public int AT { get; set; }

        public string AO { get; set; }

        public string VF { get; set; }

        public string VT { get; set; }

        public decimal AP { get; set; }

        public long? ID { get; set; }
    }

    public class ChildProductCategory
    {
        public int CCId { get; set; }

        public string CCName { get; set; }

        public List<ChildProductItem> Items { get; set; }
    }

    public class ChildProductItem
    {
        public string CName { get; set; }

        public int CPId { get; set; }

        public int CPLId { get; set; }

        public long CPPId { get; set; }

        public decimal CBP { get; set; }
    }
}
