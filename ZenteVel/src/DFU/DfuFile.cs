using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZenteVel.Logging;
using ZenteVel.Versioning;

namespace ZenteVel.DFU
{
    /// <summary>
    /// A DfuSe firmware file. Layout, all numbers little endian:
    /// an 11-byte prefix ("DfuSe", version 1, image size, number of targets); each target a
    /// 274-byte prefix ("Target", alternate setting, named flag, 255-byte name, size of its
    /// elements, number of elements) followed by its image elements (address, size, data);
    /// and the 16-byte DFU suffix (bcdDevice, idProduct, idVendor, bcdDFU, "UFD", length 16,
    /// CRC32 of every byte before the CRC).
    /// </summary>
    public class DfuFile : IDisposable
    {
        private const int PrefixLength = 11;
        private const int TargetPrefixLength = 274;
        private const int SuffixLength = 16;

        private MemoryStream _Stream;
        private readonly List<DfuImageElement> _ImageElements = new List<DfuImageElement>();
        private bool _IsValid;
        private int _VID;
        private int _PID;
        private FwVersion _Version;

        /// <summary>
        /// The whole stream is read by Init, whatever its position; the stream is disposed with
        /// this object.
        /// </summary>
        public DfuFile(MemoryStream DfuStream)
        {
            _Stream = DfuStream;
        }

        /// <summary>
        /// The image elements of every target, in file order.
        /// </summary>
        public List<DfuImageElement> ImageElements
        {
            get { return _ImageElements; }
        }

        /// <summary>
        /// idVendor of the suffix; 0 until a file with a DFU suffix has been read.
        /// </summary>
        public int VID
        {
            get { return _VID; }
        }

        /// <summary>
        /// idProduct of the suffix; 0 until a file with a DFU suffix has been read.
        /// </summary>
        public int PID
        {
            get { return _PID; }
        }

        /// <summary>
        /// bcdDevice of the suffix, read as the device reports its version number: the high byte
        /// is the major and the low byte the minor part, each as BCD (0x0123 gives 1.23).
        /// </summary>
        public FwVersion Version
        {
            get { return _Version; }
        }

        /// <summary>
        /// Parses the file. Once the DFU suffix is found, its version, PID and VID are read; a file
        /// that is malformed or whose CRC does not match is left invalid with no image elements.
        /// </summary>
        public void Init()
        {
            _ImageElements.Clear();
            _IsValid = false;
            byte[] file = _Stream.ToArray();
            int suffix = file.Length - SuffixLength;

            if (suffix < PrefixLength || Encoding.ASCII.GetString(file, suffix + 8, 3) != "UFD" || file[suffix + 11] != SuffixLength)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "DfuFile>Init: No DFU suffix.");
                return;
            }

            _Version = new FwVersion(FromBcd(file[suffix + 1]), FromBcd(file[suffix]));
            _PID = BitConverter.ToUInt16(file, suffix + 2);
            _VID = BitConverter.ToUInt16(file, suffix + 4);

            if (Crc32(file, file.Length - 4) != BitConverter.ToUInt32(file, file.Length - 4))
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "DfuFile>Init: CRC does not match.");
                return;
            }

            if (!ReadTargets(file, suffix))
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "DfuFile>Init: Invalid DfuSe prefix, target or image element.");
                _ImageElements.Clear();
                return;
            }

            _IsValid = true;
        }

        /// <summary>
        /// True once Init has read a well formed file whose CRC matches.
        /// </summary>
        public bool IsDfuFileValid()
        {
            return _IsValid;
        }

        /// <summary>
        /// True when the file is valid and made for the given vendor id.
        /// </summary>
        public bool IsDfuFileValid(int Vid)
        {
            return _IsValid && _VID == Vid;
        }

        public void Dispose()
        {
            if (_Stream != null)
            {
                _Stream.Dispose();
                _Stream = null;
            }
        }

        /// <summary>
        /// Adds the image elements of every target; the targets must end exactly at the suffix.
        /// </summary>
        private bool ReadTargets(byte[] File, int SuffixStart)
        {
            if (Encoding.ASCII.GetString(File, 0, 5) != "DfuSe" || File[5] != 1)
            {
                return false;
            }

            long pos = PrefixLength;
            for (int target = 0; target < File[10]; target++)
            {
                if (pos + TargetPrefixLength > SuffixStart || Encoding.ASCII.GetString(File, (int)pos, 6) != "Target")
                {
                    return false;
                }

                long end = pos + TargetPrefixLength + BitConverter.ToUInt32(File, (int)pos + 266);
                uint elements = BitConverter.ToUInt32(File, (int)pos + 270);
                pos += TargetPrefixLength;
                if (end > SuffixStart)
                {
                    return false;
                }

                for (uint element = 0; element < elements; element++)
                {
                    if (pos + 8 > end)
                    {
                        return false;
                    }

                    int address = BitConverter.ToInt32(File, (int)pos);
                    long size = BitConverter.ToUInt32(File, (int)pos + 4);
                    pos += 8;
                    if (pos + size > end)
                    {
                        return false;
                    }

                    byte[] data = new byte[size];
                    Array.Copy(File, pos, data, 0, size);
                    _ImageElements.Add(new DfuImageElement(address, (int)size, data));
                    pos += size;
                }

                if (pos != end)
                {
                    return false;
                }
            }

            return pos == SuffixStart;
        }

        private static byte FromBcd(byte Bcd)
        {
            return (byte)(Bcd / 16 * 10 + Bcd % 16);
        }

        /// <summary>
        /// CRC-32 (polynomial 0xEDB88320, start 0xFFFFFFFF) without the final inversion, as the
        /// DFU suffix stores it.
        /// </summary>
        private static uint Crc32(byte[] Data, int Count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < Count; i++)
            {
                crc ^= Data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }

            return crc;
        }
    }
}
