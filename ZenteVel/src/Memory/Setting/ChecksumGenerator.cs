
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;
using ZenteVel.Utility;
using System;

using ZalnoRix.Main;


namespace ZenteVel.Memory.Setting {
    /// <summary>
    /// Used to generate a checksum, either CRC or summation. Is typically used to tell the ASIC that the driver has written the complete
    /// file, not only parts of it.
    /// </summary>
    public class ChecksumGenerator : ChecksumConfigUiItemBase, ISettingInit, ISettingsGetData{
        
        //--------------------------------------------------------------
        // Constructors

        public ChecksumGenerator() {

        }

        /// <summary>
        /// Create the checksum from the write data using the specified generator algorithm.
        /// </summary>
        /// <returns>The checksum as auto-allocated array.</returns>
        private byte[] CreateChecksum(Mem WriteData) {
            IMemChecksum LowLevelChecksum = SetSrc.GetChecksumInfo();

            byte[] Data;

            // The checksum covers the write data at the locations the checksum source specifies,
            // packed in that order. If any location is not present in the write data, this throws
            // instead of writing a partial checksum.
            if (WriteData.GetByteArrayForRead(LowLevelChecksum.GetDataLocation(), out Data)) {
                return General.ConvertToByteArray(LowLevelChecksum.CalculateChecksum(Data));
            } else {
                throw new InvalidOperationException("Data to calculate the checksum was not found.");
            }
        }

        //--------------------------------------------------------------
        // Public properties

        public IChecksumGeneratorUtil SetSrc { get { return (IChecksumGeneratorUtil)_SetSrc; } }

        //--------------------------------------------------------------
        // Public methods

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource) {
            base.Init(Host, Parent, DataSource);
        }

        public bool CanWrite(bool SingleWrite) {
            return true;
        }

        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData) {
             // A null mask makes UpdateMemToWrite write every bit of the checksum.
             return new Tuple<byte[], byte[]> (CreateChecksum(WriteData), null);
        }

    } // class
} // namespace
