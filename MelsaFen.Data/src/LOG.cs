/*
 * Entity for one log entry with a long ID, timestamp, integer type, title and message.
 */
namespace MelsaFen.Data.utils
{
    using System;
    
    public partial class LOG
    {
        public long ID { get; set; }
        public System.DateTime TIMESTAMP { get; set; }
        public int TYPE { get; set; }
        public string TITLE { get; set; }
        public string MESSAGE { get; set; }
    }
}
