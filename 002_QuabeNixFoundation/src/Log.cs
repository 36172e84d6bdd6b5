/*
 * Writes log messages to the Windows event log under a source name, and can also echo them to the
 * console. Five level flags decide whether the Debug, Info, Warning, Error and Trace calls do
 * anything. The flags are read from registry settings when the instance is built or when
 * LoadSettings is called, and each property setter writes its new value back. Every public logging
 * call formats its text, adds the full stack trace when an exception is given, and ends in the
 * string Write overload, which does the actual output.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using JetBrains.Annotations;

namespace QuabeNix.Foundation
{
	public class Log
	{
		/// <summary>
		/// Backing field for Current, created on first read and reused after that.
		/// </summary>
		[CanBeNull]
		private static Log _current;

		[NotNull]
		private readonly RegistrySettings _settings;

		/// <summary>
		/// These flags cache the registry values, so checking a level needs no registry read; each
		/// setter updates both the cache and the registry.
		/// </summary>
		private bool _isDebugEnabled;

		private bool _isErrorEnabled;

		private bool _isInfoEnabled;

		private bool _isTraceEnabled;

		private bool _isWarningEnabled;

		public Log( string source )
		{
			// An empty source falls back to "QuabeNix", so after construction Source is never
			// empty.
			source = Types.IsEmpty( source ) ? "QuabeNix" : source;
			// The source name is the last part of the settings path, so each source keeps its own
			// set of level flags.
			_settings = new RegistrySettings( true, "Software", AppInfo.Entry.CompanyName, "Logging", source );
			Source = source;

			LoadSettings();
		}

		[NotNull]
		public static Log Current
		{
			get
			{
				if ( _current == null )
				{
					_current = new Log( AppInfo.Entry.ProductName );
				}

				return _current;
			}
		}

		public bool IsConsoleEnabled { get; set; }

		public bool IsDebugEnabled
		{
			get { return _isDebugEnabled; }
			set
			{
				_isDebugEnabled = value;
				// The third argument matches the default used for this key in LoadSettings: Debug
				// and Trace use false, and Error, Warning and Info use true.
				_settings.WriteBoolean( "Debug Enabled", value, false );
			}
		}

		public bool IsErrorEnabled
		{
			get { return _isErrorEnabled; }
			set
			{
				_isErrorEnabled = value;
				_settings.WriteBoolean( "Error Enabled", value, true );
			}
		}

		public bool IsInfoEnabled
		{
			get { return _isInfoEnabled; }
			set
			{
				_isInfoEnabled = value;
				_settings.WriteBoolean( "Info Enabled", value, true );
			}
		}

		public bool IsTraceEnabled
		{
			get { return _isTraceEnabled; }
			set
			{
				_isTraceEnabled = value;
				_settings.WriteBoolean( "Trace Enabled", value, false );
			}
		}

		public bool IsWarningEnabled
		{
			get { return _isWarningEnabled; }
			set
			{
				_isWarningEnabled = value;
				_settings.WriteBoolean( "Warning Enabled", value, true );
			}
		}

		protected string Source { get; set; }

		[StringFormatMethod( "message" )]
		public void Debug( [NotNull] string message, [NotNull] params object[] values )
		{
			if ( IsDebugEnabled )
			{
				// Debug entries use the Information entry type, the same as Info, so in the event
				// log the two levels differ only in which flag let them through.
				Write( EventLogEntryType.Information, message.FormatWith( values ) );
			}
		}

		public void Debug( [NotNull] Exception ex )
		{
			if ( IsDebugEnabled )
			{
				Write( EventLogEntryType.Information, ex );
			}
		}

		[StringFormatMethod( "message" )]
		public void Debug( [NotNull] Exception ex, [NotNull] string message, [NotNull] params object[] values )
		{
			if ( IsDebugEnabled )
			{
				Write( EventLogEntryType.Information, ex, message.FormatWith( values ) );
			}
		}

		[StringFormatMethod( "message" )]
		public void Error( [NotNull] string message, [NotNull] params object[] values )
		{
			if ( IsErrorEnabled )
			{
				Write( EventLogEntryType.Error, message.FormatWith( values ) );
			}
		}

		public void Error( [NotNull] Exception ex )
		{
			if ( IsErrorEnabled )
			{
				Write( EventLogEntryType.Error, ex );
			}
		}

		[StringFormatMethod( "message" )]
		public void Error( [NotNull] Exception ex, [NotNull] string message, [NotNull] params object[] values )
		{
			if ( IsErrorEnabled )
			{
				Write( EventLogEntryType.Error, ex, message.FormatWith( values ) );
			}
		}

		[StringFormatMethod( "message" )]
		public void Info( [NotNull] string message, [NotNull] params object[] values )
		{
			if ( IsInfoEnabled )
			{
				Write( EventLogEntryType.Information, message.FormatWith( values ) );
			}
		}

		public void Info( [NotNull] Exception ex )
		{
			if ( IsInfoEnabled )
			{
				Write( EventLogEntryType.Information, ex );
			}
		}

		[StringFormatMethod( "message" )]
		public void Info( [NotNull] Exception ex, [NotNull] string message, [NotNull] params object[] values )
		{
			if ( IsInfoEnabled )
			{
				Write( EventLogEntryType.Information, ex, message.FormatWith( values ) );
			}
		}

		public void LoadSettings()
		{
			// The second argument of each read is the fallback value. Calling this again replaces
			// any flag values set in memory with what the settings hold.
			_isErrorEnabled = _settings.ReadBoolean( "Error Enabled", true );
			_isWarningEnabled = _settings.ReadBoolean( "Warning Enabled", true );
			_isInfoEnabled = _settings.ReadBoolean( "Info Enabled", true );
			_isDebugEnabled = _settings.ReadBoolean( "Debug Enabled", false );
			_isTraceEnabled = _settings.ReadBoolean( "Trace Enabled", false );
		}

		[Obsolete]
		public void Trace( [NotNull] MethodBase method, [NotNull] params object[] data )
		{
			if ( IsTraceEnabled )
			{
				// Builds CRLF-separated lines: a header, the declaring type, the method name and
				// one indented "type name" line per parameter, then a Data section with one line
				// per value, but only when data is not empty.
				var sb = new StringBuilder();
				sb.Append( "Trace Information" );
				sb.Append( "\r\n" );
				sb.Append( "Type:   " );
				sb.Append( method.DeclaringType.ToString() );
				sb.Append( "\r\n" );
				sb.Append( "Method: " );
				sb.Append( method.Name );
				sb.Append( "\r\n" );
				sb.Append( "Parameters:" );
				sb.Append( "\r\n" );
				foreach ( ParameterInfo parameter in method.GetParameters() )
				{
					sb.Append( "  " );
					sb.Append( parameter.ParameterType.ToString() );
					sb.Append( " " );
					sb.Append( parameter.Name );
					sb.Append( "\r\n" );
				}
				if ( data.IsNotEmpty() )
				{
					sb.Append( "Data:" );
					sb.Append( "\r\n" );
					foreach ( object obj in data )
					{
						sb.Append( Types.MakeString( obj ) );
						sb.Append( "\r\n" );
					}
				}
				// Trace entries use event id 1, while every other path uses the default id 0.
				Write( EventLogEntryType.Information, sb.ToString(), 1 );
			}
		}

		[StringFormatMethod( "message" )]
		public void Warning( [NotNull] string message, [NotNull] params object[] values )
		{
			if ( IsWarningEnabled )
			{
				Write( EventLogEntryType.Warning, message.FormatWith( values ) );
			}
		}

		public void Warning( [NotNull] Exception ex )
		{
			if ( IsWarningEnabled )
			{
				Write( EventLogEntryType.Warning, ex );
			}
		}

		[StringFormatMethod( "message" )]
		public void Warning( [NotNull] Exception ex, [NotNull] string message, [NotNull] params object[] values )
		{
			if ( IsWarningEnabled )
			{
				Write( EventLogEntryType.Warning, ex, message.FormatWith( values ) );
			}
		}

		public void Write( EventLogEntryType type, [NotNull] Exception ex, [NotNull] string message )
		{
			// The message comes first, then a CRLF, then the text from Types.GetFullStackTrace.
			Write( type, message + "\r\n" + Types.GetFullStackTrace( ex ) );
		}

		public void Write( EventLogEntryType type, [NotNull] Exception ex )
		{
			Write( type, Types.GetFullStackTrace( ex ) );
		}

		public void Write( EventLogEntryType type, [NotNull] string message, int eventId = 0 )
		{
			// Source is protected and settable, so a subclass can blank it; in that case nothing
			// is written, not even to the console.
			if ( Types.IsEmpty( Source ) )
			{
				return;
			}

			if ( IsConsoleEnabled )
			{
				// The console echo comes before the event log write, so it still appears if the
				// event log step fails.
				Console.WriteLine( message );
			}

			try
			{
				// Any exception from opening or writing the event log is caught and dropped here,
				// so it does not reach the caller.
				using ( var log = new EventLog { Source = Source } )
				{
					log.WriteEntry( message, type, eventId );
				}
			}
			catch ( Exception )
			{
			}
		}
	}
}
