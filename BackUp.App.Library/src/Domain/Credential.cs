/*
 * Key pair serialized as JSON and posted to the web service to identify a licence and machine.
 */
namespace BackUp.App.Library.Domain
{
    public class Credential
    {
        public string licenceKey { get; set; }
        public string hardwareKey { get; set; }
    }
}
