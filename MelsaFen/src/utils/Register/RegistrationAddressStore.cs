using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MelsaFen.Business;
using MelsaFen.Data;

namespace MelsaFen.utils.Register
{
    /// <summary>
    /// Carries the STRUCTURED registration address from the wizard's address
    /// form (il/ilçe/mahalle/sokak/kapı/apartman) to the final registration
    /// post.
    /// <para>
    /// The address is stored as JSON in the settings table through
    /// <see cref="DBOperations.UpdateSetting"/> / <see cref="DBOperations.GetSetting"/>.
    /// </para>
    /// </summary>
    public static class RegistrationAddressStore
    {
        /// <summary>
        /// Save and Load share this key; changing it leaves earlier saved addresses unread.
        /// </summary>
        public const string SettingKey = "REGISTER_ADDRESS_JSON";
        public sealed class StructuredAddress
        {
            /// <summary>İl.</summary>
            public string Province { get; set; }

            /// <summary>İlçe.</summary>
            public string District { get; set; }

            /// <summary>Mahalle.</summary>
            public string Neighbourhood { get; set; }

            /// <summary>Postal code.</summary>
            public string PostalCode { get; set; }

            /// <summary>Sokak / Cadde — required, free text. Normalized at validation.</summary>
            public string Street { get; set; }

            /// <summary>Kapı numarası — required.</summary>
            public string DoorNumber { get; set; }

            /// <summary>Kapı suffix "/A" — optional.</summary>
            public string DoorSuffix { get; set; }

            /// <summary>Apartman / Daire — optional.</summary>
            public string Apartment { get; set; }

            /// <summary>District latitude.</summary>
            public double DistrictLatitude { get; set; }

            /// <summary>District longitude.</summary>
            public double DistrictLongitude { get; set; }

            /// <summary>True when the geographical fields were chosen from the list.</summary>
            public bool PickedFromList { get; set; }

            /// <summary>Province determined from the location.</summary>
            public string GeoProvince { get; set; }

            /// <summary>District determined from the location.</summary>
            public string GeoDistrict { get; set; }

            /// <summary>Distance between the location and the picked district, in kilometres.</summary>
            public double GeoDistanceKm { get; set; }

            /// <summary>True when the province determined from the location matches the picked one.</summary>
            public bool GeoProvinceMatches { get; set; }

            /// <summary>When this address was saved.</summary>
            public DateTime CapturedAt { get; set; }

            /// <summary>
            /// Human readable single line ("Atatürk Mh. Cumhuriyet Cd. No:12/A Kat 3 Üsküdar/İstanbul").
            /// </summary>
            public string ToDisplayLine()
            {
                List<string> parts = new List<string>(6);
                if (!string.IsNullOrWhiteSpace(Neighbourhood))
                    parts.Add(Neighbourhood.Trim());
                if (!string.IsNullOrWhiteSpace(Street))
                    parts.Add(Street.Trim());
                // A suffix with no number still yields "No:/A".
                string door = (DoorNumber ?? "").Trim();
                if (!string.IsNullOrWhiteSpace(DoorSuffix))
                    door = door + "/" + DoorSuffix.Trim();
                if (door.Length > 0)
                    parts.Add("No:" + door);
                if (!string.IsNullOrWhiteSpace(Apartment))
                    parts.Add(Apartment.Trim());

                string streetLine = string.Join(" ", parts.ToArray());
                string region = (District ?? "").Trim();
                if (!string.IsNullOrWhiteSpace(Province))
                    region = region.Length > 0 ? region + "/" + Province.Trim() : Province.Trim();

                // Collapsing removes the stray space when the street part is empty and any doubled
                // blanks in the fields.
                return RegisterFieldValidators.CollapseSpaces(
                    region.Length > 0 ? streetLine + " " + region : streetLine);
            }
        }

        public static void Save(StructuredAddress address)
        {
            // A null address is ignored without logging.
            if (address == null) return;

            try
            {
                // Overwrites the caller's object with local time on every save.
                address.CapturedAt = DateTime.Now;
                // Every public property goes into the JSON; a renamed property stays at its
                // default when older JSON is loaded.
                string json = JsonConvert.SerializeObject(address);
                new DBOperations().UpdateSetting(SettingKey, json);
                Logger.Info("RegistrationAddressStore", "Yapısal adres kaydedildi: " + address.Province + "/" + address.District + " listeden=" + address.PickedFromList);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed; the caller cannot tell the save failed.
                Logger.Error("RegistrationAddressStore:Save", ex.Message);
            }
        }

        public static StructuredAddress Load()
        {
            try
            {
                string json = new DBOperations().GetSetting(SettingKey);
                // Null means either nothing stored or, below, a read or parse failure; callers
                // cannot tell these apart.
                if (string.IsNullOrWhiteSpace(json))
                    return null;
                return JsonConvert.DeserializeObject<StructuredAddress>(json);
            }
            catch (Exception ex)
            {
                Logger.Error("RegistrationAddressStore:Load", ex.Message);
                return null;
            }
        }
    }
}
