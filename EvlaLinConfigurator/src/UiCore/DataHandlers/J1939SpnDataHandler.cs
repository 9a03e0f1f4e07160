using System;
using System.Xml.Linq;
using System.Collections.Generic;
using ZenteVel.Memory;
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using ZenteVel.Utility;

namespace EvlaLinConfigurator.UiCore.DataHandlers
{
    /// <summary>
    /// Data handler implementation which is in charge of processing raw J1939 SPN numbers and
    /// transforming them into human-readable SPNs.
    /// </summary>
    internal class J1939SpnDataHandler : IDataHandler
    {
        #region Fields

        /// <summary>
        /// The configuration information for the data handler.
        /// </summary>
        private XElement _ConfigInfo;
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor which accepts the XML node with the configuration information
        /// for the data handler.
        /// </summary>
        /// <param name="ConfigInfo">The XML node with the configuration information.</param>
        public J1939SpnDataHandler(XElement ConfigInfo)
        {
            _ConfigInfo = ConfigInfo;
        }
        #endregion

        #region Private Members
        /// <summary>
        /// It transforms the raw SPN into a regular SPN.
        /// </summary>
        /// <param name="Data">The raw bytes of the SPN.</param>
        /// <param name="RemoteData">The data segment for reference data.</param>
        /// <param name="RemoteHost">The source for finding controls in the UI.</param>
        /// <param name="Spn">The resulting SPN.</param>
        /// <returns>True if the conversion was successful, otherwise false.</returns>
        private bool J1939SpnHandler(byte[] Data, Mem RemoteData, IFindControl RemoteHost, out int Spn)
        {
            /*
             * Something that was discovered in regard to J1939 SPN ordering semantic is that
             * it does not exist any relation between the device DataLink format and the SPN
             * transmission order. Demystifying this, ECU manufacturers tend to transmit
             * the J1939 SPN numbers in a format in accordance with the DataLink format.
             * Thus, an ECU with Intel DataLink format would tend to transmit
             * the SPNs in a LSB-MSB fashion.
             * 
             * Therefore, this data handler assumes that the SPN is tranmitted with the same
             * bytes ordering of the system's DataLinker. However, there could exist
             * some cases in which the ECU manufacturer used a different semantic for
             * transmitting the SPNs. Thus, it is necessary to check for the byte-reversing
             * field in the DBC entry of the message which contains the SPN
             * (SignalStartBit is the field in question).
             */

            int method = GetConversionMethod(Data, RemoteData, RemoteHost);

            // RawSpn starts as the input bytes and is replaced only when a RawSpnValue handler
            // chain is configured; without it the SPN is composed straight from Data.
            byte[] RawSpn = Data;

            // Check if there was specified codified SPN.
            XElement Src = _ConfigInfo.Element("RawSpnValue");
            if (Src != null)
            {
                // The RawSpnValue children run as one handler sequence on the original bytes, and
                // their output becomes the bytes that ProcessSpn reads.
                DataHandlerFactory factory = new DataHandlerFactory(
                    new List<XElement>(Src.Elements()));
                RawSpn = ValConvert.ToByteArray(
                    factory.Convert(RemoteData, RemoteHost, new ByteArrayVal(Data)));
            }

            // Compose the SPN.
            Spn = ProcessSpn(RawSpn, method);

            // This always returns true, so Convert never sees a failed conversion; a bad input
            // shows up as an exception or an odd SPN number instead.
            return true;
        }

