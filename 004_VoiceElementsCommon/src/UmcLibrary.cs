/*
 * Maps and removes network drive connections through the Windows WNet API in mpr.dll, and exposes
 * the kernel32 private-profile functions for reading and writing INI file values. MapNetworkDrive
 * first tries to remove any existing mapping for the local name, ignoring failures, then adds a
 * persistent disk connection with the current user's credentials. A non-zero WNet result becomes
 * an exception carrying the Win32 error code, except an already-assigned local name while mapping,
 * which counts as success.
 */
using System;
using System.Text;

using System.Runtime.InteropServices;

namespace VoiceElements.Common
{
   /// <summary>
   /// Use this around network operations. Patterned after old Unlimited Mapped connection. I think
   /// it may have come from www.pinvoke.net.
   /// 
   /// Example Usage(Not In Code)
   /// string localname = localdriveTextBox.Text;
   /// string remotename = uncpathTextBox.Text;
   /// UmcLibrary.MapNetworkDrive(localname, remotename);
   /// </summary>
   public class UmcLibrary
   {
      private const int FORCE_FALSE = 0;
      private const int FORCE_TRUE = 1;
      private const int NO_ERROR = 0;
      private const int CONNECT_UPDATE_PROFILE = 0x00000001;

      private const int RESOURCETYPE_DISK = 1;
      private const int RESOURCETYPE_PRINT = 2;
      private const int RESOURCETYPE_ANY = 0;

      private const int RESOURCE_CONNECTED = 1;
      private const int RESOURCE_REMEMBERED = 3;
      private const int RESOURCE_GLOBALNET = 2;

      private const int RESOURCEDISPLAYTYPE_DOMAIN = 1;
      private const int RESOURCEDISPLAYTYPE_GENERIC = 0;
      private const int RESOURCEDISPLAYTYPE_SERVER = 2;
      private const int RESOURCEDISPLAYTYPE_SHARE = 3;

      private const int RESOURCEUSAGE_CONNECTABLE = 1;
      private const int RESOURCEUSAGE_CONTAINER = 2;

      private const int ERROR_ACCESS_DENIED = 5;
      private const int ERROR_ALREADY_ASSIGNED = 85;
      private const int ERROR_BAD_DEV_TYPE = 66;
      private const int ERROR_BAD_DEVICE = 1200;
      private const int ERROR_BAD_NET_NAME = 67;
      private const int ERROR_BAD_PROFILE = 1206;
      private const int ERROR_BAD_PROVIDER = 1204;
      private const int ERROR_BUSY = 170;
      private const int ERROR_CANCELLED = 1223;
      private const int ERROR_CANNOT_OPEN_PROFILE = 1205;
      private const int ERROR_DEVICE_ALREADY_REMEMBERED = 1202;
      private const int ERROR_EXTENDED_ERROR = 1208;
      private const int ERROR_INVALID_PASSWORD = 86;
      private const int ERROR_NO_NET_OR_BAD_PATH = 1203;

      /// <summary>
      /// The layout mirrors the Win32 NETRESOURCEA structure, so field order and types must not
      /// change; LPStr marshals each string as a null-terminated ANSI string, and null as a null
      /// pointer.
      /// </summary>
      private struct NETRESOURCEA
      {
         public int dwScope;
         public int dwType;
         public int dwDisplayType;
         public int dwUsage;
         [MarshalAs(UnmanagedType.LPStr)]
         public string lpLocalName;
         [MarshalAs(UnmanagedType.LPStr)]
         public string lpRemoteName;
         [MarshalAs(UnmanagedType.LPStr)]
         public string lpComment;
         [MarshalAs(UnmanagedType.LPStr)]
         public string lpProvider;
      }

      /// <summary>
      /// The structure is passed as a one-element array so the marshaler sends a pointer to a
      /// single structure, as the native function expects.
      /// </summary>
      [DllImport("mpr.dll", CharSet = CharSet.Ansi)]
      private static extern int WNetAddConnection2A([MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] NETRESOURCEA[] lpNetResource, [MarshalAs(UnmanagedType.LPStr)]string lpPassword,
          [MarshalAs(UnmanagedType.LPStr)]string UserName, int dwFlags);

      [DllImport("mpr.dll", CharSet = CharSet.Ansi)]
      private static extern int WNetCancelConnection2A([MarshalAs(UnmanagedType.LPStr)]string lpName, int dwFlags, int fForce);

      /// <summary>
      /// The caller supplies a StringBuilder whose capacity is at least nSize; the return value is
      /// the number of characters copied, not counting the terminator.
      /// </summary>
      [DllImport("kernel32.dll")]
      public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

      [DllImport("kernel32.dll")]
      public static extern int WritePrivateProfileStringA([MarshalAs(UnmanagedType.LPStr)]string lpAppName, [MarshalAs(UnmanagedType.LPStr)]string lpKeyName,
          [MarshalAs(UnmanagedType.LPStr)]string lpString, [MarshalAs(UnmanagedType.LPStr)]string lpFileName);

      /// <summary>
      /// Maps a network drive
      /// </summary>
      /// <param name="localname">The local label to use for the network drive, i.e. "G:" or "MyMappedDrive".</param>
      /// <param name="remotename">The UNC path of the network drive, i.e. "\\server\mydirectory" </param>
      public static void MapNetworkDrive(string localname, string remotename)
      {
         try
         {
            UnMapNetworkDrive(localname);
         }
         catch (Exception)
         {

         }

         // Only the type and the local and remote names are filled in; scope, display type and
         // usage stay zero, and a null provider lets Windows choose the network provider.
         NETRESOURCEA[] _NETRESOURCE = new NETRESOURCEA[1];
         _NETRESOURCE[0] = new NETRESOURCEA();
         _NETRESOURCE[0].dwType = RESOURCETYPE_DISK;
         // CONNECT_UPDATE_PROFILE records the connection in the user profile so that it is
         // restored at the next logon.
         int dwFlags = CONNECT_UPDATE_PROFILE;
         _NETRESOURCE[0].lpLocalName = localname;
         _NETRESOURCE[0].lpRemoteName = remotename;
         _NETRESOURCE[0].lpProvider = null;

         // A null password and user name make Windows use the current user's credentials.
         int result = WNetAddConnection2A(_NETRESOURCE, null, null, dwFlags);
         if (result != NO_ERROR)
         {
            // Error 85 means the local name is already in use; the method returns without checking
            // which remote path that name points to.
            if (result == ERROR_ALREADY_ASSIGNED)
            {
               // This isn't an error now
               return;
            }

            throw new Exception("Error Mapping Drive.  Error Code: " + result.ToString());
         }
      }

      /// <summary>
      /// Removes a network drive mapping
      /// </summary>
      /// <param name="localname">A local label referencing the drive to disconnect, i.e "G:" or "MyMappedDrive"</param>
      public static void UnMapNetworkDrive(string localname)
      {
         // The flag also removes the remembered connection from the profile, and a zero fForce
         // makes the call fail rather than close a connection that has open files.
         int result = WNetCancelConnection2A(localname, CONNECT_UPDATE_PROFILE, NO_ERROR);
         if (result != NO_ERROR)
         {
            throw new Exception("Error Mapping Drive.  Error Code: " + result.ToString());
         }
      }
   }
}
