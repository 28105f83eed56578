using System.Linq;
using System.Net.NetworkInformation;

namespace BackUp.App.Library
{
    /// <summary>
    /// Bu makinenin kimliği: ilk fiziksel ağ kartının adresi, her çağrıda yeniden okunur.
    /// </summary>
    public static class UniqID
    {
        public static string Value()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(P => P.NetworkInterfaceType != NetworkInterfaceType.Loopback && P.GetPhysicalAddress().GetAddressBytes().Length > 0)
                .OrderBy(P => P.Name)
                .Select(P => P.GetPhysicalAddress().ToString())
                .FirstOrDefault() ?? System.Environment.MachineName;
        }
    }
}
