using System;
using ZenteVel.ConfigMng;
using ZenteVel.Memory;

namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// Fill the repeat group array with default bytes
    /// </summary>
    public class DefaultsRepeatGroupFill : IRepeatGrpFill
    {
        /// <summary>
        /// Repeat group utility
        /// </summary>
        readonly IRepeatGrpUtil _Util;

        /// <summary>
        /// Parent source of confirguation container
        /// </summary>
        readonly IFindControl _ParentSrc;

        /// <summary>
        /// If this backup check is available, check this as the alternate fill pattern
        /// </summary>
        readonly IRepeatGrpFill _CheckAlternate;

        /// <summary>
        /// List of defaults
        /// </summary>
        byte[] _Defaults;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Util">Utility used to create a configuration container</param>
        /// <param name="ParentSource">Parent that owns configuration container</param>
        public DefaultsRepeatGroupFill(IRepeatGrpUtil Util, IFindControl ParentSource)
        {
            _Util = Util;
            _ParentSrc = ParentSource;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Util">Utility used to create a configuration container</param>
        /// <param name="ParentSource">Parent that owns configuration container</param>
        /// <param name="Backup">If this backup check is available, check this as the alternate fill pattern</param>
        public DefaultsRepeatGroupFill(IRepeatGrpUtil Util, IFindControl ParentSource,
            IRepeatGrpFill Backup)
        {
            _Util = Util;
            _ParentSrc = ParentSource;
            _CheckAlternate = Backup;
        }

        /// <summary>
        /// Create defaults array used for checking/filling
        /// </summary>
        void CreateDefaults()
        {
            // The defaults are built lazily from a single formatted group and cached for later
            // Fill and Check calls.
            Mem Info = _Util.CreateHost(_ParentSrc, 1).GetInfoForWrite(null);
            Info.Format(false);
            _Defaults = Info.ConvertToByteArray();
        }

        /// <summary>
        /// Fill the array with a prepared pattern
        /// </summary>
        /// <param name="ArrayToFill">Array to have pattern written to it</param>
        public void Fill(byte[] ArrayToFill)
        {
            // Null or empty arrays are left as they are and do not trigger building the defaults.
            if (ArrayToFill != null && ArrayToFill.Length > 0)
            {
                if (_Defaults == null)
                    CreateDefaults();

                // Validate the arrays contain same size
                if (ArrayToFill.Length % _Defaults.Length != 0)
                {
                    // The cached defaults are dropped before throwing, so the next call builds
                    // them again.
                    _Defaults = null;
                    throw new InvalidOperationException("ArrayToFill needs to be evenly divisible by the fill array.");
                }

                // The pattern repeats across the whole array. A 12-byte array with a 4-byte
                // pattern is written 3 times.
                for (int i = 0; i < ArrayToFill.Length; i += _Defaults.Length)
                    Array.Copy(_Defaults, 0, ArrayToFill, i, _Defaults.Length);
            }
        }

        /// <summary>
        /// Check the data if it has been filled with my pattern
        /// </summary>
        /// <param name="Position">Item in the array to be check</param>
        /// <param name="Data">Array or string containing data to be checked</param>
        /// <returns>
        /// "true" if the Data matches internal pattern.
        /// When a backup check is provided, "true" if match to internal or backup check pattern.
        /// "false" if the Data does not match either pattern.
        /// </returns>
        public bool Check(int Position, byte[] Data)
        {
            bool IsDefaults = true;

            // Null or empty data counts as a match without checking the alternate, since
            // IsDefaults stays true.
            if (Data != null && Data.Length > 0)
            {
                if (_Defaults == null)
                    CreateDefaults();

                // Validate the arrays contain same size
                if (Data.Length != _Defaults.Length)
                {
                    // Data must be exactly one group long, not a multiple of it, unlike Fill.
                    _Defaults = null;
                    throw new InvalidOperationException("Data needs to be the same size as the fill array.");
                }

                // Compare the bytes
                for (int i = 0; i < Data.Length; i++)
                {
                    if (Data[i] != _Defaults[i])
                    {
                        IsDefaults = false;
                        break;
                    }
                }
            }

            // Check the alternate fill pattern if available
            if (!IsDefaults && _CheckAlternate != null)
                IsDefaults = _CheckAlternate.Check(Position, Data);

            return IsDefaults;
        }
    }
}