        /// <summary>
        /// The SPN is built-up from the raw bytes depending on the conversion method.
        /// </summary>
        /// <param name="RawSpn">The raw SPN bytes.</param>
        /// <param name="ConversionMethod">The conversion method.</param>
        /// <returns>The SPN.</returns>
        private int ProcessSpn(byte[] RawSpn, int ConversionMethod)
        {
            // Check if the SPN has no shifting, if so the generation is easy.
            if (ConversionMethod > 2 || ConversionMethod == 0)
            {
                // Methods 3 and 4 read the bytes as one unsigned number with no bit shuffling.
                // Method 0 (uncorrectable) leaves the SPN unchanged, read the same way.
                return (int)Numbers.BytesToUInt(RawSpn);
            }

            // In case that the SPN has shifting, it is necessary to examine the conversion method,
            // in addition only bytes 0 and 1 are moved, byte 2 is placing the last 3 bits of the SPN.
            int spn = RawSpn[2] & 0x07;
            // Both shifted layouts need at least three bytes, because byte 2 is always read; a
            // shorter array throws IndexOutOfRangeException.
            if (ConversionMethod == 1)
            {
                // Bit7(b0)     b1  b2  b3  b4  b5  b6  Bit0(b7)        ; Bit0(b0)     b1  b2  b3  b4  b5  b6  Bit7(b7)
                // S18[18]      S16 S15 S14 S13 S12 S11 S10             ; S9           S8  S7  S6  S5  S4  S3  S2
                // b0           b1                                      ; b2           b3  b4                      ;
                // S9           S7  S6  S5  S4  S3  S2  S1              ; S8           S16 S15 S14 S13 S12 S11 S10 

                spn += RawSpn[0] << 11;
                // Example for method 1: bytes {0x01, 0x02, 0x05} give (1 << 11) + (2 << 3) + 5 =
                // 2048 + 16 + 5 = 2069.
                spn += RawSpn[1] << 3;
            }
            else if (ConversionMethod == 2)
            {
                // Bit0(b0)     b1  b2  b3  b4  b5  b6  Bit7(b7)        ; Bit7(b0)     b1  b2  b3  b4  b5  b6  Bit0(b7)
                // S9           S8  S7  S6  S5  S4  S3  S2              ; S18[18]      S16 S15 S14 S13 S12 S11 S10
                // b0           b1                                      ; b2           b3  b4                      ;
                // S18[18]      S16 S15 S14 S13 S12 S11 S10             ; S9           S8  S7  S6  S5  S4  S3  S2

                spn += RawSpn[0] << 3;
                // Method 2 swaps the roles of bytes 0 and 1: bytes {0x02, 0x01, 0x05} also give (2
                // << 3) + (1 << 11) + 5 = 2069.
                spn += RawSpn[1] << 11;
            }

            // The final step is to copy the last 3 bits of the 3rd byte.
            // There is no need for shifting the last 3 bits since there is
            // no change in bit ordering for these 3 bits.

            return spn;
        }

        /// <summary>
        /// It obtains the conversion method. This is a reference to the endianness and the indicator
        /// for uncorrectable.
        /// </summary>
        /// <param name="Data">The raw SPN bytes.</param>
        /// <param name="RemoteData">The data segment for references.</param>
        /// <param name="RemoteHost">The data source for finding UI controls.</param>
        /// <returns>The conversion method.</returns>
        private int GetConversionMethod(byte[] Data, Mem RemoteData, IFindControl RemoteHost)
        {
            // With no CmBit element the parameter counts as correctable with byte order read from
            // config (cm_bit 1), so ConversionMethodValue must then exist or Element(...) returns
            // null and the lookup throws.
            int cm_bit = 1;
            if (_ConfigInfo.Element("CmBit") != null)
            {
                DataHandlerFactory Factory = new DataHandlerFactory(
                    new List<XElement>(_ConfigInfo.Element("CmBit").Elements()));
                cm_bit = ValConvert.ToInt(Factory.Convert(RemoteData, RemoteHost, new ByteArrayVal(Data)));
            }

            // If the parameter is uncorrectable the SPN will not change.
            if (cm_bit != 0 && cm_bit != 1)
            {
                // Any CmBit result other than 0 or 1 marks the SPN as uncorrectable, and method 0
                // is returned.
                return 0;
            }

            // If the parameter is correctable, a conversion take place.
            if (cm_bit == 0)
            {
                // cm_bit 0 picks method 4, the plain unshifted read, and skips the
                // ConversionMethodValue lookup.
                return 4;
            }

            DataHandlerFactory factory = new DataHandlerFactory(
                new List<XElement>(_ConfigInfo.Element("ConversionMethodValue").Elements()));
            Val val = factory.Convert(RemoteData, RemoteHost, new ByteArrayVal(Data));
            int method = 4;

            // If the byte order value cannot be obtained, the default conversion method is selected.
            method = ValConvert.ToInt(val);
            // Only raw values 0 to 2 are accepted; anything else falls back to method 0, so the
            // initial 4 assigned to method is always overwritten.
            if (method < 0 || method > 2)
            {
                return 0;
            }

            // Shifting by one maps raw values 0, 1 and 2 onto methods 1, 2 and 3, so a raw 2 ends
            // up on the unshifted path.
            method++;
            return method;
        }

