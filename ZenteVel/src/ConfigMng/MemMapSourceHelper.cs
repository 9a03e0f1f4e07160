using System.Collections.Generic;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;

namespace ZenteVel.ConfigMng
{
    /// <summary>
    /// Describes one configuration's memory-map support and answers "supports", "does not support"
    /// and ordered comparisons against other memory-map versions.
    /// </summary>
    public class ConfigXmlInfo
    {
        //Unique key identifier
        protected string _MemMapKey;
        /// <summary>
        /// A null list means no version limit: the support tests then pass and the ordered
        /// comparisons fail.
        /// </summary>
        protected List<Versioning.FwVersion> _MemMapVersions;

        /******************************************************
         * Embedded members
         */
        protected string _Key;      //Memory map key
        protected Versioning.FwVersion _Version;   //Memory map version
        /// <summary>
        /// -1 until a rank is assigned.
        /// </summary>
        protected int _Rank = -1;
        protected List<string> _DeviceKeys; //List of device keys

        public string ConfigNameCultureKey { get; set; }
        public string ConfigVersionCultureKey { get; set; }
        public List<string> MemMapVersionCultureKeys { get; set; }

        public string MemoryMap
        {
            get => _MemMapKey;
            set => _MemMapKey = value;
        }

        public List<Versioning.FwVersion> MemMapVersions
        {
            get => _MemMapVersions;
            set => _MemMapVersions = value;
        }

        public string Key
        {
            get => _Key;
            set => _Key = value;
        }

        public Versioning.FwVersion Version
        {
            get => _Version;
            set => _Version = value;
        }

        public int Rank
        {
            get => _Rank;
            set => _Rank = value;
        }

        public List<string> DeviceKeys
        {
            get => _DeviceKeys;
            set => _DeviceKeys = value;
        }

        /// <summary>
        /// Test memory map versions for support
        /// </summary>
        /// <param name="MemMapVersionsToCompare"></param>
        /// <returns></returns>
        public bool SupportsMemMapVersion(List<Versioning.FwVersion> MemMapVersionsToCompare)
        {
            // Null on either side counts as supported, so a setting with no version list is never
            // filtered out.
            if (MemMapVersionsToCompare == null || _MemMapVersions == null)
                return true;

            // Any single match is enough; an empty list to compare therefore returns false.
            foreach (var memMapVersionToCompare in MemMapVersionsToCompare)
                if (SupportsMemMapVersion(memMapVersionToCompare))
                    return true;

            return false;
        }

