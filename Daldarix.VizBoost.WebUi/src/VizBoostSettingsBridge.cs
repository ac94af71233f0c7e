/*
 * Copies cluster and bridge settings between Settings.Default and a VizBoostSettingsSerializable,
 * with one method for each direction.
 */
using System;
using System.Linq;
using Daldarix.VizBoost.Common.Config;
using Daldarix.VizBoost.Common.Interfaces;

namespace Daldarix.VizBoost.WebUi
{
	public static class VizBoostSettingsBridge
	{
		public static VizBoostSettingsSerializable InitializeFromVizBoostSettings()
		{
			var sobj = new VizBoostSettingsSerializable();
			sobj.BridgePort = Settings.Default.BridgePort;
			// The enum name is lowercased here and parsed case-insensitively on the way back, so a
			// round trip keeps the same mode.
			sobj.ClusterDiscoveryMode = Settings.Default.ClusterDiscoveryMode.ToString().ToLowerInvariant();
			sobj.ClusterRemoteAddress = Settings.Default.ClusterRemoteAddress;
			sobj.ClusterRemoteAddressTcp = Settings.Default.ClusterRemoteAddressTCP;
			sobj.ClusterLocalInterfacePort = Settings.Default.ClusterLocalInterfacePort;
			sobj.ClusterTcpExplicitHosts = "";
			sobj.ClusterName = Settings.Default.ClusterName;
			// Hosts are joined one per line; a null collection leaves the empty string set above.
			if ( null != Settings.Default.ClusterTCPExplicitHosts )
			{
				sobj.ClusterTcpExplicitHosts =
					string.Join( "\n", Settings.Default.ClusterTCPExplicitHosts.Cast<string>() );
			}

			return sobj;
		}

		public static bool PushToVizBoostSettings( VizBoostSettingsSerializable s )
		{
			ConfigEnums.IrayClusterDiscoveryMode discoveryMode;
			// An unknown mode returns false before any setting is written, so a rejected object
			// changes nothing.
			if ( !Enum.TryParse( s.ClusterDiscoveryMode, true, out discoveryMode ) )
			{
				return false;
			}

			Settings.Default.BridgePort = s.BridgePort;
			Settings.Default.ClusterDiscoveryMode = discoveryMode;
			Settings.Default.ClusterRemoteAddress = s.ClusterRemoteAddress;
			Settings.Default.ClusterRemoteAddressTCP = s.ClusterRemoteAddressTcp;
			Settings.Default.ClusterLocalInterfacePort = s.ClusterLocalInterfacePort;
			Settings.Default.ClusterName = s.ClusterName;
			if ( !string.IsNullOrEmpty( s.ClusterTcpExplicitHosts ) )
			{
				Settings.Default.ClusterTCPExplicitHosts = new System.Collections.Specialized.StringCollection();
				// Commas, semicolons and line breaks all separate hosts, and empty pieces are
				// dropped, so "a,b\r\nc;" yields a, b and c. Spaces are kept, so "a, b" yields a
				// and " b".
				foreach ( var s2 in s.ClusterTcpExplicitHosts.Split( new[] { ',', '\n', '\r', ';' }, StringSplitOptions.RemoveEmptyEntries ) )
				{
					Settings.Default.ClusterTCPExplicitHosts.Add( s2 );
				}
			}
			else if ( null != Settings.Default.ClusterTCPExplicitHosts )
			{
				// An empty or null host string clears the stored list rather than leaving the old
				// hosts in place.
				Settings.Default.ClusterTCPExplicitHosts.Clear();
			}

			return true;
		}
	}
}