        /// <summary>
        /// Composes the raw SPN.
        /// </summary>
        /// <param name="Spn">The SPN number.</param>
        /// <param name="ConversionMethod">The conversion method.</param>
        /// <returns>The raw SPN bytes.</returns>
        private byte[] GenerateRawSpn(int Spn, int ConversionMethod)
        {
            byte[] data = new byte[3];

            // Method 0 writes three zero bytes, so an uncorrectable SPN cannot be written back.
            if (ConversionMethod == 0)
            {
                return data;
            }

            if (ConversionMethod == 1)
            {
                // Bit7(b0)     b1  b2  b3  b4  b5  b6  Bit0(b7)        ; Bit0(b0)     b1  b2  b3  b4  b5  b6  Bit7(b7)
                // S18[18]      S16 S15 S14 S13 S12 S11 S10             ; S9           S8  S7  S6  S5  S4  S3  S2
                // b0           b1                                      ; b2           b3  b4                      ;
                // S9           S7  S6  S5  S4  S3  S2  S1              ; S8           S16 S15 S14 S13 S12 S11 S10 

                data[0] = (byte)((Spn >> 11) & 0xFF);
                // This mirrors ProcessSpn method 1: SPN 2069 gives {0x01, 0x02, 0x05}. Masking
                // with 0xFF keeps only 8 bits per byte, so SPN bits above bit 18 are dropped.
                data[1] = (byte)((Spn >> 3) & 0xFF);
                data[2] = (byte)(Spn & 0x07 );
            }
            else if (ConversionMethod == 2)
            {
                // Bit0(b0)     b1  b2  b3  b4  b5  b6  Bit7(b7)        ; Bit7(b0)     b1  b2  b3  b4  b5  b6  Bit0(b7)
                // S9           S8  S7  S6  S5  S4  S3  S2              ; S18[18]      S16 S15 S14 S13 S12 S11 S10
                // b0           b1                                      ; b2           b3  b4                      ;
                // S18[18]      S16 S15 S14 S13 S12 S11 S10             ; S9           S8  S7  S6  S5  S4  S3  S2 

                data[0] = (byte)((Spn >> 3) & 0xFF);
                // This mirrors ProcessSpn method 2: SPN 2069 gives {0x02, 0x01, 0x05}.
                data[1] = (byte)((Spn >> 11) & 0xFF);
                data[2] = (byte)(Spn & 0x07 );
            }
            else
            {
                // Methods 3 and 4 write little-endian with only 19 bits kept: SPN 2069 gives
                // {0x15, 0x08, 0x00}.
                data[0] = (byte)(Spn & 0xFF);
                data[1] = (byte)((Spn >> 8) & 0xFF);
                data[2] = (byte)((Spn >> 16) & 0x07);
            }
            
            return data;
        }
        #endregion

        #region IConversion Members
        /// <summary>
        /// Converts ByteArrayVal to IntVal.
        /// </summary>
        /// <param name="RemoteData">The data segment for references data.</param>
        /// <param name="RemoteHost">The host for finding other controls in the UI.</param>
        /// <param name="Value">Represents the raw data val from the DBC file.</param>
        /// <returns>Returns the IntVal with the calculated value.</returns>
        public Val Convert(
            Mem RemoteData,
            IFindControl RemoteHost,
            Val Value)
        {
            int spn;

            // The success flag from the handler is ignored; only the out value is used.
            J1939SpnHandler(ValConvert.ToByteArray(Value), RemoteData, RemoteHost, out spn);

            return new IntVal(spn);
        }

        /// <summary>
        /// Converts IntVal to ByteArrayVal.
        /// </summary>
        /// <param name="RemoteData">The data segment for references data.</param>
        /// <param name="RemoteHost">The host for finding other controls in the UI.</param>
        /// <param name="Value">Represents the SPN val to be converted.</param>
        /// <returns>Returns the ByteArrayVal with the calculated value.</returns>
        public Val ConvertBack(
            Mem RemoteData, 
            IFindControl RemoteHost, 
            Val Value)
        {
            // The method is worked out from the incoming value turned into bytes, so the CmBit and
            // ConversionMethodValue handlers see the SPN value rather than the stored raw bytes.
            int method = GetConversionMethod(ValConvert.ToByteArray(Value), RemoteData, RemoteHost);

            return new ByteArrayVal(GenerateRawSpn(ValConvert.ToInt(Value), method));
        }
        #endregion
    }
}
