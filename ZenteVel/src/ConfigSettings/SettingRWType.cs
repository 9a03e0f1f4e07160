using System;

namespace ZenteVel.ConfigSettings
{
    /// <summary>
    /// Maps a read/write type to whether a setting may be written to, or refreshed from, the
    /// device.
    /// </summary>
    public static class CanWriteCanUpdateHelper
    {
        /// <summary>
        /// If Override is set then SingleWrite or ReadOnlySingleWrite may also be written. ReadWrite and WriteOnly can always be written.
        /// </summary>
        /// <param name="_RwType"></param>
        /// <param name="Override"></param>
        /// <returns></returns>
        public static bool CanWrite(RWType _RwType, bool Override)
        {
            switch (_RwType)
            {
                case RWType.ReadWrite:          //No override
                case RWType.WriteOnly:          //No override
                    return true;
                case RWType.SingleWrite:        //Override
                case RWType.ReadOnlySingleWrite://Override
                    return Override;
                // Internal and ReadOnly are never written.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Users are not allowed to set updates. Whether or not they then update is another matter. This returns a valid option to not update.
        /// </summary>
        /// <param name="_RwType"></param>
        /// <returns></returns>
        public static bool CanUpdate(RWType _RwType)
        {
            switch (_RwType)
            {
                case RWType.ReadWrite:
                case RWType.ReadOnly:
                case RWType.ReadOnlySingleWrite:
                    return true;
                // WriteOnly, SingleWrite and Internal are never refreshed from the device.
                default:
                    return false;
            }
        }
    }

    public static class ReadWrite
    {
        /// <summary>
        /// Matching is exact and case-sensitive; any other text, including null, throws.
        /// </summary>
        public static RWType StringToRwType(string RwTypeStr)
        {
            switch(RwTypeStr)
            {
                case "ReadWrite":
                    return RWType.ReadWrite;
                case "ReadOnly":
                    return RWType.ReadOnly;
                case "WriteOnly":
                    return RWType.WriteOnly;
                case "SingleWrite":
                    return RWType.SingleWrite;
                case "ReadOnlySingleWrite":
                    return RWType.ReadOnlySingleWrite;
                case "Internal":
                    return RWType.Internal;

                default:
                    throw new ArgumentException("ConfigXML > StringToRwType: argument invalid.");
            }
        }
    }
}
