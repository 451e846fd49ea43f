/*
 * Declares the choices for how new products are adjusted and which product field serves as the
 * key.
 */
namespace MelveVo.Plugin.Misc.ManoManoConnector
{
    public enum NewProductAdjustment
    {
        CreateNew,
        UseOneVirtualProduct,
        None
    }

    public enum ProductKey
    {
        Id,
        Sku,
        ManufacturerPartNumber,
        Gtin
    }
}
