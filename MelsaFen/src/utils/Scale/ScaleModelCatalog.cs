/*
 * Lists the scale models offered to the user, each ScaleModel value paired with the text shown for
 * it. It keeps this as one fixed sequence so the display order comes from a single place.
 */
using System.Collections.Generic;

namespace MelsaFen.utils.Scale
{
    /// <summary>
    /// Terazi modeli kataloğu: enum değeri → UI'da gösterilen ad.
    /// </summary>
    public static class ScaleModelCatalog
    {
        /// <summary>
        /// The order here is the order callers receive, starting with Standart_Fenrira.
        /// Bizerba_OPOS is included even though its label marks it as unsupported, so a list built
        /// from All shows it.
        /// </summary>
        public static IEnumerable<KeyValuePair<ScaleModel, string>> All()
        {
            // A new array is built on every call, so changes a caller makes to one result never
            // affect later calls.
            return new[]
            {
                new KeyValuePair<ScaleModel, string>(ScaleModel.Standart_Fenrira, "Standart / Fenrira (S kg)"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Aclassts6x, "Aclass TS6x"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Tem_EGE_LED_Tel_030d_b1, "TEM EGE LED (030d-b1)"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Cas_ER_JR, "CAS ER / JR"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Seles_WTP, "Seles WTP"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Seles_BW_M, "Seles BW-M"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.TEM_NT, "TEM NT"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Gunau_Piranha, "Gunau Piranha"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Ohaus_Aviator_3000, "Ohaus Aviator 3000"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Digi_DS_700_RS, "Digi DS-700 RS"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Digi_DS_700, "Digi DS-700"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.CAS_PDI, "CAS PD-I"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.CAS_PDII, "CAS PD-II"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.AClassP1, "Aclass P1"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Long520, "Long 520"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Digi_DS781, "Digi DS-781"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.CEOPOS_CA_P, "CEOPOS CA-P"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.WINTEC_ACS_S100, "Wintec ACS-S100"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Ceopos_Cs30HT, "Ceopos Cs30HT"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.TTS_643, "TTS-64-3"),
                new KeyValuePair<ScaleModel, string>(ScaleModel.Bizerba_OPOS, "Bizerba (OPOS — desteklenmiyor)"),
            };
        }
    }
}
