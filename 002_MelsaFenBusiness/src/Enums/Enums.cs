namespace MelsaFen.Business.Enums
{
    public enum UpdateSalesPrice:int
    {
        EditPage = 3,
        InvoicePage = 14,
        BasketProductPriceUpdatePage = 21,
        OnlineProductPriceUpdatePage = 22,
        GetirPriceUpdatePage = 23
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
