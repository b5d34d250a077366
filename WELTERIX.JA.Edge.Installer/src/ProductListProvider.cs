/*
 * Provides the product list behind IProductListProvider in two ways. ProductListProvider always
 * holds the same four values. ProductListProvider2 adds each value only when its own flag is true.
 */
using System.Collections.Generic;
using WELTERIX.JA.Common.Enums;
using WELTERIX.JA.Edge.Installer.Definitions;

namespace WELTERIX.JA.Edge.Installer
{
    public class ProductListProvider : IProductListProvider
    {
        public ProductListProvider()
        {
            // The list is built once in the constructor with Updater first, and the getter-only
            // property always returns this same list instance.
            Products = new List<ProductType_Values> { ProductType_Values.Updater, ProductType_Values.Edge, ProductType_Values.EdgeUi, ProductType_Values.EdgeWriter };
        }
        public List<ProductType_Values> Products { get; }
    }

    public class ProductListProvider2 : IProductListProvider
    {
        public ProductListProvider2(bool installEdge, bool installEdgeWriter, bool installEdgeUi, bool installUpdater)
        {
            // Values are added in the order Edge, EdgeWriter, EdgeUi, Updater. If every flag is
            // false, the list is empty rather than null.
            Products = new List<ProductType_Values>();
            if (installEdge)
            {
                Products.Add(ProductType_Values.Edge);
            }
            if (installEdgeWriter)
            {
                Products.Add(ProductType_Values.EdgeWriter);
            }
            if (installEdgeUi)
            {
                Products.Add(ProductType_Values.EdgeUi);
            }
            if (installUpdater)
            {
                Products.Add(ProductType_Values.Updater);
            }
        }
        public List<ProductType_Values> Products { get; }
    }
}
