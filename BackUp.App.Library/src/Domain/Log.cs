/*
 * Log entry with creation time, content, client content, a content type and the licence and
 * hardware keys. LogType holds one static Code shared across the whole process.
 */
using BackUp.App.Library.Types;
using System;

namespace BackUp.App.Library.Domain
{
    public class Log
    {
        public int ID { get; set; }
        public DateTime CreateDate { get; set; }
        public string Content { get; set; }
        public string ClientContent { get; set; }
        public BackUp.App.Library.Types.LogType.Type ContentType { get; set; }
        public Guid LicenceKey { get; set; }
        public string HardwareKey { get; set; }
    }

    public static class LogType
    {
        public static int Code { get; set; }
    }
}
