namespace MelsaFen.Business.Enums
{
    public enum UpdateSalesPrice:int
    {
        EditPage = 3,
        InvoicePage = 14,
        BasketProductPriceUpdatePage = 21,
        OnlineProductPriceUpdatePage = 22,
        GetirPriceUpdatePage = 23,
        // ORDERPROVIDERPRODUCTS.AUTOPRICEUPDATE flag; 0 and 1 are no BARCODEVALUEHISTORY type, so
        // the TYPE conditions built from this enum still match only the price-page types.
        DontUpdate = 0,
        Update = 1
    }
    /// <summary>INVOICES.INVOICETYPE: 0 sales invoice, 1 purchase (waybill) invoice.</summary>
    public enum InvoiceType : byte
    {
        Sales = 0,
        Purchase = 1
    }
    public enum UpdateQuantity : int
    {
        EditPage = 6,
        InvoicePage = 15
    }
    public enum UpdateBuyingPrice : int
    {
        EditPage = 9,
        InvoicePage = 16,
        BasketPage = 20
    }
}
