/*
 * Carries the details of a license refresh: the Old and plain Contact fields sit beside
 * Request-prefixed counterparts for the same company and contact data.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace MelsaFen.Model.Api.Request
{
    public class RefreshLicenseRequest
    {
        /// <summary>
        /// Only CompanyId is validated. When DataAnnotations validation runs, it fails with this
        /// message if the value is null, empty or whitespace, and every other field may be missing.
        /// </summary>
        [Required(ErrorMessage = "Yeni FirmaId boş olamaz!")]
        public string CompanyId { get; set; }
        public string NewLicenseId { get; set; }
        public string OldLicenseId { get; set; }
        public string OldLicenseKey { get; set; }
        public string CompanyName { get; set; }
        public string ContactName { get; set; }
        public string ContactSurName { get; set; }
        public string ContactPhone { get; set; }
        public string ContactAdress { get; set; }
        public string RequestCompanyName { get; set; }
        public string RequestContactName { get; set; }
        public string RequestContactSurName { get; set; }
        public string RequestContactPhone { get; set; }
        public string RequestContactAdress { get; set; }
    }
}
