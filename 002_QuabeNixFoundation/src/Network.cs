using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using QuabeNix.Foundation.ActiveDirectory;
using QuabeNix.Foundation.Diagnostics;
using JetBrains.Annotations;

namespace QuabeNix.Foundation
{
	public static class Network
	{
		[NotNull]
		public static string CurrentFullUserName
		{
			get { return $@"{Domain.CurrentDomainName}\{Environment.UserName}"; }
		}

		public static int CompareTo( [NotNull] this IPAddress address, [NotNull] IPAddress other )
		{
			if ( address == null )
				throw new ArgumentNullException( "address" );
			if ( other == null )
				throw new ArgumentNullException( "other" );

			byte[] addressBytes = address.GetAddressBytes();
			byte[] otherBytes = other.GetAddressBytes();

			// An IPv4 address against an IPv6 address has no ordering here, so the two are
			// reported equal.
			if ( addressBytes.Length != otherBytes.Length )
				return 0;

			for ( var i = 0; i < addressBytes.Length; i++ )
			{
				if ( addressBytes[i] < otherBytes[i] )
					return -1;
				if ( addressBytes[i] > otherBytes[i] )
					return 1;
			}
			return 0;
		}

		public static IntPtr Impersonate( string userName, SecureString password )
		{
			var domainName = Parsing.ParseDomain( userName );
			var actualUserName = Parsing.ParseUserName( userName );
			var credential = Encryption.ToUnsecureString( password );

			IntPtr token;
			// An interactive logon is used here, unlike the network logons in IsAdministrator and
			// TestCredentials, so the token can be used for impersonation.
			bool loginSuccess = Win32.LogonUser( actualUserName, domainName, credential, Win32.LOGON32_LOGON_INTERACTIVE, Win32.LOGON32_PROVIDER_DEFAULT, out token );
			if ( !loginSuccess )
			{
				throw new Win32Exception( Marshal.GetLastWin32Error() );
			}

			int impersonateSuccess = Win32.ImpersonateLoggedOnUser( token );
			if ( impersonateSuccess == 0 )
			{
				throw new Win32Exception( Marshal.GetLastWin32Error() );
			}

			// The token handle is not closed here; it stays open for the caller, and the thread
			// keeps impersonating until RevertImpersonate runs.
			return token;
		}

		public static bool IsIpAddress( string value )
		{
			bool result = false;
			IPAddress address;

			if ( IPAddress.TryParse( value, out address ) )
			{
				// TryParse also accepts numeric forms such as "10", so only the family check
				// decides the result.
				result = address.AddressFamily.IsOneOf( AddressFamily.InterNetwork, AddressFamily.InterNetworkV6 );
			}

			return result;
		}

		public static bool IsAdministrator( string userName, SecureString password )
		{
			string domainName = Parsing.ParseDomain( userName );
			string actualUserName = Parsing.ParseUserName( userName );
			var credential = Encryption.ToUnsecureString( password );
			IntPtr token;

			bool loginSuccess = Win32.LogonUser( actualUserName, domainName, credential, Win32.LOGON32_LOGON_NETWORK, Win32.LOGON32_PROVIDER_DEFAULT, out token );
			if ( !loginSuccess )
			{
				throw new Win32Exception( Marshal.GetLastWin32Error() );
			}

			try
			{
				var identity = new WindowsIdentity( token );
				var principal = new WindowsPrincipal( identity );
				return principal.IsInRole( WindowsBuiltInRole.Administrator );
			}
			finally
			{
				// The token is closed even when building the identity or checking the role throws.
				Win32.CloseHandle( token );
			}
		}

		public static bool IsEmailAddress( string value )
		{
			try
			{
				new MailAddress( value );
				return true;
			}
			catch ( Exception )
			{
				// MailAddress throws for null, empty or malformed input, so every such case
				// becomes false.
				return false;
			}
		}

		public static bool IsLocalDomain( [NotNull] string domain )
		{
			domain = domain.Trim();
			// A null argument throws before the check; a domain such as " .\n" or ".corp" trims to
			// start with a dot and counts as local.
			return Types.IsEmpty( domain ) || domain.StartsWith( "." );
		}

		public static string MakeUncName( [NotNull] string computerName )
		{
			if ( computerName.Contains( ":" ) )
			{
				// Turns an IPv6 literal into the Windows UNC host form, for example "fe80::1"
				// becomes "fe80--1.ipv6-literal.net"; names without a colon are returned
				// unchanged.
				computerName = computerName.Replace( ":", "-" ) + ".ipv6-literal.net";
			}
			return computerName;
		}

