using System;

namespace Daldarix.Common.Base.Renderer
{
    /// <summary>
    /// Progress reported by a renderer while it renders or uploads a scene to a cluster. Kind
    /// says what Value counts: iterations, bytes, or an upload code.
    /// </summary>
    public class RenderProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Upload codes carried in Value when Kind is UploadProgress. The first three start a new
        /// transfer.
        /// </summary>
        public const int NotifySend = 0;
        public const int NotifyReady = 1;
        public const int SendFlowStart = 2;
        public const int RecvFlowStart = 3;
        public const int SendFlowFinish = 4;
        public const int RecvFlowFinish = 5;

        /// <summary>
        /// What Value counts.
        /// </summary>
        public enum ProgressEnum
        {
            Render,
            Iteration,
            IterationProgress,
            /// <summary>
            /// Value is an upload code or a bridge message tag.
            /// </summary>
            Upload,
            UploadProgress,
            /// <summary>
            /// Value is a byte count.
            /// </summary>
            UploadSize,
            UploadCount,
            SendBridgeDataProgress,
            RecvBridgeDataProgress,
            BridgeTotalBytesToSend,
            BridgeTotalBytesSent
        }

        /// <summary>
        /// Stage of a scene upload to a cluster.
        /// </summary>
        public enum BridgeUploadStateEnum
        {
            Unknown,
            An_Undefined_State,
            Idle,
            NotifySend,
            Begin_uploading_graph,
            Uploading_graph,
            DataUpload,
            SendFinish,
            RecvFlow,
            DataReceive,
            RecvFinish,
            Handshake_ack_received,
            UploadCompleted,
            Done,
            Render_progressing
        }

        /// <summary>
        /// Bridge messages whose tag arrives in Value during an upload.
        /// </summary>
        public enum BridgeMessageTags
        {
            BM_CMD_NEW_SCENE = 1,
            BM_CMD_NEW_SHARED_FILE,
            BM_CMD_NEW_CLIENT_DATA,
            BM_CMD_MODIFY_GRAPH,
            BM_CMD_RENDER_COMMAND,
            BM_MSG_RENDERING
        }

        public ProgressEnum Kind { get; }

        public double Value { get; }

        public RenderProgressEventArgs(ProgressEnum kind, double value)
        {
            Kind = kind;
            Value = value;
        }
    }
}
