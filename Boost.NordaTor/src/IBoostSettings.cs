using System.ComponentModel;
using System.Reflection;

namespace Boost.NordaTor
{
    /// <summary>
    /// Defines the interface for Boost settings. 
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IBoostSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether this machine is the Coordinator.
        /// </summary>
        bool IsCoordinator { get; set; }

        /// <summary>
        /// Gets or sets the Coordinator's IP Address.
        /// </summary>
        string CoordinatorIPAddress { get; set; }

        /// <summary>
        /// Gets or sets the port address.
        /// </summary>
        int BoostPort { get; set; }

        /// <summary>
        /// Gets or sets the nordaTor port
        /// </summary>
        int NordaTorPort { get; set; }

        /// <summary>
        /// Gets or sets the interface to use for binding the coordinator.
        /// This is the hostname or ip address key used to publish the coordinator. All nodes
        /// will need to use this value when binding to them.
        /// </summary>
        string CoordinatorInterface { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether rendering is enabled.
        /// </summary>
        bool RenderEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether notifications are enabled.
        /// </summary>
        bool NotificationEnabled { get; set; }
    }
}
