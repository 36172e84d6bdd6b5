#if SILVERLIGHT
using System.Windows.Controls;
#else
using System.Windows;
#endif

namespace C1.Util.Licensing
{
	// ----------------------------------------------------------------------
	// Validation arbiters.
	// ----------------------------------------------------------------------
	internal static class ProviderInfoWPF
	{
		private static bool _isLicensed = false;

		#if !SILVERLIGHT
		internal static LicenseInfo Validate(System.Type type, FrameworkElement instance)
		{
			LicenseInfo licInfo = ProviderInfo.Validate(type, instance, false);
			_isLicensed |= licInfo.IsValid;

			// Subscribe Nag to Loaded event.
			instance.Loaded += (s, e) =>
			{
				if (!_isLicensed)
				{
					// Track license status.
					_isLicensed = true;

					// Display nag box.
					bool designMode = System.ComponentModel.DesignerProperties.GetIsInDesignMode(instance);
					ProviderInfo.Nag(type, licInfo, designMode);
				}
			};

			return licInfo;
		}
		#endif
	}
}
