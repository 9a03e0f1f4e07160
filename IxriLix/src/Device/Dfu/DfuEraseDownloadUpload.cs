/*
 * Flashes a firmware image to a device over a DFU handle and checks it. DoWork runs the steps in
 * order: it erases every sector that overlaps an image element, writes each element block by
 * block, reads each element back and compares it, and finally points the device at the first
 * element's address. The step helpers all call CleanAndWaitForIdle around each device command.
 * Each phase owns 33 points of progress, and the helpers add their shares to the shared _Progress
 * total. Most helpers return true on failure, but Verify_Image and Verify_ImageElement return true
 * on success.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxriLix.Main.Logging;
using IxriLix.Support;
using ZalnoRix.Device.Dfu;
using ZenteVel.DFU;
using ZenteVel.Logging;

namespace IxriLix.Device.Dfu
{
    public class DfuEraseDownloadUpload : IDfuProgramTask
    {
        /// <summary>
        /// Erase wait per sector. EraseSector divides the sector size by 1000, truncating, and
        /// multiplies by this value, so a 16384-byte sector waits up to 16 * 160 = 2560 ms.
        /// </summary>
        private const int EraseTimeoutInMsPerKilobyte = 160;
        /// <summary>
        /// Upper bound for the idle wait after each block write in WriteBlock.
        /// </summary>
        private const int ProgramTimeoutInMs = 370;
        /// <summary>
        /// Short idle wait used before and after address, erase-select and read commands.
        /// </summary>
        private const int OtherTimeoutInMs = 20;

        private readonly SafeDfuHandle _Handle;
        private readonly DfuFile _DfuFile;
        private readonly TaskStatusAndControl _Updater;
        private readonly List<MappingSector> _SectorList;
        /// <summary>
        /// Block size used for writes, reads and block counts; when it is null DoWork stops before
        /// touching the device.
        /// </summary>
        private readonly int? _MaxBlockSize;
        /// <summary>
        /// Running progress total that the erase, download and verify helpers all add to; it is
        /// never reset, so it carries over from one phase to the next.
        /// </summary>
        private double _Progress;

        internal DfuEraseDownloadUpload(SafeDfuHandle Handle, DfuFile FirmwareFile, List<MappingSector> SectorList, int? MaxBlockSize, TaskStatusAndControl Updater)
        {
            _Handle = Handle;
            _DfuFile = FirmwareFile;
            _SectorList = SectorList;
            _MaxBlockSize = MaxBlockSize;
            _Updater = Updater;
        }

        /// <summary>
        /// Runs DoWork on the default thread-pool scheduler with no cancellation token; the
        /// returned task completes with the final status.
        /// </summary>
        public Task<EFirmwareDownloadStatus> Start()
        {
            return Task.Factory.StartNew<EFirmwareDownloadStatus>(DoWork, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        private EFirmwareDownloadStatus DoWork()
        {
            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>DoWork: Started.");
            // A missing block size is reported as an unsupported bootloader, and no device command
            // is sent.
            if (!_MaxBlockSize.HasValue)
            {
                RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>DFU bootloader version is unsupported.");
                return EFirmwareDownloadStatus.BootloaderVersionUnsupported;
            }

            // Cancelling is turned off for erase and download and turned back on only once both
            // succeed.
            _Updater.UpdateCanCancel(false);
            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>DoWork: Erase started.");
            // The erase and download helpers return true on failure, so a true result here ends
            // the run with that phase's status.
            if (PartialErase_Image(_Handle, _DfuFile.ImageElements, _SectorList, 33))
            {
                RcDLog.Logger.LogEvent(LogEventType.Error, 0, "DfuEraseDownloadUpload>DoWork: Erase Failed.");
                return EFirmwareDownloadStatus.EraseFailure;
            }
            
            // These fixed values mark the end of each phase, separately from the fractional
            // _Progress updates inside the helpers.
            _Updater.UpdateProgress(33);
            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>DoWork: Download started.");
            if (Download_Image(_Handle, _DfuFile.ImageElements, (ushort)_MaxBlockSize.Value, 33))
            {
                RcDLog.Logger.LogEvent(LogEventType.Error, 0, "DfuEraseDownloadUpload>DoWork: Program Failed.");
                return EFirmwareDownloadStatus.DownloadFailure;
            }

            _Updater.UpdateProgress(66);
            _Updater.UpdateCanCancel(true);
            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>DoWork: Verification started.");
            // Verify_Image returns true on success, unlike the erase and download helpers.
            if (!Verify_Image(_Handle, _DfuFile.ImageElements, 33))
            {
                RcDLog.Logger.LogEvent(LogEventType.Error, 0, "DfuEraseDownloadUpload>DoWork: Verified Failed.");
                return EFirmwareDownloadStatus.VerifyFailure;
            }
            
            _Updater.UpdateProgress(99);
            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>DoWork: Setting jump address.");
            // After verification the address pointer is set to the first element's address; if
            // that fails, the run is reported as VerifyFailure.
            if (SetAddressPointer(_Handle, _DfuFile.ImageElements[0].Address))
            {
                RcDLog.Logger.LogEvent(LogEventType.Error, 0, "DfuEraseDownloadUpload>DoWork: Failed to set jump address.");
                return EFirmwareDownloadStatus.VerifyFailure;
            }

            _Updater.UpdateProgress(99);
            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>DoWork: Finished.");

            return EFirmwareDownloadStatus.Success;
        }

        /// <summary>
        /// Splits Progress100 evenly between the elements and stops at the first element that
        /// fails, returning true. With an empty list it returns false.
        /// </summary>
        private bool PartialErase_Image(SafeDfuHandle hDevice, List<DfuImageElement> ImgElems, List<MappingSector> SectorList, double Progress100)
        {
            var fail = false;
            foreach (var ImgElem in ImgElems)
            {
                fail = PartialErase_ImageElement(hDevice, ImgElem, SectorList, Progress100 / ImgElems.Count);

                if (fail)
                    break;
            }
            return fail;
        }

        /// <summary>
        /// Picks the sectors that overlap the element, erases each one and adds an equal share of
        /// Progress100 per sector. With 2 elements and 3 sectors in one of them, each erased sector
        /// adds 33 / 2 / 3 = 5.5.
        /// </summary>
        private bool PartialErase_ImageElement(SafeDfuHandle hDevice, DfuImageElement ImgElem, List<MappingSector> SectorList, double Progress100)
        {
            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>PartialErase_ImageElement: Erasing image element with starting address {0} and size {1}.", ImgElem.Address, ImgElem.Size);

            var relevantSectors = new List<MappingSector>();

            foreach (var sector in SectorList)
            {
                // Half-open overlap test. An element at 0x08004000 and a sector from 0x08000000 of
                // size 0x4000 do not overlap, because the sector's end 0x08004000 is not greater
                // than the element's address.
                if (ImgElem.Address < (sector.dwStartAddress + sector.dwSectorSize) && (ImgElem.Address + ImgElem.Size) > sector.dwStartAddress)
                {
                    relevantSectors.Add(sector);
                }
            }

            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>PartialErase_ImageElement: There are {0} sectors to erase.", relevantSectors.Count);
            // If no sector overlaps, this loop does not run, so the per-sector division is never
            // reached and the element counts as erased.
            foreach (var sector in relevantSectors)
            {
                // Every sector in relevantSectors already passed this same test when the list was
                // built.
                if (ImgElem.Address < (sector.dwStartAddress + sector.dwSectorSize) && (ImgElem.Address + ImgElem.Size) > sector.dwStartAddress)
                {
                    if (EraseSector(hDevice, sector.dwStartAddress, sector.dwSectorSize))
                    {
                        RcDLog.Logger.LogEvent(LogEventType.Information, 0,
                            "DfuEraseDownloadUpload>PartialErase_ImageElement: Error erasing sector {0} with index of {1}, starting addressof {2}, and size {3}.",
                            sector.Name, sector.dwSectorIndex, sector.dwStartAddress, sector.dwSectorSize);
                        return true;
                    }
                }
                _Progress += Progress100 / relevantSectors.Count;
                _Updater.UpdateProgress(Convert.ToInt32(_Progress));
            }

            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>PartialErase_ImageElement: Erasing of image element was successful.");
            return false;
        }

        /// <summary>
        /// Sends a fixed command byte followed by the 32-bit address, least significant byte first.
        /// It returns true if either the configuration select or the command fails.
        /// </summary>
        private static bool EraseSector(SafeDfuHandle hDevice, uint Address, uint sectorSize)
        {
            byte[] buffer = { 0x41, 0x00, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

            buffer[1] = (byte)((Address >> 0) & 0xFF);
            buffer[2] = (byte)((Address >> 8) & 0xFF);
            buffer[3] = (byte)((Address >> 16) & 0xFF);
            buffer[4] = (byte)((Address >> 24) & 0xFF);

            // Configuration 0 is selected again before every sector erase.
            var result = DfuInterop.STDFU_SelectCurrentConfiguration(ref hDevice, 0, 0, 0);
            if (result == (uint)DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError)
            {
                CleanAndWaitForIdle(hDevice, OtherTimeoutInMs);
                // Only the first five bytes of the buffer are sent, the command byte and the
                // address, so the trailing 0xFF bytes never reach the device.
                result = DfuInterop.STDFU_Dnload(ref hDevice, buffer, 5, 0);
                if (result == (uint)DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError)
                {
                    int timeout = (int)(sectorSize / 1000) * EraseTimeoutInMsPerKilobyte;
                    CleanAndWaitForIdle(hDevice, timeout);
                }
                else
                {
                    RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>EraseSector: Erase command failed for address {0} and size {1}", Address, sectorSize);
                    return true;
                }
            }
            else
            {
                RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>EraseSector: Failed to select current configuration for address {0} and size {1}", Address, sectorSize);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same structure as PartialErase_Image: it splits progress per element, stops at the first
        /// failure and returns true on failure.
        /// </summary>
        private bool Download_Image(SafeDfuHandle hDevice, List<DfuImageElement> ImgElems, ushort MaxWriteBlockSize, double Progress100)
        {
            var fail = false;
            foreach (var ImgElem in ImgElems)
            {
                fail = Download_ImageElement(hDevice, ImgElem, MaxWriteBlockSize, Progress100 / ImgElems.Count);

                if (fail)
                    break;
            }

            return fail;
        }

        private bool Download_ImageElement(SafeDfuHandle hDevice, DfuImageElement ImgElem, ushort MaxWriteBlockSize, double Progress100)
        {
            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>Download_ImageElement: Writing image element with starting address {0} and size {1}.", ImgElem.Address, ImgElem.Size);

            // The address pointer is set to the element's start before its blocks are written, so
            // the blocks land from that address onward.
            var fail = SetAddressPointer(hDevice, ImgElem.Address);
            if (fail)
                return true;

            // lastBlock is inclusive. A 2048-byte element with 1024-byte blocks gives lastBlock 1,
            // so two blocks are sent; a 2049-byte element adds a third, padded block.
            var lastBlock = (ImgElem.Size - 1) / _MaxBlockSize.Value;

            for (var BlockNum = 0; BlockNum <= lastBlock; BlockNum++)
            {
                // Block n takes bytes n*size to (n+1)*size of the element data. A short final
                // block is padded with 0xFF up to the full block size; with 1024-byte blocks and a
                // 2049-byte element, the third block holds 1 data byte and 1023 bytes of 0xFF.
                var data = ImgElem.Data.Skip(MaxWriteBlockSize*BlockNum).Take((int) MaxWriteBlockSize).ToArray();
                if (data.Length < MaxWriteBlockSize)
                {
                    var start = data.Length;
                    Array.Resize(ref data, (int)MaxWriteBlockSize);

                    for (int i = start; i < MaxWriteBlockSize; i++)
                    {
                        data[i] = 0xFF;
                    }
                }

                fail = WriteBlock(hDevice, data, BlockNum);
                if (fail)
                    return true;

                // Each block adds Progress100 divided by the block count, lastBlock + 1.
                _Progress += Progress100 / (lastBlock + 1);
                _Updater.UpdateProgress(Convert.ToInt32(_Progress));
            }

            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>Download_ImageElement: Success writing image element with starting address {0} and size {1}.", ImgElem.Address, ImgElem.Size);
            return false;
        }

        /// <summary>
        /// Waits for idle, sends the block, and then waits up to ProgramTimeoutInMs. The block
        /// number sent to the device is the loop index plus two, and ReadBlock uses the same
        /// offset.
        /// </summary>
        private static bool WriteBlock(SafeDfuHandle hDevice, byte[] Data, int BlockNumber)
        {
            CleanAndWaitForIdle(hDevice, OtherTimeoutInMs);
            var status = DfuInterop.STDFU_Dnload(ref hDevice, Data, (uint)Data.Length, (ushort)(BlockNumber + 2));
            if (status == (uint) DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError)
                CleanAndWaitForIdle(hDevice, ProgramTimeoutInMs);
            else
            {
                RcDLog.Logger.LogEvent(LogEventType.Error, 0, "DfuEraseDownloadUpload>WriteBlock: Error occured while trying to write blocknumber {0} of size {1}.", BlockNumber, Data.Length);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only if every element verifies and stops at the first mismatch. With an
        /// empty list it returns false.
        /// </summary>
        private bool Verify_Image(SafeDfuHandle hDevice, List<DfuImageElement> ImgElems, double Progress100)
        {
            var success = false;
            foreach (var ImgElem in ImgElems)
            {
                success = Verify_ImageElement(hDevice, ImgElem, Progress100 / ImgElems.Count);
                if (!success)
                    break;
            }

            return success;
        }

        /// <summary>
        /// Sets the address pointer to the element's start, reads back whole blocks and compares
        /// only the first Size bytes. The 0xFF padding written after the data is therefore not
        /// checked.
        /// </summary>
        private bool Verify_ImageElement(SafeDfuHandle hDevice, DfuImageElement ImgElem, double Progress100)
        {
            var success = false;
            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>Verify_ImageElement: Verifying image element with starting address {0} and size {1}.", ImgElem.Address, ImgElem.Size);

            var fail = SetAddressPointer(hDevice, ImgElem.Address);
            if (fail)
                return success;

            var lastBlock = (ImgElem.Size - 1) / _MaxBlockSize.Value;
            var deviceData = Upload(hDevice, lastBlock, Progress100);
            // A null result means some block read failed, and that counts as a verification
            // failure.
            if (deviceData == null)
                return success;

            for (var i = 0; i < ImgElem.Size; i++)
            {
                if (deviceData[i] != ImgElem.Data[i])
                {
                    RcDLog.Logger.LogEvent(LogEventType.Error, 0, "DfuEraseDownloadUpload>Verify_ImageElement: Mismatch at byte {0}. Read value {1} from the device which does not match the value, {2}, from the image element.", i, deviceData[i], ImgElem.Data[i]);
                    return success;
                }
            }

            RcDLog.Logger.LogEvent(LogEventType.Information, 0, "DfuEraseDownloadUpload>Verify_ImageElement: Success verifying image element with starting address {0} and size {1}.", ImgElem.Address, ImgElem.Size);
            success = true;
            return success;
        }

        /// <summary>
        /// Reads blocks 0 to LastBlock into one buffer of (LastBlock + 1) * block size bytes. It
        /// returns null as soon as any block read fails and adds one progress share per block read.
        /// </summary>
        private byte[] Upload(SafeDfuHandle hDevice, int LastBlock, double Progress100)
        {
            var bufferAll = new byte[(LastBlock + 1) * _MaxBlockSize.Value];

            for (var BlockNum = 0; BlockNum <= LastBlock; BlockNum++)
            {
                var dataRead = ReadBlock(hDevice, BlockNum);
                if (dataRead == null)
                    return null;

                // Each read block is copied into its own slot at BlockNum * block size, in the
                // order the blocks were read.
                Array.Copy(dataRead, 0, bufferAll, BlockNum * _MaxBlockSize.Value, _MaxBlockSize.Value);

                _Progress += Progress100 / (LastBlock + 1);
                _Updater.UpdateProgress(Convert.ToInt32(_Progress));
            }

            return bufferAll;
        }

        /// <summary>
        /// Reads one full block at the same plus-two block number used by WriteBlock. It returns
        /// null on a non-success status after logging that status.
        /// </summary>
        private byte[] ReadBlock(SafeDfuHandle hDevice, int BlockNumber)
        {
            var dataRead = new byte[_MaxBlockSize.Value];
            CleanAndWaitForIdle(hDevice, OtherTimeoutInMs);
            var status = DfuInterop.STDFU_Upload(ref hDevice, dataRead, (uint)dataRead.Length, (ushort)(BlockNumber + 2));
            if (status == (uint) DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError)
                CleanAndWaitForIdle(hDevice, OtherTimeoutInMs);
            else
            {
                RcDLog.Logger.LogEvent(LogEventType.Error, 0,
                    "DfuEraseDownloadUpload>ReadBlock: Error {2} occured while trying read blocknumber {0} of max block size {1}.", BlockNumber,
                    _MaxBlockSize, status);
                dataRead = null;
            }

            return dataRead;
        }

        /// <summary>
        /// Sends a fixed command byte and the 32-bit address, least significant byte first, waiting
        /// for idle before and after. It returns true on failure. The bitmasks keep each byte
        /// within range even when Address is negative.
        /// </summary>
        private static bool SetAddressPointer(SafeDfuHandle hDevice, int Address)
        {
            CleanAndWaitForIdle(hDevice, OtherTimeoutInMs);

            var data = new byte[5];
            data[0] = 0x21;
            data[1] = (byte)(Address & 0xFF);
            data[2] = (byte)((Address >> 8) & 0xFF);
            data[3] = (byte)((Address >> 16) & 0xFF);
            data[4] = (byte)((Address >> 24) & 0xFF);
            var status = DfuInterop.STDFU_Dnload(ref hDevice, data, 5, 0);
            if (status == (uint) DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError)
            {
                CleanAndWaitForIdle(hDevice, OtherTimeoutInMs);
                return false;
            }
            RcDLog.Logger.LogEvent(LogEventType.Error, 0, "DfuEraseDownloadUpload>SetAddressPointer: Error occured while trying to set address {0}.", Address);
            return true;
        }

        /// <summary>
        /// Polls by clearing the status and reading it again until the device reports idle. When
        /// the timeout expires a single log entry is written and polling stops.
        /// </summary>
        private static void CleanAndWaitForIdle(SafeDfuHandle hDevice, int timeOut) {
            var dfu_status = new DfuInterop.DFU_Status();
            var stopWatch = new Stopwatch();

            // The first status read happens before the stopwatch starts, so a device that is
            // already idle returns at once without a clear.
            DfuInterop.STDFU_GetStatus(ref hDevice, out dfu_status);
            stopWatch.Start();
            while (dfu_status.bState != (byte) DfuInterop.EDfuStatus.DfuIdleState)
            {
                DfuInterop.STDFU_ClrStatus(ref hDevice);
                DfuInterop.STDFU_GetStatus(ref hDevice, out dfu_status);
                // The timeout is checked only after a clear and a status read. The method returns
                // nothing, so callers carry on in the same way whether or not idle was reached.
                if (stopWatch.ElapsedMilliseconds > timeOut)
                {
                    RcDLog.Logger.LogEvent(LogEventType.Error, 0, "DfuEraseDownloadUpload>CleanAndWaitForIdle - Timeout of {0} ms expired.", stopWatch.ElapsedMilliseconds);
                    break;
                }
            }
            stopWatch.Stop();
        }
    }
}
