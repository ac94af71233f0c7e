/*
 * Carries renderer settings: admin site, logging, shader path, proxy, CPU use, GPU devices and
 * renderer options. Clone gives the copy its own collections. ValueEquals, Equals and GetHashCode
 * compare by value over the shader path, proxy, CPU, GPU and option fields; the admin site and log
 * settings are not part of this. A field added to ValueEquals must also be folded into
 * GetHashCode.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types.Interfaces;

namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    public class Configuration
    {
        public bool EnableAdminWebsite { get; set; }
        public int AdminWebsitePort { get; set; }
        public string LogFilename { get; set; }
        public string ShadersPath { get; set; }
        public string ProxyServer { get; set; }
        public string ProxyUsername { get; set; }
        public string ProxyPassword { get; set; }
        public float CpuLoad { get; set; }
        public bool CpuEnabled { get; set; }
        public bool GpuDetectionEnabled { get; set; }

        public List<IGpuDevice> GpuDevices { get; set; }

        public Configuration Clone()
        {
            // MemberwiseClone shares every reference value, so the next two lines give the clone
            // its own GPU list and option list.
            var clone = (Configuration)this.MemberwiseClone();
            clone.GpuDevices = this.GpuDevices?.DeepClone();
            // ToList reads a lazily built options sequence once into a new list, so the clone does
            // not re-run it. The option values are still shared.
            clone.RendererOptions = this.RendererOptions?.ToList();
            return clone;
        }

        public bool ValueEquals(Configuration other)
        {
            // A null other is never equal. The string checks below are ordinal, so a difference in
            // case counts as a difference.
            if (other == null)
                return false;

            if (!string.Equals(ShadersPath, other.ShadersPath, global::System.StringComparison.Ordinal))
                return false;
            if (!string.Equals(ProxyServer, other.ProxyServer, global::System.StringComparison.Ordinal))
                return false;
            if (!string.Equals(ProxyUsername, other.ProxyUsername, global::System.StringComparison.Ordinal))
                return false;
            if (!string.Equals(ProxyPassword, other.ProxyPassword, global::System.StringComparison.Ordinal))
                return false;
            if (!MathHelpers.FloatingEqual(CpuLoad, other.CpuLoad))
                return false;
            if (CpuEnabled != other.CpuEnabled)
                return false;
            if (GpuDetectionEnabled != other.GpuDetectionEnabled)
                return false;
            // RendererOptions are compared in key order, matching the order used by the hash.
            if ((RendererOptions == null) != (other.RendererOptions == null))
                return false;
            // Sorting both sides makes order irrelevant, so {b:1, a:2} equals {a:2, b:1}. A
            // different count or any differing pair returns false.
            if (RendererOptions != null && !RendererOptions.OrderBy(kv => kv.Key).SequenceEqual(other.RendererOptions.OrderBy(kv => kv.Key)))
                return false;
            if (!GpuDevices.AreEqual(other.GpuDevices))
                return false;
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is Configuration other && ValueEquals(other);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                int hash = 17;

                hash = hash * 23 + (ShadersPath?.GetHashCode() ?? 0);
                hash = hash * 23 + (ProxyServer?.GetHashCode() ?? 0);
                hash = hash * 23 + (ProxyUsername?.GetHashCode() ?? 0);
                hash = hash * 23 + (ProxyPassword?.GetHashCode() ?? 0);
                hash = hash * 23 + CpuLoad.GetHashCode();
                hash = hash * 23 + CpuEnabled.GetHashCode();
                hash = hash * 23 + GpuDetectionEnabled.GetHashCode();

                if (GpuDevices != null)
                {
                    foreach (var gpu in GpuDevices)
                    {
                        hash = hash * 23 + (gpu != null ? new GpuDeviceComparer().GetHashCode(gpu) : 0);
                    }
                }

                if (RendererOptions != null)
                {
                    // Options are hashed in key order, the same order ValueEquals uses, so the
                    // same pairs in any order hash alike.
                    foreach (var opt in RendererOptions.OrderBy(kv => kv.Key))
                    {
                        hash = hash * 23 + (opt.Key?.GetHashCode() ?? 0);
                        hash = hash * 23 + (opt.Value?.GetHashCode() ?? 0);
                    }
                }

                return hash;
            }
        }

        public IEnumerable<KeyValuePair<string, object>> RendererOptions { get; set; }
    }
}
