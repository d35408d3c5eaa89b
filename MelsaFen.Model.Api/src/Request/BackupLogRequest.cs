/*
 * Carries the outcome of a backup run, written as snake_case JSON keys through Newtonsoft
 * attributes.
 */
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace MelsaFen.Model.Api.Request
{
    public class BackupLogRequest
    {
        [JsonProperty("company_id")]
        public string CompanyId { get; set; }

        /// <summary>
        /// A bool is always written, so an unset status serializes as false.
        /// </summary>
        [JsonProperty("backupstatus")]
        public bool BackupStatus { get; set; }

        [JsonProperty("backup_method")]
        public string BackupMethod { get; set; }

        [JsonProperty("protocol_or_port")]
        public string ProtocolOrPort { get; set; }

        [JsonProperty("errormessage")]
        public string ErrorMessage { get; set; }
    }
}
