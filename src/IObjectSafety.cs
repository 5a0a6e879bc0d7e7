using System;
using System.Runtime.InteropServices;
namespace LorveVel
{
    // Interface that allows a control to represent itself as Safe For Scripting/Initialization.
    // This interface is used by controls that wish to represent to client software that they are safe
    // to be Initialized from a PersistXXX interface or if they are safe to run scripts.
    [ComImport]
    [Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectSafety
    {
        // Retrieves the safety options supported by an object and the options currently set on the object.
        void GetInterfaceSafetyOptions(
                                        [In] ref Guid riid,
                                        out int pdwSupportedOptions,
                                        out int pdwEnabledOptions
                                        );

        // Enables the caller to set safety options on an object.
        void SetInterfaceSafetyOptions(
                                        [In] ref Guid riid,
                                        [In] int pdwSupportedOptions,
                                        [In] int pdwEnabledOptions
                                        );
    }
    // IObjectSafetyEnums are used as flags in the definition for IObjectSafety interface
    public class IObjectSafetyEnums
    {
        // Indicates that the object is safe for calling.
        public const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        // Indicates that the object is safe for initializing.
        public const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;
    }
}
