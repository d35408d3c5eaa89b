using System;
using System.Collections.Generic;
using System.Net.Http;
using MelsaFen.Business;
using MelsaFen.Data.utils;
using MelsaFen.Model.Api.Response;
using Newtonsoft.Json;

namespace MelsaFen.utils
{
    /// <summary>
    /// Fiyat sunucusu istemcisi: kategori bazlı fiyat listesi (UpdatePricePage / WpfUpdatePriceWindow) ve
    /// online zam önerileri (OnlineProductUpdate). Sunucu adresi SETTINGS'teki PRICESERVICEURL ile değiştirilebilir.
    /// </summary>
    public static class UpdateDatabaseHelper
    {
        public const string PriceServiceUrlSettingKey = "PRICESERVICEURL";
        private const string DefaultPriceServiceUrl = "https://prices.pos-vendor.example/";

        /// <summary>Son çekilen öneri listesi; OnlineProductUpdate PRODUCTLIST'i yerel geçmişe göre süzüp geri yazar.</summary>
        public static DateAndUpdateProductsResponse updateProducts = new DateAndUpdateProductsResponse { PRODUCTLIST = new List<OnlineMarketProductUpdateResponse>() };

        /// <summary>Firmanın sunucudaki fiyat listesi (her satırda CATID ve sunucu güncelleme tarihi).</summary>
        public static List<GetUpdateProductListResponse> GetUpdateProducts(string companyId)
        {
            string json = Get("api/UpdateProduct/GetUpdateProducts?companyId=" + Uri.EscapeDataString(companyId ?? ""));
            return JsonConvert.DeserializeObject<List<GetUpdateProductListResponse>>(json) ?? new List<GetUpdateProductListResponse>();
        }

        /// <summary>Diğer noktalardaki son bir aylık fiyat değişimlerinden çıkan öneriler; sonuç updateProducts'a yazılır.</summary>
        public static void GetOnlineUpdateProducts(COMPANY company)
        {
            string json = Get("api/UpdateProduct/GetOnlineUpdateProducts?companyId=" + Uri.EscapeDataString(company?.ID ?? ""));
            var result = JsonConvert.DeserializeObject<DateAndUpdateProductsResponse>(json) ?? new DateAndUpdateProductsResponse();
            if (result.PRODUCTLIST == null)
                result.PRODUCTLIST = new List<OnlineMarketProductUpdateResponse>();
            updateProducts = result;
        }

        private static string Get(string relativeUrl)
        {
            string baseUrl = new DBOperations().GetSetting(PriceServiceUrlSettingKey);
            if (string.IsNullOrWhiteSpace(baseUrl))
                baseUrl = DefaultPriceServiceUrl;
            using (var client = new HttpClient { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/"), Timeout = TimeSpan.FromSeconds(30) })
            using (HttpResponseMessage response = client.GetAsync(relativeUrl).Result)
            {
                string body = response.Content.ReadAsStringAsync().Result;
                if (!response.IsSuccessStatusCode)
                {
                    Logger.Error("UpdateDatabaseHelper", relativeUrl + " " + (int)response.StatusCode);
                    throw new InvalidOperationException("Fiyat sunucusu yanıt vermedi (" + (int)response.StatusCode + ").");
                }
                return body;
            }
        }
    }
}
