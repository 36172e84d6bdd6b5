using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace QuabeNix.Foundation.Windows
{
	/// <summary>
	/// Opens the product's web pages (documentation, blog, forums, update sign-up, ...) in the browser.
	/// Every address is built from one setting, the application setting <c>WebSite</c> (appSettings in the program's .config file):
	/// page <c>p</c> is <c>{WebSite}/p?product={ProductName}&amp;version={Version}</c> plus the page's own arguments.
	/// </summary>
	public static class Documentation
	{
		/// <summary>
		/// The name of the application setting holding the web site address.
		/// </summary>
		public const string WebSiteSetting = "WebSite";

		/// <summary>
		/// Makes F1 (ApplicationCommands.Help) in every window open the help page of that window (<c>help-{WindowClass}</c>).
		/// </summary>
		public static void Initialize(Application app)
		{
			CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(ApplicationCommands.Help,
				(sender, e) => OpenRedirect("help-" + sender.GetType().Name, null)));
		}

		/// <summary>
		/// Returns the address of a page of the web site, with the product name, version and the given arguments.
		/// </summary>
		/// <exception cref="InvalidOperationException">The WebSite setting is missing.</exception>
		public static string GetUrl(string page, IDictionary<string, string> args)
		{
			var site = ConfigurationManager.AppSettings[WebSiteSetting];
			if (site.IsEmpty())
			{
				throw new InvalidOperationException("No web site is set: add the setting \"{0}\" to the appSettings of {1}.".FormatWith(WebSiteSetting, AppDomain.CurrentDomain.SetupInformation.ConfigurationFile));
			}

			var query = new Dictionary<string, string> { { "product", AppInfo.Entry.ProductName }, { "version", AppInfo.Entry.Version.MakeString() } };
			if (args != null)
			{
				args.ForEach(item => query[item.Key] = item.Value);
			}
			return site.TrimEnd('/') + "/" + page + "?" + query.Select(item => item.Key + "=" + Uri.EscapeDataString(item.Value.MakeString())).JoinWith("&");
		}

		public static void OpenBlog()
		{
			OpenRedirect("blog", null);
		}

		public static void OpenBuyNow()
		{
			OpenRedirect("buy", null);
		}

		public static void OpenFeedbackForm()
		{
			OpenRedirect("feedback", null);
		}

		public static void OpenForums()
		{
			OpenRedirect("forums", null);
		}

		public static void OpenOnlineDocumentation()
		{
			OpenRedirect("documentation", null);
		}

		/// <summary>
		/// Opens the given page of the web site (see <see cref="GetUrl" />).
		/// </summary>
		public static void OpenRedirect(string page, IDictionary<string, string> args)
		{
			try
			{
				OpenUrl(GetUrl(page, args));
			}
			catch (Exception ex)
			{
				ex.Warning();
			}
		}

		public static void OpenTry()
		{
			OpenRedirect("try", null);
		}

		public static void OpenUpdateSignup()
		{
			OpenRedirect("update-signup", null);
		}

		/// <summary>
		/// Opens an address in the default browser.
		/// </summary>
		public static void OpenUrl(string url)
		{
			try
			{
				Process.Start(url);
			}
			catch (Exception ex)
			{
				"Unable to open {0}".FormatWith(url).Warning(ex);
			}
		}

		public static void OpenVideos()
		{
			OpenRedirect("videos", null);
		}
	}
}
