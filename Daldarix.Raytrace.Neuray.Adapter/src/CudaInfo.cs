/*
 * Reports whether CUDA is usable, along with its device count, driver version and runtime version,
 * by passing each query to a native CudaCheck call. All four properties share one latch,
 * isNotValid. The first time any native call throws, the exception is logged and the latch is set.
 * After that, every property returns false or 0 without calling native code again. Until a
 * failure, each read calls native code afresh, so nothing is cached on success.
 */
using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.Raytrace.Neuray.Adapter
{
    /// <summary>
    /// Provides methods to obtain information relevant to the CUDA environment.
    /// </summary>
    public class CudaInfo : ICudaInfo
    {
        private static readonly ILog Log = LogManager.GetLogger();

        /// <summary>
        /// Null and false both mean native calls may still be tried. The field is only ever set to
        /// true and never cleared, so one failure disables every property of this instance for its
        /// lifetime.
        /// </summary>
        private bool? isNotValid;


        /// <summary>
        /// Indicates whether or not CUDA is presently initialized and valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Checking the latch first stops a missing native library from being probed, and
                // logged, again on every read.
                if (isNotValid.HasValue && isNotValid.Value) return false;

                try
                {
                    return NativeMethods.CudaCheck_IsValid();
                }
                catch (System.DllNotFoundException e)
                {
                    // A missing native library and any other exception are handled alike apart
                    // from the log text: the error is logged, the latch is set and control falls
                    // through to return false.
                    Log.Error("DllNotFoundException caught in function CudaCheck_IsValid!", e);
                    isNotValid = true;
                }
                catch (System.Exception ex)
                {
                    Log.Error("Exception caught in function CudaCheck_IsValid!", ex);
                    isNotValid = true;
                }
                // False here means CUDA could not be queried, and callers cannot tell that apart
                // from the native check reporting CUDA as invalid.
                return false;
            }
        }


        /// <summary>
        /// Number of CUDA devices available.
        /// </summary>
        public int DeviceCount
        {
            get
            {
                // Returns 0 once the latch is set, so a count of zero may also mean that an
                // earlier native query failed.
                if (isNotValid.HasValue && isNotValid.Value) return 0;

                try
                {
                    return NativeMethods.CudaCheck_GetDeviceCount();
                }
                catch (System.DllNotFoundException e)
                {
                    Log.Error("DllNotFoundException caught in function CudaCheck_GetDeviceCount!", e);
                    isNotValid = true;
                }
                catch (System.Exception ex)
                {
                    Log.Error("Exception caught in function CudaCheck_GetDeviceCount!", ex);
                    isNotValid = true;
                }
                return 0;
            }
        }


        /// <summary>
        /// Version of CUDA driver being used.
        /// </summary>
        public int DriverVersion
        {
            get
            {
                if (isNotValid.HasValue && isNotValid.Value) return 0;

                try
                {
                    return NativeMethods.CudaCheck_GetDriverVersion();
                }
                catch (System.DllNotFoundException e)
                {
                    Log.Error("DllNotFoundException caught in function CudaCheck_GetDriverVersion!", e);
                    isNotValid = true;
                }
                catch (System.Exception ex)
                {
                    Log.Error("Exception caught in function CudaCheck_GetDriverVersion!", ex);
                    isNotValid = true;
                }
                return 0;
            }
        }


        /// <summary>
        /// Version of CUDA runtime being used.
        /// </summary>
        public int RuntimeVersion
        {
            get
            {
                // This reads the same latch as IsValid, DeviceCount and DriverVersion, so a
                // failure in any of them makes this property return 0 as well.
                if (isNotValid.HasValue && isNotValid.Value) return 0;

                try
                {
                    return NativeMethods.CudaCheck_GetRuntimeVersion();
                }
                catch (System.DllNotFoundException e)
                {
                    Log.Error("DllNotFoundException caught in function CudaCheck_GetRuntimeVersion!", e);
                    isNotValid = true;
                }
                catch (System.Exception ex)
                {
                    Log.Error("Exception caught in function CudaCheck_GetRuntimeVersion!", ex);
                    isNotValid = true;
                }
                return 0;
            }
        }
    }
}
