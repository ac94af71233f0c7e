using System;
using System.Globalization;
using System.Linq;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.QueueServer.Common.Properties {
    
    internal sealed partial class Settings {
        
        /// <summary>
        /// The value the Queue UI's options wrote into the program data copy of the queue server's
        /// configuration, else this file's own, as StorageEngine reads its storage path.
        /// </summary>
        private object Configured(string settingName) {
            object value = this[settingName];
            var setting = ProductSettingsExtensions.LoadConfiguration("VelroRo.Queue.Server")?.Descendants("setting").FirstOrDefault(s => s.FirstAttribute.Value.Equals(settingName));
            return setting == null ? value : Convert.ChangeType(setting.Value, value.GetType(), CultureInfo.InvariantCulture);
        }
    }
}