        /// <summary>
        /// Test memory map version for support
        /// </summary>
        /// <param name="MemMapVersionToCompare"></param>
        /// <returns></returns>
        public bool SupportsMemMapVersion(Versioning.FwVersion MemMapVersionToCompare)
        {
            // A null version to compare, or no own version list, counts as supported.
            if (MemMapVersionToCompare is null || _MemMapVersions == null)
                return true;

            // Matches only by equality, so an own list of {1.0, 2.0} does not support 1.5.
            foreach (var memMapVersion in _MemMapVersions)
            {
                if (memMapVersion.IsEqual(MemMapVersionToCompare))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Test memory map versions for NO support
        /// </summary>
        /// <param name="MemMapVersionsToCompare"></param>
        /// <returns></returns>
        public bool DoesNotSupportAnyOfTheseMemMapVersions(List<Versioning.FwVersion> MemMapVersionsToCompare)
        {
            // Mirrors the list form of SupportsMemMapVersion, except an empty list to compare
            // returns true here.
            if (MemMapVersionsToCompare == null || _MemMapVersions == null)
                return false;

            foreach (var memMapVersionToCompare in MemMapVersionsToCompare)
            {
                if (SupportsMemMapVersion(memMapVersionToCompare))
                    return false;   //Supports at least one
            }

            return true;    //Supports none
        }

        /// <summary>
        /// Test memory map version for NO support
        /// </summary>
        /// <param name="MemMapVersionToCompare"></param>
        /// <returns></returns>
        public bool DoesNotSupportThisMemMapVersion(Versioning.FwVersion MemMapVersionToCompare)
        {
            // Unlike the list form, a null argument or null own list gives false here.
            return !SupportsMemMapVersion(MemMapVersionToCompare);
        }

        /// <summary>
        /// Test memory map versions for GREATER THAN
        /// </summary>
        /// <param name="MemMapVersionsToCompare"></param>
        /// <returns></returns>
        public bool MemMapVersionsGreaterThanThese(List<Versioning.FwVersion> MemMapVersionsToCompare)
        {
            // Every version to compare must pass; an empty list to compare returns true.
            if (MemMapVersionsToCompare == null || _MemMapVersions == null)
                return false;

            foreach (var memMapVersionToCompare in MemMapVersionsToCompare)
                if (!MemMapVersionsGreaterThanThis(memMapVersionToCompare))
                    return false;       //This one is not greater than

            return true;    //All greater than
        }

        /// <summary>
        /// Test memory map version for GREATER THAN
        /// </summary>
        /// <param name="MemMapVersionToCompare"></param>
        /// <returns></returns>
        public bool MemMapVersionsGreaterThanThis(Versioning.FwVersion MemMapVersionToCompare)
        {
            // All own versions must be strictly greater: own {3, 4} against 2 gives true, against
            // 3 gives false. An empty own list gives true.
            if (MemMapVersionToCompare is null || _MemMapVersions == null)
                return false;

            foreach (var memMapVersion in _MemMapVersions)
            {
                if (memMapVersion <= MemMapVersionToCompare)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Test memory map versions for GREATER THAN OR EQUAL TO
        /// </summary>
        /// <param name="MemMapVersionsToCompare"></param>
        /// <returns></returns>
        public bool MemMapVersionsGreaterThanOrEqualToThese(List<Versioning.FwVersion> MemMapVersionsToCompare)
        {
            if (MemMapVersionsToCompare == null || _MemMapVersions == null)
                return false;

            foreach (var memMapVersionToCompare in MemMapVersionsToCompare)
                if (!MemMapVersionsGreaterThanOrEqualToThis(memMapVersionToCompare))
                    return false;       //This one is not greater than or equal to

            return true;    //All greater than or equal to
        }

        /// <summary>
        /// Test memory map version for GREATER THAN OR EQUAL TO
        /// </summary>
        /// <param name="MemMapVersionToCompare"></param>
        /// <returns></returns>
        public bool MemMapVersionsGreaterThanOrEqualToThis(Versioning.FwVersion MemMapVersionToCompare)
        {
            // All own versions must be at least the given one: own {3, 4} against 3 gives true.
            if (MemMapVersionToCompare is null || _MemMapVersions == null)
                return false;

            foreach (var memMapVersion in _MemMapVersions)
            {
                if (memMapVersion < MemMapVersionToCompare)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Test memory map versions for LESS THAN
        /// </summary>
        /// <param name="MemMapVersionsToCompare"></param>
        /// <returns></returns>
        public bool MemMapVersionsLessThanThese(List<Versioning.FwVersion> MemMapVersionsToCompare)
        {
            if (MemMapVersionsToCompare == null || _MemMapVersions == null)
                return false;

            foreach (var memMapVersionToCompare in MemMapVersionsToCompare)
                if (!MemMapVersionsLessThanThis(memMapVersionToCompare))
                    return false;       //This one is not less than

            return true;    //All less than
        }

        /// <summary>
        /// Test memory map version for LESS THAN
        /// </summary>
        /// <param name="MemMapVersionToCompare"></param>
        /// <returns></returns>
        public bool MemMapVersionsLessThanThis(Versioning.FwVersion MemMapVersionToCompare)
        {
            // All own versions must be strictly less: own {1, 2} against 2 gives false.
            if (MemMapVersionToCompare is null || _MemMapVersions == null)
                return false;

            foreach (var memMapVersion in _MemMapVersions)
            {
                if (memMapVersion >= MemMapVersionToCompare)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Test memory map versions for less than or equal to
        /// </summary>
        /// <param name="MemMapVersionsToCompare"></param>
        /// <returns></returns>
        public bool MemMapVersionsLessThanOrEqualToThese(List<Versioning.FwVersion> MemMapVersionsToCompare)
        {
            if (MemMapVersionsToCompare == null || _MemMapVersions == null)
                return false;

            foreach (var memMapVersionToCompare in MemMapVersionsToCompare)
                if (!MemMapVersionsLessThanOrEqualToThis(memMapVersionToCompare))
                    return false;       //This one is not less than or equal to

            return true;    //All less than or equal to
        }

        /// <summary>
        /// Test memory map version for LESS THAN OR EQUAL to
        /// </summary>
        /// <param name="MemMapVersionToCompare"></param>
        /// <returns></returns>
        public bool MemMapVersionsLessThanOrEqualToThis(Versioning.FwVersion MemMapVersionToCompare)
        {
            // All own versions must be at most the given one: own {1, 2} against 2 gives true.
            if (MemMapVersionToCompare is null || _MemMapVersions == null)
                return false;

            foreach (var memMapVersion in _MemMapVersions)
            {
                if (memMapVersion > MemMapVersionToCompare)
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Memory map source with no locations, no checksum and no verification key.
    /// </summary>
    public class EmptyMemMapSource : ISettingMemMapSource
    {
        public List<sMem> GetAllMems()
        {
            return new List<sMem>();
        }

        public List<sMem> GetSettingMems()
        {
            return new List<sMem>();
        }

        public IMemChecksum GetChecksum()
        {
            return new NoChecksum();
        }

        public string GetChecksumVerificationKey()
        {
            return null;
        }
    }

    /// <summary>
    /// Builds read requests from a memory map source.
    /// </summary>
    public static class MemMapHelper
    {
        /// <summary>
        /// Returns true if there was at least 1 location in the memory map that was in the data.
        /// </summary>
        /// <param name="MemMapSrc"></param>
        /// <param name="Data"></param>
        /// <param name="Result"></param>
        /// <returns></returns>
        public static bool GetByteArrayForRead(ISettingMemMapSource MemMapSrc, Mem Data, out byte[] Result)
        {
            if (MemMapSrc == null)
                throw new System.ArgumentNullException(nameof(MemMapSrc));

            if (Data == null)
                throw new System.ArgumentNullException(nameof(Data));

            // Set before the empty check so the out value is defined on the early return.
            Result = null;

            var mems = MemMapSrc.GetSettingMems();

            // With no setting locations there is nothing to read, so the Mem call is skipped.
            if (mems.Count == 0)
                return false;           //no data

            return Data.GetByteArrayForRead(mems, out Result);     //Returns whether or not there were any bytes found in Mem Map
        }

        /// <summary>
        /// Gets all the "AllMem" items of the memory map source.
        /// 
        /// This is useful for when we're trying to read a DevSet file before we know which memory settings
        /// the user wants.
        /// </summary>
        /// <param name="MemMapSrc"></param>
        /// <returns></returns>
        public static Mem GetAllInfoForRead(ISettingMemMapSource MemMapSrc)
        {
            if (MemMapSrc == null)
                throw new System.ArgumentNullException(nameof(MemMapSrc));

            // Uses every location in the map, not only the setting ones.
            var Data = new Mem();
            Data.AddBytesForRead(MemMapSrc.GetAllMems());
            return Data;
        }
    }
}
