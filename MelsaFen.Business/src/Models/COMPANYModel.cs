/*
 * Holds one company record as plain settable properties: identity, address, size and type details,
 * a contact person, a registration date, and license and version strings. Every property is a
 * string except REGISTRATIONDATE.
 */
using System;

namespace MelsaFen.Business.Models
{
    public class COMPANYModel
    {
        public string ID { get; set; }
        public string COMPANYNAME { get; set; }
        public string COMPANYADRESS { get; set; }
        public string INSTALLER { get; set; }
        public string COMPANYSIZE { get; set; }
        public string COMPANYTYPE { get; set; }
        public string COMPANYTURNOVER { get; set; }
        public string COMPANYTAKEAWAY { get; set; }
        public string CONTACTNAME { get; set; }
        public string CONTACTSURNAME { get; set; }
        public string CONTACTMOBILE { get; set; }
        public string CONTACTEMAIL { get; set; }
        /// <summary>
        /// Nullable, so a record can carry no registration date at all.
        /// </summary>
        public DateTime? REGISTRATIONDATE { get; set; }
        public string LICENSEKEY { get; set; }
        public string LICENSEID { get; set; }
        public string INVID { get; set; }
        public string OLDGARNERIXID { get; set; }
        public string VERSION { get; set; }
    }
}
