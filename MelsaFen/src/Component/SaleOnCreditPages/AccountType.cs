namespace MelsaFen.Component.SaleOnCreditPages
{
    /// <summary>Cari hesap türü (ACCOUNTS.TYPE): 1 müşteri, 2 firma.</summary>
    public enum AccountType
    {
        Customer = 1,
        Firm = 2
    }
}
