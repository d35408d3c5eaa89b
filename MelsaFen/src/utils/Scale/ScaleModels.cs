/*
 * Lists the supported scale models with explicit numeric codes from 0 to 20, and the strategies
 * for taking a reading: reading a whole line, reading up to 'K' or 'U', or polling with '$'.
 */
namespace MelsaFen.utils.Scale
{
    // -----------------------------
    // Tarti Modelleri
    // -----------------------------
    public enum ScaleModel
    {
        Standart_Fenrira = 0,
        Aclassts6x = 1,
        Tem_EGE_LED_Tel_030d_b1 = 2,
        Cas_ER_JR = 3,
        Seles_WTP = 4,
        Seles_BW_M = 5,
        TEM_NT = 6,
        Gunau_Piranha = 7,
        Ohaus_Aviator_3000 = 8,
        Digi_DS_700_RS = 9,
        Digi_DS_700 = 10,
        CAS_PDI = 11,
        CAS_PDII = 12,
        AClassP1 = 13,
        Long520 = 14,
        Digi_DS781 = 15,
        CEOPOS_CA_P = 16,
        WINTEC_ACS_S100 = 17,
        Bizerba_OPOS = 18,
        Ceopos_Cs30HT = 19,
        TTS_643 = 20,
    }
    public enum ScaleReadStrategy
    {
        ReadLine,
        ReadToK,    // 'K'
        ReadToU,
        PollDollar, // '$' polling
    }
}
