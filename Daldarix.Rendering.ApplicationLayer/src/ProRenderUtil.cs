using LANLETRA.ProRender.Visualize.Api;
using Daldarix.Cloud.Common;
using Daldarix.Common.Interfaces.System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Daldarix.Rendering.ApplicationLayer
{
    public class ProRenderUtil
    {
        /// <summary>
        /// Returns a list of GpuDevice from the host machine
        /// </summary>
        /// <returns>The list of active GPU devices</returns>
        public static List<GpuDevice> ProRenderActiveGpuDevices()
        {
            var gpus = new List<GpuDevice>();

            // Ids are 1-based positions in RprVizApi.RenderDevices, so the first device gets Id 1.
            // They depend on enumeration order, not on the device.
            for (int i=0; i<RprVizApi.RenderDevices.Count; i++)
            {
                var renderDevice = RprVizApi.RenderDevices[i];
                var gpuDevice = new GpuDevice() {
                                    Id = (uint)(i+1),
                                    MemorySize = renderDevice.VideoMemory * 1024L * 1024L,
                                    Name = renderDevice.PublicName,
                                    IsEnabled = false                
                };
                gpus.Add(gpuDevice);             
            }

            return gpus;
        }

        /// <summary>
        /// Returns the list of ProRender Gpu settings
        /// </summary>
        /// <param name="userSettings">Current user settings</param>
        /// <returns>The list of ProRender Gpu devices from the user settings</returns>
        public static List<GpuDevice> ProRenderSettingsGpuDevices(IUserSettings userSettings)
        {
            var gpus = new List<GpuDevice>();

            if (userSettings.ProRenderGpuDevices == null) return gpus;

            var gpuConverter = new GpuDeviceConverter();
            
            foreach (string encodedDevice in userSettings.ProRenderGpuDevices)
            {
                var decodedDevice = gpuConverter.ConvertFromString(encodedDevice);

                // The "as" cast adds null when the converter returns anything other than a
                // GpuDevice.
                gpus.Add(decodedDevice as GpuDevice);
            }

            return gpus;
        }

        /// <summary>
        /// Returns a bool indicating if the specified Gpu is enabled
        /// </summary>
        /// <param name="gpus">List of gpu devices</param>
        /// <param name="gpuName">Gpu name to check</param>
        /// <returns>true if the gpu is enabled</returns>
        public static bool IsProRenderGpuEnabled(List<GpuDevice> gpus, string gpuName)
        {
            foreach (var gpu in gpus)
            {
                // Matching is by name only, and the first match wins, so identical cards share one
                // enabled state.
                if (gpu.Name == gpuName)
                {
                    return gpu.IsEnabled;
                }
            }
            return false;
        }

        /// <summary>
        /// Encodes the current ProRender device settings to a list of encoded strings
        /// </summary>
        /// <returns>The list containing the encoded representations of the ProRender devices</returns>
        private static StringCollection ProRenderGpuDevicesEncodedList(IUserSettings userSettings)
        {
            var encodedList = new StringCollection();

            var activeGpus = ProRenderActiveGpuDevices();
            var settingsGpus = ProRenderSettingsGpuDevices(userSettings);

            var gpuConverter = new GpuDeviceConverter();

            // With no saved list, every detected device is enabled.
            bool firstTime = (userSettings.ProRenderGpuDevices == null ||
                              userSettings.ProRenderGpuDevices.Count == 0);


            foreach (var gpu in activeGpus)
            {
                // Apply settings values
                gpu.IsEnabled = (IsProRenderGpuEnabled(settingsGpus, gpu.Name) || firstTime);
                 
                // Add it to the encoded list
                encodedList.Add(gpuConverter.ConvertToString(gpu));
            }

            return encodedList;
        }

        /// <summary>
        /// It checks for ProRender devices not encoded in the user settings and encodes them
        /// </summary>
        public static void PopulateUserSettingsRenderEngine(IUserSettings userSettings)
        {
            var gpuList = ProRenderGpuDevicesEncodedList(userSettings);

            // gpuList is always a new collection, so the reference comparison is always unequal
            // and settings are replaced and saved on every call.
            if (userSettings.ProRenderGpuDevices == null || userSettings.ProRenderGpuDevices != gpuList)
            {
                userSettings.ProRenderGpuDevices = gpuList;

                // CPU rendering is forced on when no GPU is detected. It is never switched off
                // here.
                if (gpuList.Count == 0)
                {
                    userSettings.ProRenderIsCpuEnabled = true;
                }

                userSettings.Save();
            }
        }
    }
}
