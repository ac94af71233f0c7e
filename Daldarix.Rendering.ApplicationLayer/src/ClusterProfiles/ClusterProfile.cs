/*
 * Keeps the settings for one cluster connection: name, address, credentials, render and
 * transmission choices, and stream tuning. It raises a change notification from each setter so
 * bound views can follow edits. The profiles file stores the password only in its user-protected
 * form. It also turns the free-form address the user typed into the WebSocket endpoint used to
 * connect, and from that endpoint builds the web UI root address.
 */
using System;
using System.Security.Cryptography;
using System.Text;

using Daldarix.Common.Base.Maths;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.VizBoost.Common.Config;
using Daldarix.Common.Base.General;

namespace Daldarix.Rendering.ApplicationLayer.ClusterProfiles
{
    public class ClusterProfile : BindableObject, IClusterProfile
    {
        #region Fields

        /// <summary>
        /// Backs ClusterName and starts as empty, not null, because the setter calls Equals on it.
        /// </summary>
        string clusterName;
        bool isVcaCluster;
        int requestedNodes;
        ClusterTransmissionFormat clusterTransmissionFormat;
        ClusterRenderMode clusterRenderMode;
        ClusterTransmissionMode clusterTransmissionMode;
        /// <summary>
        /// Held in bits per second, while the StreamingBitrate property reads and writes megabits
        /// per second.
        /// </summary>
        float streamingBitrate;
        /// <summary>
        /// Backs StatusOrNodeCount, which can hold either a status text or a node count.
        /// </summary>
        string _nodeCount;
        bool _canConnect;
        string address;
        string _username;
        string _password; 
        #endregion

        /// <summary>
        /// Username and Password are set through their properties, so each raises its own change
        /// notification. The other defaults go straight into the fields. The default bitrate of 5E6
        /// reads back as 5 through StreamingBitrate.
        /// </summary>
        public ClusterProfile()
        {
            clusterName = string.Empty;
            Username = string.Empty;
            Password = string.Empty;

            clusterTransmissionFormat = ClusterTransmissionFormat.Jpg;
            clusterRenderMode = ClusterRenderMode.Iray;
            clusterTransmissionMode = ClusterTransmissionMode.Streaming;
            isVcaCluster = false;
            requestedNodes = 1;
            Latency = 0.5f;
            MaximumFrameRate = 15;
            streamingBitrate = 5E6f;
        }


        #region Properties

        #region IClusterProfile

        public bool CanConnect
        {
            get { return _canConnect; }
            // Unlike the guarded setters below, this one raises a notification even when the value
            // is unchanged, as do StatusOrNodeCount, Address, Username and Password.
            set { _canConnect = value; RaiseThisPropertyChanged("CanConnect"); }
        }

        public string ClusterName
        {
            get { return clusterName; }
            set
            {
                // Skipping an unchanged value avoids a needless notification to bound views.
                if (clusterName.Equals(value))
                {
                    return;
                }

                clusterName = value;
                RaiseThisPropertyChanged(@"ClusterName");
            }
        }

        public string StatusOrNodeCount
        {
            get { return _nodeCount; }
            set { _nodeCount = value; RaiseThisPropertyChanged("StatusOrNodeCount"); }
        }

        public string Address
        {
            get { return address; }
            set { address = value; RaiseThisPropertyChanged("Address"); }
        }

        public string Username
        {
            get { return _username; }
            set { _username = value; RaiseThisPropertyChanged("Username"); }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; RaiseThisPropertyChanged("Password"); }
        }

