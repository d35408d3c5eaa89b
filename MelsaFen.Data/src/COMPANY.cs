/*
 * Entity holding one company record: name, address, size, type, turnover, contact person,
 * installer, license, tax and permit fields. Every field is a string except the nullable
 * registration date. It has no navigation properties, so nothing in the model links it to other
 * entities.
 */
namespace MelsaFen.Data.utils
{
    using System;
    
    public partial class COMPANY
    {
        /// <summary>
        /// The identifier is a string, not a number, so lookups compare text.
        /// </summary>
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
        /// Nullable, so a company can be stored without a registration date.
        /// </summary>
        public Nullable<System.DateTime> REGISTRATIONDATE { get; set; }
        public string LICENSEKEY { get; set; }
        public string LICENSEID { get; set; }
        public string CUSTOMERCODE { get; set; }
        public string ALCOHOLTAPDK { get; set; }
        public string CIGARETTETAPDK { get; set; }
        public string COMPANYTAXNO { get; set; }
        public string INSTALLERPHONE { get; set; }
        public string INSTALLATIONTYPE { get; set; }
    }
}
