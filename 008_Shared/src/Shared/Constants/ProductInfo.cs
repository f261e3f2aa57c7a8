using System.Linq;
using System.Reflection;
using System.Windows;
using Shared.Communication;
using Shared.Extensions;

namespace Shared.Constants
{
	public class ProductInfo
	{
		private static string _assemblyCopyright = null;

		public static string AppName = "RalneLia";
		public static string AppVer = "5.6.5.4640";
		public static string ProductVer = "5.6.5.4640";
		public static string ShortAppVer = "5.6.5";
		public static string AppPublisher = "Dorrizo Ltd.";
		public static string AppURL = "https://dorrizo.example";
		public static string AppDescription = "An add-in for Microsoft Outlook that synchronizes Google calendars, contacts, and tasks.";

		public static string ShortCopyright = "©2026 Dorrizo Ltd.";
		public static string EmailAddress = "ralnelia@dorrizo.example";
		/// <summary>
		/// The second format argument is empty, so the result ends with a trailing space, which
		/// FriendlyName inherits.
		/// </summary>
		public static string VersionNumber = string.Format("{0} {1}", AppVer, "");

		/// <summary>
		/// Static initializers run in textual order, so VersionNumber must stay declared above this
		/// line or it would still be null here.
		/// </summary>
		public static string FriendlyName = string.Format("{0} {1}", AppName, VersionNumber);
		/// <summary>
		/// Ends with the three characters space, dash, space, which GenerateDialogCaption strips
		/// when no title is given.
		/// </summary>
		public static string DialogCaption = string.Format(@"{0} - ", AppName);
		public static string uriProduct
		{
			get
			{
				return $"https://ralnelia.dorrizo.example";
			}
		}

		public static string uriVersionXML
		{
			get
			{
				return uriProduct + $"/downloads/ActualVersion.xml";
			}
		}

		public static string uriLicenseAgreement
		{
			get
			{
				// Paths are appended directly to uriProduct, which has no trailing slash, so each
				// path needs its own leading slash or #.
				return uriProduct + "license-page-url".Translate("/purchase/license/");
			}
		}

		public static string uriPrivacyPolicy
		{
			get
			{
				return uriProduct + "policy-page-url".Translate("/privacypolicy/");
			}
		}

		public static string uriPurchase
		{
			get
			{
				// The tracking query goes after the translated path, so the translation must not
				// already carry a query string.
				return uriProduct + "purchase-page-url".Translate("/purchase/") + $"?utm_source=app&utm_medium=trial_end&utm_campaign=o4g_app";
			}
		}

		public static string uriRenewLicense
		{
			get
			{
				return uriProduct + "renew-page-url".Translate("/renew-license/");
			}
		}

		public static string uriDownload
		{
			get
			{
				return uriProduct + "download-page-url".Translate("/download/");
			}
		}

		public static string uriComparison
		{
			get
			{
				return uriProduct + "features-page-url".Translate("/#features");
			}
		}

		/// <summary>
		/// An alias: it returns exactly the same address as uriComparison.
		/// </summary>
		public static string uriFeatures
		{
			get
			{
				return uriComparison;
			}
		}

		public static string uriHelpManual
		{
			get
			{
				return uriProduct + "manual-page-url".Translate("/manual/");
			}
		}

		public static string uriHelpFAQ
		{
			get
			{
				return uriProduct + "faq-page-url".Translate("/faq/");
			}
		}

		public static string uriHelpFAQ_trial
		{
			get
			{
				// The anchor follows the FAQ path; with the fallback path the result is the base
				// address + "/faq/" + "#trial-license".
				return uriHelpFAQ + "#trial-license";
			}
		}

		public static string uriHelpFAQ_license
		{
			get
			{
				return uriHelpFAQ + "#license-details";
			}
		}

		public static string uriHelpFAQ_activate
		{
			get
			{
				return uriHelpFAQ + "#product-activation";
			}
		}

		public static string uriHelpFAQ_language
		{
			get
			{
				return uriHelpFAQ + "#change-language";
			}
		}

		public static string uriHelpFAQ_feedback
		{
			get
			{
				return uriHelpFAQ + "#feedback";
			}
		}

		public static string uriHelpFAQ_BypassPhone
		{
			get
			{
				return uriHelpFAQ + "#bypass-phone-type";
			}
		}

		public static string uriHelpFAQ_Proxy
		{
			get
			{
				return uriHelpFAQ + "#network-proxy-settings";
			}
		}

		public static string uriHelpFAQ_Password
		{
			get
			{
				return uriHelpFAQ + "#password-error";
			}
		}

		public static string AssemblyCopyright
		{
			get
			{
				// The cache is copied to a local first. Concurrent first calls may each read the
				// attribute, but they store the same value. A missing attribute leaves null, so
				// the lookup repeats on every call.
				string assemblyCopyright = _assemblyCopyright;
				if (assemblyCopyright == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					assemblyCopyright = (executingAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true).FirstOrDefault() as AssemblyCopyrightAttribute)?.Copyright;
					_assemblyCopyright = assemblyCopyright;
				}
				return assemblyCopyright;
			}
		}

		public static string GenerateDialogCaption(string title = null)
		{
			if (string.IsNullOrEmpty(title))
			{
				// Removes the trailing " - ", so with no title the caption is the app name alone;
				// a title "Settings" gives the name + " - Settings".
				return DialogCaption.Substring(0, DialogCaption.Length - 3);
			}
			return DialogCaption + title;
		}

		public static void ProductHistory()
		{
		}
	}
}
