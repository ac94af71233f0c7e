/*
 * Plain data holders for the web UI: help-page details, the current and available cultures, and
 * the text of screen labels. Every member is an auto-property with no logic, so strings start as
 * null and the one bool as false until a caller fills them in.
 */
namespace Daldarix.VizBoost.WebUi
{
	/// <summary>
	/// Product, version, license and link details, all held as strings except
	/// IsDeactivateLicenseVisible.
	/// </summary>
	public class HelpInfo
	{
		public string OnlineDocumentationLink
		{
			get;
			set;
		}

		public string ProductName
		{
			get;
			set;
		}

		public string VersionString
		{
			get;
			set;
		}

		/// <summary>
		/// Kept separate from VersionString, and both are free text, so nothing here checks their
		/// format.
		/// </summary>
		public string BuildNumber
		{
			get;
			set;
		}

		public string SerialNumber
		{
			get;
			set;
		}

		/// <summary>
		/// Held as text rather than a date, so any formatting is up to whoever sets it.
		/// </summary>
		public string LicenseExpiration
		{
			get;
			set;
		}

		public string CopyRight
		{
			get;
			set;
		}

		public string EulaLink
		{
			get;
			set;
		}

		public string ProductWebSite
		{
			get;
			set;
		}

		public bool IsDeactivateLicenseVisible
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Pairs CurrentCulture with an array of CultureEntry items, which stays null until it is
	/// assigned.
	/// </summary>
	public class CulturesInfo
	{
		/// <summary>
		/// Describes one culture as two strings, NativeName and Name, with no link to a CultureInfo
		/// object.
		/// </summary>
		public class CultureEntry
		{
			public string NativeName
			{
				get;
				set;
			}

			public string Name
			{
				get;
				set;
			}
		}

		public string CurrentCulture
		{
			get;
			set;
		}

		public CultureEntry[] AvailableCultures
		{
			get;
			set;
		}
	}

	/// <summary>
	/// One string property per piece of label or message text. No property has a default, so any
	/// label left unset is null.
	/// </summary>
	public class ScreenLabels
	{
		// menu
		public string MenuItemStatus
		{
			get;
			set;
		}

		public string MenuItemSetup
		{
			get;
			set;
		}

		public string MenuItemHelp
		{
			get;
			set;
		}

		// setup
		public string SaveConfiguration
		{
			get;
			set;
		}

		public string ResetConfiguration
		{
			get;
			set;
		}

		// status
		public string StatusRendering
		{
			get;
			set;
		}

		public string StatusConnection
		{
			get;
			set;
		}

		public string StatusMode
		{
			get;
			set;
		}

		public string StatusConnectedMachines
		{
			get;
			set;
		}

		// setup
		public string ClusterAddressPort
		{
			get;
			set;
		}

		public string ClusterName
		{
			get;
			set;
		}

		public string NetworkingMode
		{
			get;
			set;
		}

		public string NetworkingOptionNoNetworking
		{
			get;
			set;
		}

		public string NetworkingOptionUdpMode
		{
			get;
			set;
		}

		public string NetworkingOptionTcpMode
		{
			get;
			set;
		}

		public string NetworkingOptionTcpModeWithDiscovery
		{
			get;
			set;
		}

		public string ClusterLocalInterfacePortLabel
		{
			get;
			set;
		}

		public string LicensingButtonLabel
		{
			get;
			set;
		}

		public string LicensingButtonText
		{
			get;
			set;
		}

		public string LicensingStatusChecking
		{
			get;
			set;
		}

		public string LicensingCheckFailed
		{
			get;
			set;
		}

		public string LicensingStatusAlreadyLicensed
		{
			get;
			set;
		}

		public string LicensingStatusUnexpectedResult
		{
			get;
			set;
		}

		public string LicensingSuccess
		{
			get;
			set;
		}

		public string PrivacyPolicyFrontText
		{
			get;
			set;
		}

		public string PrivacyPolicyHrefText
		{
			get;
			set;
		}

		public string PrivacyPolicyHrefUrl
		{
			get;
			set;
		}

		public string PrivacyPolicyBackText
		{
			get;
			set;
		}

		public string LanguageLabel
		{
			get;
			set;
		}

		public string NetworkModeDescriptionNone
		{
			get;
			set;
		}

		public string NetworkModeDescriptionUdp
		{
			get;
			set;
		}

		public string NetworkModeDescriptionTcpWithDiscovery
		{
			get;
			set;
		}

		public string NetworkModeDescriptionTcpExplicit
		{
			get;
			set;
		}

		public string ClusterDiscoveryAddress
		{
			get;
			set;
		}

		public string TcpExplicitHosts
		{
			get;
			set;
		}

		public string TcpExplicitHostsLine2
		{
			get;
			set;
		}

		public string InvalidClusterRemoteAddress
		{
			get;
			set;
		}

		/// <summary>
		/// Despite the Is prefix, these two hold text, not flags.
		/// </summary>
		public string IsInvalidHostAddress
		{
			get;
			set;
		}

		public string IsInvalidPortNumber
		{
			get;
			set;
		}

		public string ConfigurationSaved
		{
			get;
			set;
		}

		public string ConfigurationSaveFailed
		{
			get;
			set;
		}

		public string ConfigurationReset
		{
			get;
			set;
		}

		public string ConfigurationResetFailed
		{
			get;
			set;
		}

		/// <summary>
		/// The four ReleaseLicense and ReleasingLicense members are independent strings; nothing
		/// here selects among them by outcome.
		/// </summary>
		public string ReleaseLicenseButton
		{
			get;
			set;
		}

		public string ReleasingLicense
		{
			get;
			set;
		}

		public string ReleasingLicenseFailed
		{
			get;
			set;
		}

		public string ReleasingLicenseSuccess
		{
			get;
			set;
		}
		
		// help bits
		public string VersionTextLabel
		{
			get;
			set;
		}

		public string BuildNumberLabel
		{
			get;
			set;
		}

		public string SessionsLabel
		{
			get;
			set;
		}

		public string LicenseExpirationLabel
		{
			get;
			set;
		}

		public string SerialNumberLabel
		{
			get;
			set;
		}

		public string OnlineDocumentationLabel
		{
			get;
			set;
		}

		public string EULALabel
		{
			get;
			set;
		}

		public string ProductWebsiteLabel
		{
			get;
			set;
		}
		
		public string ConfigurationSaveWaitForReady
		{
			get;
			set;
		}
		
		public string Connecting
		{
			get;
			set;
		}

		/// <summary>
		/// Connecting, Connected, Pending and Closed are plain strings, and nothing here ties them
		/// to a connection state value.
		/// </summary>
		public string Connected
		{
			get;
			set;
		}

		public string Pending
		{
			get;
			set;
		}
		
		public string Closed
		{
			get;
			set;
		}
	}
}
