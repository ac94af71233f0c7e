/*
 * Derives product identity strings from the executing assembly's AssemblyFileVersion and
 * AssemblyConfiguration attributes, reading each once and keeping it in a static field. The
 * version feeds the release year, the service prefix and the platform major number. The build type
 * decides IsPrerelease and whether the description appends it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Daldarix.Common.Base.Diagnostics
{
	public static class ProductVersionUtil
	{
		private static readonly ILog Log = LogManager.GetLogger();
		private static Version version;
		private static string productBuildType;

		public static Version ProductVersion
		{
			get
			{
				if (version == null)
				{
					// Seeded with 0.0, which is returned when the assembly has no
					// AssemblyFileVersion attribute; otherwise the first attribute that parses
					// wins.
					version = new Version();
					var assembly = Assembly.GetExecutingAssembly();
					foreach (var attribute in assembly.GetCustomAttributes(false).OfType<AssemblyFileVersionAttribute>())
					{
						if (Version.TryParse(attribute.Version, out version))
							break;
						Log.ErrorFormat("Invalid AssemblyFileVersion syntax in {0}: \"{1}\"", assembly.Location, attribute.Version);
					}
				}

				return version;
			}
		}

		public static string ProductVersionDescription
		{
			get
			{
				if (IsPrerelease)
				{
					return string.Format("{0} ({1})", ProductVersion, ProductBuildType);
				}
				else
				{
					return ProductVersion.ToString();
				}
			}
		}

		public static string ProductBuildType
		{
			get
			{
				if (productBuildType == null)
				{
					var assembly = Assembly.GetExecutingAssembly();
					foreach (var attribute in assembly.GetCustomAttributes(false).OfType<AssemblyConfigurationAttribute>())
					{
						// The last attribute found wins; with none, the getter below caches
						// "Custom".
						productBuildType = attribute.Configuration;
					}
				}

				return productBuildType ?? (productBuildType = "Custom");
			}
		}

		/// <summary>
		/// Any build type other than exactly "Deployment", including the "Custom" fallback, counts
		/// as prerelease.
		/// </summary>
		public static bool IsPrerelease => ProductBuildType != "Deployment";

		/// <summary>
		/// Major 26 gives "2018" and Major 27 gives "2019".
		/// </summary>
		public static string SolidworksReleaseYear => (ProductVersion.Major + 2018 - 26).ToString(CultureInfo.InvariantCulture);

		public static string ProductFlavorStd = "Standard";
		public static string ProductFlavorPro = "Professional";

		public static string PublisherName => "SOLIDWORKS";
		public static string ProductName => "Visualize";
		public static string ServicePrefix => "SWVisualize" + SolidworksReleaseYear;
		public static string ProductReleaseType => "SP0";

		public static string PublisherProductName => PublisherName + " " + ProductName;
		public static string PublisherProductVersionName => PublisherName + " " + ProductName + " " + SolidworksReleaseYear;
		/// <summary>
		/// Major 26 gives "420".
		/// </summary>
		public static string PlatformVersionMajor => (ProductVersion.Major + 394).ToString(CultureInfo.InvariantCulture);
	}
}
