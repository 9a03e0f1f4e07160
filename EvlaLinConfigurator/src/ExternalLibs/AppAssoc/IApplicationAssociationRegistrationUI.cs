using System.Runtime.InteropServices;

namespace EvlaLinConfigurator.ExternalLibs.AppAssoc
{
    /// <summary>
    /// The Windows shell interface that opens the "Set Program Associations" page of Default
    /// Programs for a registered application.
    /// </summary>
    [ComImport]
    [Guid("1f76a169-f994-40ac-8fc8-0959e8874710")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IApplicationAssociationRegistrationUI
    {
        void LaunchAdvancedAssociationUI([MarshalAs(UnmanagedType.LPWStr)] string appRegistryName);
    }
}
