using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Exceptions
{
    /// <summary>
    /// Renderer error codes are negative with fixed values, so they can be told apart from
    /// non-negative results. Gaps such as -16 to -19 are unassigned; never reuse an existing number
    /// for a different meaning.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum RendererErrorCodeEnum
    {
        /**
        * The render was interrupted by a cancel or stop; not a failure.
        */
        Interrupted = -1,

        /**
        * An error occured in a rendering thread. This is probably a serious
        * bug in the renderer and should be reported.
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_ThreadFault")]
        ThreadFault = -2,

        /**
        * Parts of the scene have incompatible render capabilities.
        * Usually this means that two or more meshes disagree about whether
        * they are translucent, metallic, 2/3/4D etc
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_InvalidParameters")]
        InvalidParameters = -3,

        /**
        * An unexpected internal error occured while rendering.
        * This a renderer bug and should be reported.
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_InternalRenderingError")]
        InternalRenderingError = -4,

        /**
        * The renderer ran out of memory. This could mean RAM or VRAM.
        * IMPORTANT NOTE: Currently we only detect RAM out of 
        * memory conditions that happen explicitly in the renderer. We
        * DO NOT (yet) detect memory errors thrown from 3rd party libs,
        * 3rd party driver, or OS level memory issues. What that
        * means is that if this error code IS returned, you're definately
        * out of memory. But if it is NOT, you may have memory problems
        * that are unreported.
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_OutOfMemory")]
        OutOfMemory = -5,

        /*
        * Thje image size cannoit be accomodated in memory
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_CanvasTooLargeForMemory")]
        CanvasTooLargeForMemory = -6,

        /**
        * The renderer was passed invalid input data
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_InvalidRenderContext")]
        InvalidRenderContext = -7,

        /**
        * The renderer was requested to render to an unsupported render target. Client 
        * should never receive this, since it should have queried renderer capabilities
        * and been informed of supported targets before making a conn
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_UnsupportedRenderTargetType")]
        UnsupportedRenderTargetType = -8,

        /**
        * Something unexpected happened with the transaction scope (aka high level locking)
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_MismatchedTransactionScope")]
        MismatchedTransactionScope = -9,

        /**
        * The GPU combination you've chosen has no GPU devices available.
        * This should never be passed back, since we should inform client of the GPU devices available
        * before proceeding
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_NoGpusOrSelectedDeviceCombinationAvailable")]
        NoGpusOrSelectedDeviceCombinationAvailable = -10,

        /**
        * The GPU setup is incompatible with OpenGL rendering
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_InvalidOpenGLSetup")]
        InvalidOpenGLSetup = -11,

        /**
        * Could not connect to the bridge server
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_BridgeConnectionError")]
        BridgeConnectionError = -12,

        /*
        * Bridge server does not support video streaming
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_BridgeStreamingDisabled")]
        BridgeStreamingDisabled = -13,

        /**
        * The bridge server did not respond in a timely manner
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_BridgeServerUnresponsive")]
        BridgeServerUnresponsive = -14,

        /*
        * An unexpected bridge video error has occured
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_BridgeVideoError")]
        BridgeVideoError = -15,

        /**
        * License that needed to be acquired to check out a license was not
        * available.
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_LicensingError")]
        LicensingError = -20,

        /**
        * A general exception, not covered above, as occured.
        */
        [Description("GlobalExceptionResources.GlobalExceptionResource.GlobalException_Rendering_Other")]
        Other = -999,

        /**
        * The render was interrupted before it finished.
        */
        OperationInterrupted
    }
}
