/*
 * Pairs a standard HttpRequestHeader with the value to send for it.
 */
namespace BackUp.App.Library.Domain
{
    public class HeaderParameter
    {
        public System.Net.HttpRequestHeader Header { get; set; }
        public string Value { get; set; }
    }
}
