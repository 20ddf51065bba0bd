using System;
using Torritix.CommandUpdate.Logging;
using System.IO;
using System.Security.Permissions;
using System.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.CommandUpdate.Utilities
{
    #region WinTrustFileInfo
    /// <summary>
    /// Defines the file information for verification.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustFileInfo
    {
        /// <summary>
        /// The sequential Unicode layout mirrors a native structure, so field order and types must
        /// not change. StructSize holds the marshalled size so the native side can tell which
        /// layout it received.
        /// </summary>
        uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));

        IntPtr pszFilePath;

        /// <summary>
        /// A zero handle means the file is opened from pszFilePath rather than from an already open
        /// handle.
        /// </summary>
        IntPtr hFile = IntPtr.Zero;

        /// <summary>
        /// Left at zero, so no particular subject type is requested.
        /// </summary>
        IntPtr pgKnownSubject = IntPtr.Zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="WinTrustFileInfo"/> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public WinTrustFileInfo(String filePath)
        {
            // The path is copied into unmanaged memory and freed only by the finalizer. The
            // instance must stay reachable for as long as native code holds this pointer.
            pszFilePath = Marshal.StringToCoTaskMemAuto(filePath);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="WinTrustFileInfo"/> class.
        /// </summary>
        ~WinTrustFileInfo()
        {
            // This runs on the finalizer thread at an unspecified time after the object becomes
            // unreachable.
            Marshal.FreeCoTaskMem(pszFilePath);
        }
    }
    #endregion

    #region WinTrustData
    /// <summary>
    /// Defines what WinVerifyTrust verifies and how: one file, no UI, no revocation check.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class WinTrustData
    {
        /// <summary>
        /// The sequential Unicode layout mirrors the native WINTRUST_DATA structure, so field order
        /// and types must not change.
        /// </summary>
        uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
        IntPtr PolicyCallbackData = IntPtr.Zero;
        IntPtr SIPClientData = IntPtr.Zero;
        CertTrustDataUIChoice UIChoice = CertTrustDataUIChoice.None;
        CertTrustDataRevocationChecks RevocationChecks = CertTrustDataRevocationChecks.None;
        CertTrustDataChoice UnionChoice = CertTrustDataChoice.File;

        /// <summary>
        /// The WinTrustFileInfo marshalled into unmanaged memory, freed by the finalizer.
        /// </summary>
        IntPtr FileInfoPtr;
        CertTrustDataStateAction StateAction = CertTrustDataStateAction.Ignore;
        IntPtr StateData = IntPtr.Zero;
        String URLReference = null;
        CertTrustDataProvFlags ProvFlags = CertTrustDataProvFlags.RevocationCheckNone;
        CertTrustDataUIContext UIContext = CertTrustDataUIContext.Execute;

        /// <summary>
        /// Initializes a new instance of the <see cref="WinTrustData"/> class.
        /// </summary>
        /// <param name="fileInfo">The file to verify.</param>
        public WinTrustData(WinTrustFileInfo fileInfo)
        {
            FileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            Marshal.StructureToPtr(fileInfo, FileInfoPtr, false);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="WinTrustData"/> class.
        /// </summary>
        ~WinTrustData()
        {
            Marshal.FreeCoTaskMem(FileInfoPtr);
        }
    }
    #endregion

    #region WinTrust
    /// <summary>
    /// Windows' trust API (wintrust.dll).
    /// </summary>
    internal static class WinTrust
    {
        /// <summary>
        /// No window: WinVerifyTrust shows no UI.
        /// </summary>
        private static readonly IntPtr NoWindow = new IntPtr(-1);

        /// <summary>
        /// WINTRUST_ACTION_GENERIC_VERIFY_V2: verifies a file's Authenticode signature.
        /// </summary>
        private static readonly Guid AuthenticodeVerify = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern WinVerifyTrustResult WinVerifyTrust([In] IntPtr hwnd, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In] WinTrustData pWVTData);

        /// <summary>
        /// Verifies the Authenticode signature of the file: that it is signed, that the signature
        /// matches the file's content and that its chain ends at a trusted root.
        /// </summary>
        public static WinVerifyTrustResult VerifyEmbeddedSignature(string filePath)
        {
            WinTrustFileInfo fileInfo = new WinTrustFileInfo(filePath);
            WinTrustData data = new WinTrustData(fileInfo);
            WinVerifyTrustResult result = WinVerifyTrust(NoWindow, AuthenticodeVerify, data);
            GC.KeepAlive(fileInfo);
            return result;
        }
    }
    #endregion

    #region WinTrustDataUIChoice
    /// <summary>
    /// This enum determines what UI is shown
    /// </summary>
    internal enum CertTrustDataUIChoice : uint
    {
        /// <summary>
        /// Defines the interface to be shown during verificaiton - All
        /// </summary>
        All = 1,

        /// <summary>
        /// Defines the interface to be shown during verificaiton - none
        /// </summary>
        None,

        /// <summary>
        /// Defines the interface to be shown during verificaiton - NoBad
        /// </summary>
        NoBad,

        /// <summary>
        /// Defines the interface to be shown during verificaiton - No Good
        /// </summary>
        NoGood
    }
    #endregion

    #region WinTrustDataUIContext
    /// <summary>
    /// Denotes the context on how the user selected file needs to be trusted 
    /// </summary>
    internal enum CertTrustDataUIContext : uint
    {
        /// <summary>
        /// Defines the context interface to be shown during execute
        /// </summary>
        Execute = 0,

        /// <summary>
        /// Defines the context interface to be shown during install
        /// </summary>
        Install = 1
    }
    #endregion

    #region WinVerifyTrustResult
    /// <summary>
    /// Trust verification result
    /// </summary>
    internal enum WinVerifyTrustResult : uint
    {
        /// <summary>
        /// Trust successful
        /// </summary>
        Success,

        /// <summary>
        /// Trust provider was unkown on the system
        /// </summary>
        ProviderUnknown = 0x800B0001,

        /// <summary>
        /// Action unknown
        /// </summary>
        ActionUnknown = 0x800B0002,

        /// <summary>
        /// Subject form unknown
        /// </summary>
        SubjectFormUnknown = 0x800B0003,

        /// <summary>
        /// Subject not trusted
        /// </summary>
        SubjectNotTrusted = 0x800B0004,

        /// <summary>
        /// Certificate explicitly marked as untrusted
        /// </summary>
        certificateuntrusted = 0x800B0111,

        /// <summary>
        /// The operation was blocked by a local security option setting
        /// </summary>
        localSecurityoptionSetting = 0x80092026,

        /// <summary>
        /// Trust failed becasue the file does not have a signature
        /// </summary>
        NoSignature = 0x800B0100,

        /// <summary>
        /// The chain terminated at a root certificate which is not trusted by the system
        /// </summary>
        UnTrustedRoot = 0x800B0109,

        /// <summary>
        /// The certificate chain could not be built to a trusted root
        /// </summary>
        UntrustedRootChain = 0x800B010A
    }
    #endregion

    #region WinTrustDataStateAction
    /// <summary>
    /// Selects how verification state is handled across calls. A state opened with Verify is
    /// expected to be released later with Close.
    /// </summary>
    internal enum CertTrustDataStateAction : uint
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004
    }
    #endregion

    #region CertTrustDataProvFlags
    /// <summary>
    /// Flags values can be combined. For example, RevocationCheckChain | CacheOnlyUrlRetrieval
    /// gives 0x00001040.
    /// </summary>
    [Flags]
    internal enum CertTrustDataProvFlags : uint
    {
        UseIe4TrustFlag = 0x00000001,
        NoIe4ChainFlag = 0x00000002,
        NoPolicyUsageFlag = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RevocationCheckChainExcludeRoot = 0x00000080,
        SaferFlag = 0x00000100,   // Used by software restriction policies. Not used.
        HashOnlyFlag = 0x00000200,
        UseDefaultOsverCheck = 0x00000400,
        LifetimeSigningFlag = 0x00000800,
        CacheOnlyUrlRetrieval = 0x00001000,
    }
    #endregion

    #region WinTrustDataRevocationChecks


    /// <summary>
    /// Chooses whether revocation is checked across the whole chain or not at all.
    /// </summary>
    internal enum CertTrustDataRevocationChecks : uint
    {
        None = 0x00000000,
        WholeChain = 0x00000001
    }
    #endregion

    #region WinTrustDataChoice
    /// <summary>
    /// Says which kind of subject is described. Numbering starts at 1, so File is 1 and Certificate
    /// is 5.
    /// </summary>
    internal enum CertTrustDataChoice : uint
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Certificate
    }
    #endregion
}
