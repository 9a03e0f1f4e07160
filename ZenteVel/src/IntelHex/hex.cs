/*
 * Converts between lists of DataSegment and Intel HEX text. ConvertTo emits one data record of
 * type 00 per segment, writes each address as four hex digits, and ends with the end-of-file
 * record. ConvertFrom reads records line by line, verifies each checksum, and collects segments
 * until the end-of-file record or the end of the stream.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ZalnoRix.Main;

namespace ZenteVel.IntelHex
{
    public class hex
    {
        public string ConvertTo(List<DataSegment> Data)
        {
            string hexps = null;
            foreach (DataSegment datum in Data)
            {
                // Each record is ':' followed by byte count, address, type 00, data and checksum;
                // for example, two bytes 01 02 at 0x0100 give :020100000102FA.
                hexps = hexps + ":" + datum.Length.ToString("X2", CultureInfo.InvariantCulture) +
                        datum.StartAddress.ToString("X4", CultureInfo.InvariantCulture) + "00" +
                        ConvertBytesToHexStr(datum.Bytes, datum.Length) + CalculateChecksum(datum, 0) +
                        Environment.NewLine;
            }
            // Fixed end-of-file record; its checksum FF is the complement of its only nonzero
            // field, 01.
            hexps += ":00000001FF";
            return hexps;
        }

        public List<DataSegment> ConvertFrom(Stream Str)
        {
            using (StreamReader strr = new StreamReader(Str, Encoding.UTF8))
            {
                List<DataSegment> strl = new List<DataSegment>();
                DataSegment record;
                // Reading stops at the first null record: at the end of the stream or at an
                // end-of-file record, so later lines are not read. A line without ':' or with a
                // checksum mismatch throws InvalidDataException rather than give part of the data.
                do
                {
                    record = ExtractRecord(strr);
                    DataSegment.Add(record, strl);
                } while (record != null);

                return strl;
            }
        }

        private string ConvertBytesToHexStr(byte[] Data, int PacketLength)
        {
            string hexps = null;
            for (int i = 0; i < PacketLength; i++)
            {
                hexps = hexps + Data[i].ToString("X2", CultureInfo.InvariantCulture);
            }
            return hexps;
        }

        private string CalculateChecksum(DataSegment Datum, byte Record)
        {
            // Sums the count, the address high and low bytes, the record type and the data bytes,
            // then negates the low byte. Example: count 2, address 0x0100 and bytes 01 02 sum to
            // 6, which gives FA.
            var checksum = Datum.Length + Datum.StartAddress / 256 + (Datum.StartAddress & 0xFF) + Record;
            foreach (byte b in Datum.Bytes)
            {
                checksum += b;
            }


            var a = 0x100 - (checksum & 0xFF) & 0xFF;
            return a.ToString("X2", CultureInfo.InvariantCulture);
        }

        private DataSegment ExtractRecord(StreamReader Str)
        {
            // Peek returns a negative value at the end of the stream, and the resulting null ends
            // the loop in ConvertFrom.
            if (Str.Peek() < 0) return null;

            string data = Str.ReadLine();

            if (data[0] != ':') throw new InvalidDataException("Intel HEX line without ':'.");

            // The last two characters hold the stored checksum; Checksum recomputes it from all
            // byte pairs between ':' and those characters.
            byte checksum = Convert.ToByte(data.Substring(data.Length - 2, 2), 16);
            if (Checksum(data) != checksum) throw new InvalidDataException("Intel HEX checksum mismatch.");

            // Fixed field positions after ':' are count at 1-2, address at 3-6, type at 7-8, and
            // data from 9.
            string recordType = data.Substring(7, 2);

            if (recordType == "01") return null; //EOF

            DataSegment record = new DataSegment();

            record.StartAddress = Convert.ToInt32(data.Substring(3, 4), 16);
            record.Length = Convert.ToInt32(data.Substring(1, 2), 16);
            record.Bytes = StringToBytes(data.Substring(9, record.Length * 2));
            return record;
        }

        private byte Checksum(string Record)
        {
            byte checksum = 0;
            // Starts after ':' and stops before the stored checksum. Byte addition wraps modulo
            // 256, so only the low byte of the sum remains.
            for (int i = 1; i < Record.Length - 2; i += 2)
            {
                checksum += Convert.ToByte(Record.Substring(i, 2), 16);
            }


            int retval = (0x100 - (checksum & 0xFF)) & 0xFF;

            return (byte) retval;
        }

        private byte[] StringToBytes(string Str)
        {
            byte[] bytes = new byte[Str.Length / 2];
            for (int i = 0; i < Str.Length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(Str.Substring(i, 2), 16);
            }
            return bytes;
        }
    }
}
