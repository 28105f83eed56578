/*
 * Carries one log report for the API: a Logs code, a LogType category, a target Url, licence and
 * hardware identifiers, and two text payloads.
 */
using BackUp.App.Library.Types;
using System;

namespace BackUp.App.Library.Domain
{
    public class ApiPostData
    {
        public Logs.Type code { get; set; }

        public Types.LogType.Type contentType { get; set; }
        public string Url { get; set; }
        public string hardwareKey { get; set; }
        public Guid licenceKey { get; set; }
        public string content { get; set; }
        public string clientContent { get; set; }

    }
}
