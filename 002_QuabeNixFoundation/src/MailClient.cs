/*
 * Sends one e-mail over SMTP through a shared instance whose Host, UserName and Password are set
 * beforehand. Send always builds a plain-text view and, when the body looks like HTML, an HTML
 * view as well. It then lets PreSendMessage subscribers change the message before it goes out.
 */
using System;
using System.Net.Mail;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace QuabeNix.Foundation
{
	public class MailClient
	{
		static MailClient()
		{
			Current = new MailClient();
		}

		[NotNull]
		public static MailClient Current { get; private set; }

		[CanBeNull]
		public string Host { get; set; }

		[CanBeNull]
		public string Password { get; set; }

		[CanBeNull]
		public string UserName { get; set; }

		[NotNull]
		private static SmtpClient NewClient( [NotNull] string host )
		{
			// Splits off an optional port: "mail.local:587" gives host "mail.local" and port 587,
			// because the greedy first group runs up to the last colon followed by digits. Without
			// a match, port stays -1 and the SmtpClient keeps its default port.
			var matchInfo = Regex.Match( host, @"(.+):(\d+)" );
			int port = -1;
			if ( matchInfo.Success )
			{
				host = matchInfo.Groups[1].Value;
				port = Types.MakeInt( matchInfo.Groups[2].Value );
			}

			var client = new SmtpClient( host );
			if ( port > -1 )
			{
				client.Port = port;
			}

			return client;
		}

		protected void OnPreSendMessage( [NotNull] PreSendMessageEventArgs e )
		{
			if ( PreSendMessage != null )
			{
				PreSendMessage( this, e );
			}
		}

		public event EventHandler<PreSendMessageEventArgs> PreSendMessage;

		public void Send( [NotNull] MailAddress sender, [NotNull] MailAddress recipient, [NotNull] string subject, [NotNull] string message, [CanBeNull] Attachment attachment )
		{
			// A body counts as HTML when it contains "<html>" in any letter case; nothing else is
			// checked.
			bool isHtml = Regex.Match( message, @"<html>", RegexOptions.IgnoreCase ).Success;
			var args = new PreProcessMessageEventArgs( message, isHtml );
			string textMessage = args.Message;
			string htmlMessage = args.Message;

			if ( isHtml )
			{
				// The plain-text view gets text converted from the HTML, while the HTML view below
				// keeps the original body.
				textMessage = HtmlToText.GetText( message );
			}

			// Line breaks are removed from the subject: "\n" becomes a space and "\r" is dropped,
			// so "a\r\nb" becomes "a b".
			using ( var msg = new MailMessage { From = sender, Subject = subject.Replace( "\n", " " ).Replace( "\r", String.Empty ) } )
			{
				if ( attachment != null )
				{
					msg.Attachments.Add( attachment );
				}

				msg.To.Add( recipient );
				var textView = AlternateView.CreateAlternateViewFromString( textMessage, System.Text.Encoding.UTF8, "text/plain" );
				textView.TransferEncoding = System.Net.Mime.TransferEncoding.QuotedPrintable;
				// The text view goes in before the HTML view; in a multipart/alternative message
				// mail readers prefer the later part, so the HTML shows where it is supported.
				msg.AlternateViews.Add( textView );

				if ( isHtml )
				{
					var htmlView = AlternateView.CreateAlternateViewFromString( htmlMessage, System.Text.Encoding.UTF8, "text/html" );
					htmlView.TransferEncoding = System.Net.Mime.TransferEncoding.QuotedPrintable;
					msg.AlternateViews.Add( htmlView );
					msg.IsBodyHtml = true;
				}

				SmtpClient client = NewClient( Host );
				string userName = Types.MakeString( UserName );
				string password = Types.MakeString( Password );
				// Credentials are set only when both user name and password are non-empty.
				if ( !String.IsNullOrEmpty( userName ) && !String.IsNullOrEmpty( password ) )
				{
					client.Credentials = new System.Net.NetworkCredential( userName, password );
				}

				var preSendArgs = new PreSendMessageEventArgs( msg );
				// Subscribers get the finished message and can edit it, including its recipient
				// list, before the check below.
				OnPreSendMessage( preSendArgs );

				// Do not send any message without any recipients
				if ( preSendArgs.Message.To.IsNotEmpty() )
				{
					client.Send( preSendArgs.Message );
				}
			}
		}
	}

	[PublicAPI]
	public class PreProcessMessageEventArgs : EventArgs
	{
		public PreProcessMessageEventArgs( string message, bool isHtml )
		{
			Message = message;
			IsHtml = isHtml;
		}

		public bool IsHtml { get; private set; }

		public string Message { get; set; }
	}

	[PublicAPI]
	public class PreSendMessageEventArgs : EventArgs
	{
		public PreSendMessageEventArgs( MailMessage message )
		{
			Message = message;
		}

		public MailMessage Message { get; private set; }
	}
}
