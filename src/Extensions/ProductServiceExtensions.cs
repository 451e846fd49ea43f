/*
 * Adds lookups to IProductService that find a product by manufacturer part number or GTIN. They
 * query the product repository resolved from the engine container and skip products flagged as
 * deleted.
 */
using Nop.Core.Data;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using System;
using System.Linq;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Extensions
{
    public static class ProductServiceExtensions
    {

        public static Product GetProductByManufacturerPartNumber(this IProductService productService, string manufacturerPartNumber)
        {
            if (string.IsNullOrEmpty(manufacturerPartNumber))
                return null;

            manufacturerPartNumber = manufacturerPartNumber.Trim();

            var repository = EngineContext.Current.Resolve<IRepository<Product>>();

            // Deleted products are excluded. Among the remaining matches, the one with the lowest
            // Id is returned when several share the value.
            return repository.Table
                    .OrderBy(p => p.Id)
                    .Where(p => !p.Deleted && p.ManufacturerPartNumber == manufacturerPartNumber)
                    .FirstOrDefault();
        }

        public static Product GetProductByGtin(this IProductService productService, string gtin)

        {
            if (string.IsNullOrEmpty(gtin))
                return null;

            // Only the argument is trimmed, so " 123 " matches a stored "123", but a stored value
            // with surrounding spaces does not match.
            gtin = gtin.Trim();

            var repository = EngineContext.Current.Resolve<IRepository<Product>>();

            return repository.Table
                    .OrderBy(p => p.Id)
                    .Where(p => !p.Deleted && p.Gtin == gtin)
                    .FirstOrDefault();
        }
    }
}