		public static string NormalizeUserName( [NotNull] string userName )
		{
			// The pattern is not anchored and excludes backslashes, so "a\b@c" matches only "b@c"
			// and returns "c\b", dropping the "a\" prefix.
			var match = Regex.Match( userName, @"([^\\]+)@([^\\]+)" );
			if ( match.Success )
			{
				return @"{0}\{1}".FormatWith( match.Groups[2].Value, match.Groups[1].Value );
			}

			return userName;
		}

		public static void RevertImpersonate()
		{
			if ( !Win32.RevertToSelf() )
			{
				throw new Win32Exception( Marshal.GetLastWin32Error() );
			}
		}

		public static void TestCredentials( string userName, SecureString password )
		{
			var domainName = Parsing.ParseDomain( userName );
			var actualUserName = Parsing.ParseUserName( userName );

			var credential = Encryption.ToUnsecureString( password );

			IntPtr token;
			bool loginSuccess = Win32.LogonUser( actualUserName, domainName, credential, Win32.LOGON32_LOGON_NETWORK, Win32.LOGON32_PROVIDER_DEFAULT, out token );
			if ( !loginSuccess )
			{
				throw new Win32Exception( Marshal.GetLastWin32Error() );
			}

			// The token only proves the logon worked; a failed logon has already thrown a
			// Win32Exception.
			Win32.CloseHandle( token );
		}

		public static bool TryPing( string hostName )
		{
			bool result = false;

			try
			{
				var ping = new Ping();
				var options = new PingOptions { DontFragment = true };
				string data = Types.MakeString( typeof( Network ).FullName );
				byte[] buffer = Encoding.ASCII.GetBytes( data );
				const int timeout = 1000;
				// The payload is the ASCII text of this type's name, and the call waits up to 1000
				// ms for a reply.
				var reply = ping.Send( hostName, timeout, buffer, options );
				result = reply != null && reply.Status == IPStatus.Success;
			}
			catch ( Exception exception )
			{
				// Every failure, including an unknown host, is logged at debug level and reported
				// as false.
				Log.Current.Debug( exception );
			}
			return result;
		}

		public static void Wake( [NotNull] string macAddress )
		{
			Wake( macAddress, IPAddress.Broadcast );
		}

		public static void Wake( [NotNull] string macAddress, [NotNull] IPAddress broadcastAddress )
		{
			using ( var socket = new Socket( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp ) )
			{
				// Broadcast must be enabled on the socket before it may send to a broadcast
				// address.
				socket.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1 );
				var endpoint = new IPEndPoint( broadcastAddress, 12287 );
				byte[] packet = GetMagicPacket( macAddress );
				// GetMagicPacket never returns null, so this send always runs.
				if ( packet != null )
				{
					socket.SendTo( packet, endpoint );
				}
			}
		}

		public static void Wake( [NotNull] string macAddress, [NotNull] string address, [NotNull] string subnet )
		{
			byte[] addressBytes = IPAddress.Parse( address ).GetAddressBytes();
			byte[] subnetBytes = IPAddress.Parse( subnet ).GetAddressBytes();

			// Only IPv4 pairs are handled; any other pair returns without sending. Invalid text
			// makes IPAddress.Parse throw.
			if ( addressBytes.Length == 4 && subnetBytes.Length == 4 )
			{
				uint uiAddress = BitConverter.ToUInt32( addressBytes, 0 );
				uint uiSubnet = BitConverter.ToUInt32( subnetBytes, 0 );
				uint uiBroadcast = uiAddress | ~uiSubnet;
				var broadcastAddress = new IPAddress( uiBroadcast );
				Wake( macAddress, broadcastAddress );
			}
		}

		private static byte[] GetMagicPacket( [NotNull] string address )
		{
			// The packet is six 0xff bytes followed by the address bytes repeated sixteen times. A
			// six-part MAC fills bytes 0 to 101 and leaves the last byte zero.
			var buffer = new byte[103];
			for ( int i = 0; i <= 5; i++ )
			{
				buffer[i] = 0xff;
			}

			int offset = 6;
			for ( int i = 0; i <= 15; i++ )
			{
				foreach ( string hexByte in address.Split( ':' ) )
				{
					byte parsedByte;
					// A part that is not valid hex leaves a zero byte but still moves the offset.
					// An address with more than six parts runs past the 103-byte buffer and throws
					// IndexOutOfRangeException.
					if ( byte.TryParse( hexByte, NumberStyles.HexNumber, null, out parsedByte ) )
					{
						buffer[offset] = parsedByte;
					}
					offset += 1;
				}
			}
			return buffer;
		}

		private static bool _localShutdownPrivilegesAdjusted;

