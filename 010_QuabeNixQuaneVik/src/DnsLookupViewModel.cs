using System;
using System.Net;
using QuabeNix.Foundation;

namespace QuabeNix.QuaneVik
{
	/// <summary>
	/// The state of a target's DNS look-up (see <see cref="DnsLookup" />): running, the addresses found, or the error.
	/// </summary>
	public sealed class DnsLookupViewModel
	{
		public DnsLookupViewModel(TargetViewModel target)
		{
			Target = target;
			Text = "Looking up...";
		}

		public DnsLookupViewModel(TargetViewModel target, IPHostEntry entry)
		{
			Target = target;
			Text = entry.AddressList.JoinWith(", ");
		}

		public DnsLookupViewModel(TargetViewModel target, Exception error)
		{
			Target = target;
			Text = error.Message;
		}

		public TargetViewModel Target { get; private set; }

		public string Text { get; private set; }
	}
}
