/*
 * Lists the machine's drives so callers can filter them by type and check their free space.
 */
using System.Collections.Generic;
using System.IO;

namespace BackUp.App.Library
{
    /// <summary>
    /// Bu makinenin sürücüleri.
    /// </summary>
    public static class HardwareInfo
    {
        public static IEnumerable<DriveInfo> getDiskSpace()
        {
            return DriveInfo.GetDrives();
        }
    }
}
