/*
 * Identifies a HID device by its vendor and product IDs, both fixed when it is created.
 */
using ZenteVel.Versioning;

namespace ZenteVel.Package.Manifest
{
    public class HidHwId
    {
        public HidHwId(int Vid, int Pid)
        {
            this.Vid = Vid;
            this.Pid = Pid;
        }

        public int Vid { get; }
        public int Pid { get; }

        /// <summary>
        /// This is a separate two-argument method, not an override of object.Equals, and it is what
        /// the device lookup by vendor and product ID calls.
        /// </summary>
        public bool Equals(int Vid, int Pid)
        {
            if (this.Vid == Vid && this.Pid == Pid)
            {
                return true;
            }

            return false;
        }
    }
}
