/*
 * Checks a checksum stored at the front of a memory image against one computed from the rest of
 * the image. Update finds the checksum generator control named by the setting source and takes its
 * checksum method and location size from it. It then reads the stored value from the leading
 * bytes, computes the expected value over the remaining bytes, and records whether they match for
 * IsChecksumOk.
 */
using System;
using System.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.Logging;
using ZenteVel.Memory.Checksum;

namespace ZenteVel.Memory.Setting
{
    /// <summary>
    /// Verifies the checksum of a region of memory
    /// Is attached to the firmware image setting and the setting
    /// it will validate
    /// </summary>
    public class VerifyChecksum : ChecksumConfigUiItemBase, ISettingInit, ISettingsUpdate
    {
        /// <summary>
        /// False until Update(byte[]) runs; the other Update overload leaves it unchanged.
        /// </summary>
        private bool _IsChecksumValid;

        public VerifyChecksum()
        {
        }

        public bool IsChecksumOk
        {
            get { return _IsChecksumValid; }
        }

        private IVerifyChecksumUtil SetSrc
        {
            get { return (IVerifyChecksumUtil) _SetSrc; }
        }

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
        }

        /// <summary>
        /// Assembles the first WordSize bytes little-endian; for example, 34 12 with WordSize 2
        /// gives 0x1234. Data must hold at least WordSize bytes.
        /// </summary>
        private long GetChecksum(byte[] Data, int WordSize)
        {
            long chk = 0;
            long offset = 1;
            for (int i = 0; i < WordSize; i++)
            {
                chk = chk + Data[i] * offset;
                offset = offset << 8;
            }

            return chk;
        }


        // SettingsUpdate Interface
        public bool CanDoDeviceUpdate()
        {
            return true;
        }

        public void Update(byte[] Data)
        {
            if (Data == null) throw new ArgumentNullException("Data");

            string chkGenKey = SetSrc.GetChecksumGeneratorKey();

            var chkGen = (ChecksumGenerator) Host.GetIFindControl().FindControl(chkGenKey);
            IMemChecksum chkInfo = chkGen.SetSrc.GetChecksumInfo();

            // Validate the checksum
            int byteChkLoc = sMem.GetDataSizeToNearestByte(chkInfo.GetChecksumLocation());
            long chk = GetChecksum(Data, byteChkLoc);
            // The stored checksum bytes are skipped so that they do not count toward the computed
            // value.
            long chkData = chkInfo.CalculateChecksum(Data.Skip(byteChkLoc).ToArray());

            _IsChecksumValid = chk == chkData;
        }

        public void Update(ZenteVel.Setting.SetInfo Data, ZenteVel.Setting.Settings FullSettingsData)
        {
        }
    }
}
