/*
 * Envelope types for web service replies. Each carries a payload, a list of Validation messages,
 * an id, a record count and the HTTP status. The two classes hold the same data under lower-case
 * and Pascal-case names, and both constructors start with an empty validation list.
 */
using System.Collections.Generic;

namespace BackUp.App.Library.Domain
{
    public class ApiResult
    {
        public ApiResult()
        {
            valid = new List<Validation>();
        }
        /// <summary>
        /// GetSetting calls ToString on this and deserializes that text as Settings, so it must
        /// render as JSON there.
        /// </summary>
        public object result { get; set; }
        public IList<Validation> valid { get; set; }
        public long id { get; set; }
        public int recordCount { get; set; }
        public System.Net.HttpStatusCode status { get; set; }
        /// <summary>
        /// Joins each Value followed by a newline; for example, "A" and "B" give "A\nB\n". An empty
        /// list gives "", and a null list throws.
        /// </summary>
        public static string GetValidationSub(IList<Validation> Valid)
        {
            string m = "";

            foreach (Validation o in Valid)
            {
                m = m + o.Value + "\n";
            }

            return m;
        }
    }

    public class ApiResult<T>
    {
        public ApiResult()
        {
            Valid = new List<Validation>();
        }
        public object Result { get; set; }
        public IList<Validation> Valid { get; set; }
        public long ID { get; set; }
        public int RecordCount { get; set; }
        public System.Net.HttpStatusCode Status { get; set; }
        public static string GetValidationSub(IList<Validation> Valid)
        {
            string m = "";

            foreach (Validation o in Valid)
            {
                m = m + o.Value + "\n";
            }

            return m;
        }
    }

    public class Validation
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public string Code { get; set; }
    }
}
