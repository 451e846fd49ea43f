/*
 * Adds lookups to IProductAttributeService that find an attribute combination by manufacturer part
 * number or GTIN. Each call resolves the combination repository from the engine container instead
 * of going through the service instance.
 */
using Nop.Core.Data;
using Nop.Core.Domain.Catalog;
using Nop.Core.Infrastructure;
using Nop.Services.Catalog;
using System;
using System.Linq;

namespace MelveVo.Plugin.Misc.ManoManoConnector.Extensions
{
    public static class ProductAttributeServiceExtensions
    {
        public static ProductAttributeCombination GetProductAttributeCombinationByManufacturerPartNumber(
            this IProductAttributeService productAttributeService,
            string manufacturerPartNumber)
        {
            // Null or empty input returns null without querying. Input made only of whitespace is
            // trimmed to empty and is still queried.
            if (string.IsNullOrEmpty(manufacturerPartNumber))
                return null;

            manufacturerPartNumber = manufacturerPartNumber.Trim();

            var repository = EngineContext.Current.Resolve<IRepository<ProductAttributeCombination>>();

            // Ordering by Id makes the lowest Id win when several combinations share a value; for
            // example, if Ids 5 and 9 both match, 5 is returned.
            return repository.Table
                    .OrderBy(p => p.Id)
                    .Where(p => p.ManufacturerPartNumber == manufacturerPartNumber)
                    .FirstOrDefault();
        }

        public static ProductAttributeCombination GetProductAttributeCombinationByGtin(this IProductAttributeService productAttributeService, string gtin)
        {
            if (string.IsNullOrEmpty(gtin))
                return null;

            gtin = gtin.Trim();

            var repository = EngineContext.Current.Resolve<IRepository<ProductAttributeCombination>>();

            return repository.Table
                    .OrderBy(p => p.Id)
                    .Where(p => p.Gtin == gtin)
                    .FirstOrDefault();
        }



    }
}
