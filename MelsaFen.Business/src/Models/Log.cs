/*
 * Carries one log entry: a numeric ID, a timestamp, an integer type, a title and a message.
 */
using System;
using System.Collections.Concurrent;
using MelsaFen.Business;
using MelsaFen.Model;

namespace MelsaFen.Business.Models
{
    public class LOG
    {
        public long ID { get; set; }
        public DateTime TIMESTAMP { get; set; }
        public int TYPE { get; set; }
        public string TITLE { get; set; }
        public string MESSAGE { get; set; }
    }
}
