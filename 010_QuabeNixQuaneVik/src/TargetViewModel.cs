namespace QuabeNix.QuaneVik
{
	/// <summary>
	/// A target computer of a deployment being edited, with the result of its DNS look-up.
	/// </summary>
	public sealed class TargetViewModel : ViewModelBase
	{
		private DnsLookupViewModel _dnsLookup;

		public TargetViewModel(Target target)
		{
			Target = target;
		}

		public DnsLookupViewModel DnsLookup
		{
			get { return _dnsLookup; }
			set
			{
				_dnsLookup = value;
				OnPropertyChanged("DnsLookup");
			}
		}

		public string Name
		{
			get { return Target.Name; }
		}

		public Target Target { get; private set; }
	}
}
