namespace MelsaFen
{
    /// <summary>
    /// Sabit kod kümeleri. PAYMENT_TYPE satışın ödeme durumudur (fişteki "Ödeme Şekli"); cari
    /// hesap tipleri ve hareket tipleri ACCOUNT / ACCOUNTHISTORY tablolarındaki TYPE değerleridir.
    /// </summary>
    public class Constants
    {
        public enum PAYMENT_TYPE
        {
            CASH = 0,
            BANK = 1,
            REFUND = 2,
            DEALER = 3,
            PARTIAL = 4,
            PACKAGE_SERVICE = 5,
            PACKAGE_SERVICE_CREDIT = 6,
            MEAL_CARD = 7
        }

        /// <summary>ACCOUNT.TYPE: 1 müşteri (cari), 2 firma.</summary>
        public enum ACCOUNT_TYPE
        {
            DEALER = 1
        }

        /// <summary>ACCOUNTHISTORY.TYPE: 1 müşterinin borcu, 2 müşteriden alınan tahsilat.</summary>
        public enum ACCOUNT_HISTORY_TYPE
        {
            SALE = 1,
            PAYMENT = 2
        }
    }

    /// <summary>Parçalı ödemedeki ödeme yolları; değerler PAYMENTHISTORY.TYPE kodlarıdır.</summary>
    public enum PaymentMethod
    {
        CASH = 0,
        CREDIT = 1,
        ON_CREDIT = 3,
        FOOD = 4
    }

    /// <summary>İade ekranının okuduğu PAYMENTHISTORY.TYPE kodları.</summary>
    public enum TransactionType
    {
        CARD = 1,
        RETURN = 2,
        CURRENT = 3
    }
}