        /// <summary>
        /// The password as the profiles file stores it, protected for the current user. A plain
        /// Password element of an older file is still read, but it is no longer written.
        /// </summary>
        public string ProtectedPassword
        {
            // An empty or null Password is protected as an empty byte array, so the getter always
            // yields a Base64 string. Only the same Windows user can unprotect it.
            get { return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(Password ?? string.Empty), null, DataProtectionScope.CurrentUser)); }
            // Throws if the value is not valid Base64 or cannot be unprotected for this user.
            set { Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser)); }
        }

        /// <summary>
        /// XmlSerializer checks a method named ShouldSerialize plus a property name before writing
        /// that property. Returning false keeps the Password element out of the output.
        /// </summary>
        public bool ShouldSerializePassword()
        {
            return false;
        }

        public bool IsVcaCluster
        {
            get { return isVcaCluster; }
            set
            {
                if (isVcaCluster == value)
                {
                    return;
                }

                isVcaCluster = value;
                RaiseThisPropertyChanged(@"IsVcaCluster");
            }
        }

        public ClusterRenderMode ClusterRenderMode
        {
            get { return clusterRenderMode; }
            set
            {
                if (clusterRenderMode == value)
                {
                    return;
                }

                clusterRenderMode = value;
                RaiseThisPropertyChanged(@"ClusterRenderMode");
            }
        }

        public ClusterTransmissionFormat ClusterTransmissionFormat
        {
            get { return clusterTransmissionFormat; }
            set
            {
                if (clusterTransmissionFormat.Equals(value))
                {
                    return;
                }

                clusterTransmissionFormat = value;
                RaiseThisPropertyChanged(@"ClusterTransmissionFormat");
            }
        }

        public ClusterTransmissionMode ClusterTransmissionMode
        {
            get { return clusterTransmissionMode; }
            set
            {
                if (clusterTransmissionMode.Equals(value))
                {
                    return;
                }

                clusterTransmissionMode = value;
                RaiseThisPropertyChanged(@"ClusterTransmissionMode");
            }
        }

        public int RequestedNodes
        {
            get { return requestedNodes; }
            set
            {
                if (requestedNodes == value)
                {
                    return;
                }

                requestedNodes = value;
                RaiseThisPropertyChanged(@"RequestedNodes");
            }
        }

        public float StreamingBitrate
        {
            // Converts the stored bits per second to megabits, so a stored 5E6 reads as 5.
            get { return streamingBitrate / 1000000.0f; }
            set
            {
                if (MathHelpers.FloatingEqual(streamingBitrate, value))
                {
                    return;
                }

                // Setting 8 stores 8E6 bits per second.
                streamingBitrate = value * 1000000.0f;
                RaiseThisPropertyChanged(@"StreamingBitrate");
            }
        }

        /// <summary>
        /// Latency through ServerVersionInfo are plain auto-properties and raise no change
        /// notification.
        /// </summary>
        public float Latency { get; set; }

        public int MaximumFrameRate { get; set; }

        public string ClientVersionInfo { get; set; }

        public string ServerVersionInfo { get; set; }

        #endregion IClusterProfile

        #endregion Properties

        #region Functions

        public string GetResolvedAddress()
        {
            // Forwards this profile's VCA flag and address to the static resolver.
            return GetResolvedAddressFrom(IsVcaCluster, Address);
        }

        /// <summary>
        /// Only the host, port and path of the input are kept. Any scheme is replaced with wss, and
        /// any query is dropped.
        /// </summary>
        public static string GetResolvedAddressFrom(bool isVca, string address)
        {
            // Validate Cluster Info
            if (string.IsNullOrEmpty(address))
            {
                // A null or empty address yields an empty string, not an exception.
                return "";
            }

            if (isVca)
            {
                // VCA cluster automatically append default port number if not exist.
                var uri = new UriBuilder(address).Uri;

                // If URI has empty host, this is not valid URI, try to add wss://
                if (string.IsNullOrEmpty(uri.Host))
                {
                    uri = new UriBuilder(@"wss://" + address).Uri;
                }
                return @"wss://" + uri.Host + @":" + (uri.IsDefaultPort ? "443" : uri.Port.ToString());
            }

            {
                // Extranet Cluster Controller does not automatically append default port number if not exist.
                var uri = new UriBuilder(address).Uri;

                // If URI has empty host, this is not valid URI, try to add wss://
                if (string.IsNullOrEmpty(uri.Host))
                {
                    uri = new UriBuilder(@"wss://" + address).Uri;
                }

                var returnAddress = @"wss://" + uri.Host + @":" + (uri.IsDefaultPort ? "8998" : uri.Port.ToString());
                if (string.IsNullOrEmpty(uri.AbsolutePath) || uri.AbsolutePath == @"/")
                {
                    returnAddress += @"/vizboost";
                }
                else
                {
                    returnAddress += uri.AbsolutePath;
                }

                return returnAddress;
            }
        }

        public string GetBoostWebUiRootAddress()
        {
            // Parses the resolved wss address again only to get its host. The port and path from
            // the profile are discarded.
            var uridFromIp = new UriBuilder(GetResolvedAddress()).Uri;
            // The web UI is always reached over plain http on the fixed port from the shared
            // VizBoost parameters, whatever port the cluster endpoint uses.
            return @"http://" + uridFromIp.Host + @":" + VizBoostCommonParameters.VizBoostWebUiHttpPort;
        }

        #endregion Functions
    }
}
