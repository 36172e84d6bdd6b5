using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace QuabeNix.Foundation
{
	/// <summary>
	/// Windows error numbers used by the product.
	/// </summary>
	public static class Win32ErrorCodes
	{
		public const int ERROR_FILE_NOT_FOUND = 2;
		public const int ERROR_ACCESS_DENIED = 5;
		public const int ERROR_BAD_NETPATH = 53;
		public const int ERROR_INVALID_SERVICE_ACCOUNT = 1057;
		public const int ERROR_SERVICE_MARKED_FOR_DELETE = 1072;
		public const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219;
		public const int ERROR_LOGON_FAILURE = 1326;
		public const int ERROR_SHARING_VIOLATION = 32;
		public const int ERROR_NETNAME_DELETED = 64;
		public const int ERROR_BAD_NET_NAME = 67;
		public const int ERROR_BAD_EXE_FORMAT = 193;
		public const int ERROR_EXE_MACHINE_TYPE_MISMATCH = 216;
		public const int ERROR_SERVICE_LOGON_FAILED = 1069;
		public const int ERROR_NOT_ENOUGH_SERVER_MEMORY = 1130;
		public const int ERROR_ACCOUNT_DISABLED = 1331;
		public const int ERROR_NO_SYSTEM_RESOURCES = 1450;
		public const int ERROR_ACCOUNT_LOCKED_OUT = 1909;
	}

	/// <summary>
	/// Declarations of the Windows API (advapi32, kernel32, netapi32, mpr) and helpers for its error numbers.
	/// </summary>
	public static class Win32
	{
		#region Constants

		public const int LOGON32_LOGON_INTERACTIVE = 2;
		public const int LOGON32_LOGON_NETWORK = 3;
		public const int LOGON32_PROVIDER_DEFAULT = 0;

		public const int TOKEN_QUERY = 0x8;
		public const int TOKEN_ADJUST_PRIVILEGES = 0x20;
		public const int SE_PRIVILEGE_ENABLED = 2;

		public const int SC_MANAGER_CONNECT = 0x1;
		public const int SC_MANAGER_CREATE_SERVICE = 0x2;

		public const int SERVICE_ALL_ACCESS = 0xF01FF;

		public const int SERVICE_WIN32_OWN_PROCESS = 0x10;
		public const int SERVICE_DEMAND_START = 0x3;
		public const int SERVICE_ERROR_NORMAL = 0x1;

		public const int SERVICE_CONTROL_STOP = 0x1;
		public const int SERVICE_STOPPED = 0x1;

		public const int CONNECT_TEMPORARY = 0x4;

		#endregion

		#region Structures

		[StructLayout( LayoutKind.Sequential )]
		public struct LUID
		{
			public uint lowPart;
			public int highPart;
		}

		[StructLayout( LayoutKind.Sequential )]
		public struct TOKEN_PRIVILEGES
		{
			public int privilegeCount;
			public LUID theLuid;
			public int attributes;
		}

		[StructLayout( LayoutKind.Sequential )]
		public struct LSA_OBJECT_ATTRIBUTES
		{
			public int Length;
			public IntPtr RootDirectory;
			public IntPtr ObjectName;
			public uint Attributes;
			public IntPtr SecurityDescriptor;
			public IntPtr SecurityQualityOfService;
		}

		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
		public struct LSA_UNICODE_STRING
		{
			public ushort Length;
			public ushort MaximumLength;
			[MarshalAs( UnmanagedType.LPWStr )]
			public string Buffer;

			public LSA_UNICODE_STRING( string value )
			{
				Buffer = value;
				Length = (ushort)( ( value ?? "" ).Length * UnicodeEncodingCharSize );
				MaximumLength = (ushort)( Length + UnicodeEncodingCharSize );
			}

			private const int UnicodeEncodingCharSize = 2;
		}

		[StructLayout( LayoutKind.Sequential )]
		public struct SERVICE_STATUS
		{
			public int dwServiceType;
			public int dwCurrentState;
			public int dwControlsAccepted;
			public int dwWin32ExitCode;
			public int dwServiceSpecificExitCode;
			public int dwCheckPoint;
			public int dwWaitHint;
		}

		public enum ResourceType
		{
			Any = 0,
			Disk = 1,
			Print = 2
		}

		/// <summary>NETRESOURCE, passed by reference to WNetAddConnection2.</summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
		public class NetResource
		{
			public int Scope;
			public ResourceType ResourceType;
			public int DisplayType;
			public int Usage;
			public string LocalName;
			public string RemoteName;
			public string Comment;
			public string Provider;
		}

		#endregion

		#region advapi32: logon, impersonation, privileges, shutdown

		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		public static extern bool LogonUser( string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token );

		[DllImport( "advapi32.dll", SetLastError = true )]
		public static extern int ImpersonateLoggedOnUser( IntPtr token );

		[DllImport( "advapi32.dll", SetLastError = true )]
		public static extern bool RevertToSelf();

		[DllImport( "advapi32.dll", SetLastError = true )]
		public static extern bool OpenProcessToken( IntPtr processHandle, int desiredAccess, ref IntPtr tokenHandle );

		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		public static extern bool LookupPrivilegeValue( string systemName, string name, ref LUID luid );

		[DllImport( "advapi32.dll", SetLastError = true )]
		public static extern bool AdjustTokenPrivileges( IntPtr tokenHandle, bool disableAllPrivileges, ref TOKEN_PRIVILEGES newState, int bufferLength, int previousState, int returnLength );

		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		public static extern bool InitiateSystemShutdown( string machineName, string message, int timeout, bool forceAppsClosed, bool rebootAfterShutdown );

		#endregion

		#region advapi32: service control manager

		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		public static extern IntPtr OpenSCManager( string machineName, string databaseName, int desiredAccess );

		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		public static extern IntPtr CreateService( IntPtr scManager, string serviceName, string displayName, int desiredAccess, int serviceType, int startType, int errorControl, string binaryPathName, string loadOrderGroup, int[] tagId, string dependencies, string serviceStartName, string password );

		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		public static extern bool StartService( IntPtr service, int numServiceArgs, string[] serviceArgVectors );

		[DllImport( "advapi32.dll", SetLastError = true )]
		public static extern bool ControlService( IntPtr service, int control, ref SERVICE_STATUS serviceStatus );

		[DllImport( "advapi32.dll", SetLastError = true )]
		public static extern bool QueryServiceStatus( IntPtr service, ref SERVICE_STATUS serviceStatus );

		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		public static extern bool ChangeServiceConfig( IntPtr service, uint serviceType, uint startType, uint errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password, string displayName );

		[DllImport( "advapi32.dll", SetLastError = true )]
		public static extern bool DeleteService( IntPtr service );

		[DllImport( "advapi32.dll", SetLastError = true )]
		public static extern bool CloseServiceHandle( IntPtr scObject );

		#endregion

		#region advapi32: LSA

		[DllImport( "advapi32.dll", SetLastError = true )]
		public static extern uint LsaOpenPolicy( ref LSA_UNICODE_STRING systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, int desiredAccess, ref IntPtr policyHandle );

		[DllImport( "advapi32.dll" )]
		public static extern uint LsaNtStatusToWinError( uint status );

		[DllImport( "advapi32.dll" )]
		public static extern uint LsaClose( IntPtr objectHandle );

		[DllImport( "advapi32.dll", SetLastError = true )]
		public static extern uint LsaAddAccountRights( IntPtr policyHandle, byte[] accountSid, LSA_UNICODE_STRING[] userRights, int countOfRights );

		[DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		public static extern bool LookupAccountName( string systemName, string accountName, byte[] sid, ref int sidLength, System.Text.StringBuilder referencedDomainName, ref int referencedDomainNameLength, out int use );

		#endregion

		#region kernel32

		[DllImport( "kernel32.dll", SetLastError = true )]
		public static extern bool CloseHandle( IntPtr handle );

		[DllImport( "kernel32.dll" )]
		public static extern IntPtr GetCurrentProcess();

		#endregion

		#region netapi32 and mpr: shares and connections

		[DllImport( "netapi32.dll", CharSet = CharSet.Unicode )]
		public static extern int NetShareEnum( string serverName, int level, ref IntPtr buffer, int preferedMaximumLength, ref int entriesRead, ref int totalEntries, ref int resumeHandle );

		[DllImport( "netapi32.dll" )]
		public static extern int NetApiBufferFree( IntPtr buffer );

		[DllImport( "mpr.dll", CharSet = CharSet.Unicode )]
		public static extern int WNetAddConnection2( NetResource netResource, string password, string userName, int flags );

		[DllImport( "mpr.dll", CharSet = CharSet.Unicode )]
		public static extern int WNetCancelConnection( string name, bool force );

		[DllImport( "mpr.dll", CharSet = CharSet.Unicode )]
		public static extern int WNetCancelConnection2( string name, int flags, bool force );

		#endregion

		#region Error helpers

		/// <summary>The system's message text for a Windows error number.</summary>
		public static string GetWin32ErrorMessage( int errorCode )
		{
			return new Win32Exception( errorCode ).Message;
		}

		/// <summary>
		/// True when <paramref name="ex"/> or one of its inner exceptions carries the Windows error <paramref name="errorCode"/>,
		/// either as the error number or as its HRESULT (0x8007xxxx, as COM and Directory Services report it).
		/// </summary>
		public static bool IsWin32ErrorMessage( Exception ex, long errorCode )
		{
			var hresult = unchecked( (int)( 0x80070000 | ( errorCode & 0xFFFF ) ) );

			for( ; ex != null; ex = ex.InnerException )
			{
				var win32 = ex as Win32Exception;
				if( win32 != null && win32.NativeErrorCode == errorCode )
					return true;

				var external = ex as ExternalException;
				if( external != null && ( external.ErrorCode == hresult || external.ErrorCode == errorCode ) )
					return true;

				if( ex.HResult == hresult )
					return true;
			}

			return false;
		}

		#endregion
	}
}
