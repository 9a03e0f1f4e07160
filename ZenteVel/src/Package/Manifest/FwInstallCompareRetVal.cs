/*
 * Carries the outcome of a firmware rule check: whether the rule matched and whether the check
 * should be flagged as an error.
 */
using ZenteVel.Versioning;

namespace ZenteVel.Package.Manifest
{
    /// <summary>
    /// As a struct, its default value has both flags false, meaning no match and no error.
    /// </summary>
    public struct FwInstallCompareRetVal
    {
        private readonly bool _Value;
        private readonly bool _IsError;

        public FwInstallCompareRetVal(bool Value, bool IsError)
        {
            _Value = Value;
            _IsError = IsError;
        }

        public bool Value => _Value;

        public bool IsError => _IsError;
    }
}