		private static void AdjustPrivileges()
		{
			if ( !_localShutdownPrivilegesAdjusted )
			{
				// The flag is set before the attempt, so later calls skip the work even if this
				// attempt failed. Failures are only logged, never thrown.
				_localShutdownPrivilegesAdjusted = true;
				lock ( typeof( Network ) )
				{
					IntPtr currentProcess = Win32.GetCurrentProcess();
					IntPtr token = IntPtr.Zero;

					if ( !Win32.OpenProcessToken( currentProcess, Win32.TOKEN_ADJUST_PRIVILEGES | Win32.TOKEN_QUERY, ref token ) )
					{
						Log.Current.Warning( new Win32Exception( Marshal.GetLastWin32Error() ), "Unable to adjust privileges for local reboot - Unable to open Process token" );
					}
					else
					{
						// Get the SE_Shutdown_Privileges LUID
						var luid = new Win32.LUID {
							highPart = 0,
							lowPart = 0
						};

						if ( !Win32.LookupPrivilegeValue( null, "SeShutdownPrivilege", ref luid ) )
						{
							Log.Current.Warning( new Win32Exception( Marshal.GetLastWin32Error() ), "Unable to adjust privileges for local reboot - Unable to lookup privilege" );
						}
						else
						{
							// Assign for Shutdown
							var tokenPrivileges = new Win32.TOKEN_PRIVILEGES {
								privilegeCount = 1,
								theLuid = luid,
								attributes = Win32.SE_PRIVILEGE_ENABLED
							};

							// This enables SeShutdownPrivilege on the process token, which
							// InitiateSystemShutdown needs.
							if ( !Win32.AdjustTokenPrivileges( token, false, ref tokenPrivileges, 0, 0, 0 ) )
							{
								Log.Current.Warning( new Win32Exception( Marshal.GetLastWin32Error() ), "Unable to adjust privileges for local reboot - Unable to adjust token privilege" );
							}
						}
					}
				}
			}
		}

		public static void Shutdown( [NotNull] string computer, bool restart, int timer, [NotNull] string message )
		{
			// The API is used only when shutdown.exe is absent. A failed run of the executable
			// throws instead of falling back.
			if ( !ShutdownWithExecutable( computer, restart, timer, message ) )
			{
				ShutdownWithApi( computer, restart, timer, message );
			}
		}

		private static bool ShutdownWithExecutable( [NotNull] string computer, bool restart, int timer, [NotNull] string message )
		{
			string shutdownPath = Environment.ExpandEnvironmentVariables( @"%systemroot%\System32\shutdown.exe" );
			var result = false;

			if ( File.Exists( shutdownPath ) )
			{
				result = true;

				if ( Types.IsNotEmpty( message ) )
				{
					// Quotes become apostrophes and line breaks become spaces so the comment stays
					// one quoted /c argument.
					message = @"/c ""{0}""".FormatWith( message.Replace( "\"", "'" ).Replace( "\r\n", " " ).Replace( "\r", " " ).Replace( "\n", " " ) );
				}

				// For example, a restart of PC1 with a 30-second timer and message "Bye" gives: /r
				// /m "\\PC1" /f /t 30 /c "Bye".
				string arguments = @"{0} /m ""\\{1}"" /f /t {2} {3}".FormatWith( restart ? "/r" : "/s", computer.Replace( "\"", String.Empty ), timer, message );
				var executable = new Executable( shutdownPath, arguments );
				executable.Run();

				if ( executable.ExitCode != 0 )
				{
					if ( Types.IsNotEmpty( executable.OutputData ) )
					{
						// A non-zero exit code is raised as a Win32Exception, with shutdown.exe's
						// output as the message when it wrote any.
						throw new Win32Exception( executable.ExitCode, executable.OutputData );
					}
					else
					{
						throw new Win32Exception( executable.ExitCode );
					}
				}
			}

			return result;
		}

		private static void ShutdownWithApi( [NotNull] string computer, bool restart, int timer, [NotNull] string message )
		{
			// InitiateSystemShutdownEx does not need the privilege assigned but it does need it enabled, so lets do that
			// just to be safe.
			AdjustPrivileges();
			if ( !Win32.InitiateSystemShutdown( computer, message, timer, true, restart ) )
			{
				int errorCode = Marshal.GetLastWin32Error();
				// A bad network path is reported as an unknown computer; any other error code is
				// raised as a Win32Exception.
				if ( errorCode == Win32ErrorCodes.ERROR_BAD_NETPATH )
				{
					throw new InvalidOperationException( "Shutdown failed: Unknown computer" );
				}

				throw new Win32Exception( errorCode );
			}
		}
	}
}
