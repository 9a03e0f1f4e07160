/*
 * Identifies a device by key and serial number, with an optional device id that matching ignores.
 */
namespace ZenteVel.Devices
{
    public class DeviceIdent
    {
        #region Constructors

        public DeviceIdent()
        {
            // A default identity has no key, so both IsMatch overloads return false for it.
            this.SerialNumber = -1;
        }

        public DeviceIdent(string Key, int SerialNumber)
        {
            this.Key = Key;
            this.SerialNumber = SerialNumber;
            this.DeviceId = 0;
        }

        public DeviceIdent(string Key, int SerialNumber, int DeviceId)
        {
            this.Key = Key;
            this.SerialNumber = SerialNumber;
            this.DeviceId = DeviceId;
        }

        #endregion

        #region Properties

        public string Key { get; set; }

        public int SerialNumber { get; set; }

        public int DeviceId { get; set; }

        #endregion

        /// <summary>
        /// Serial numbers and ids equal to zero are omitted from the text, while the default serial
        /// of -1 is shown. Example: key K with serial 5 gives "Device ID { Key:K, Serial#:5}".
        /// </summary>
        public override string ToString()
        {
            string ret = "Device ID { ";

            if (Key != null)
            {
                ret = ret + "Key:" + Key;
            }
            if (SerialNumber != 0)
            {
                ret = ret + ", Serial#:" + SerialNumber;
            }
            if (DeviceId != 0)
            {
                ret = ret + ", DeviceId:" + DeviceId;
            }
            ret = ret + "}";
            return ret;
        }

        /// <summary>
        /// Matches on key and serial number only; an identity without a key never matches, even
        /// another one without a key.
        /// </summary>
        public bool IsMatch(string Key, int SerialNumber)
        {
            if (this.Key == null)
            {
                return false;
            }

            if (this.Key == Key && this.SerialNumber == SerialNumber)
            {
                return true;
            }
            return false;
        }

        public bool IsMatch(DeviceIdent DeviceIdentToCompare)
        {
            if (Key == null)
            {
                return false;
            }

            if (Key == DeviceIdentToCompare.Key && SerialNumber == DeviceIdentToCompare.SerialNumber)
            {
                return true;
            }
            return false;
        }
    }
}
