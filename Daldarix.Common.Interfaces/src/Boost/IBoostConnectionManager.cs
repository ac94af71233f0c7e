/*
 * Declares a connection manager configured by BoostAddress and BoostPort that reports state
 * changes through INotifyPropertyChanged. Its asynchronous connect and prepare calls return
 * success as a bool, and it takes render status codes as plain ints.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Daldarix.Common.Interfaces.Boost
{
    public interface IBoostConnectionManager : INotifyPropertyChanged
    {
        /// <summary>
        /// The event argument is a TaskCompletionSource&lt;bool&gt;, so a handler answers the
        /// request by completing it with true or false, and the raiser can await its Task.
        /// </summary>
        event EventHandler<TaskCompletionSource<bool>> RequestDisconnection;
        int BoostPort { get; set; }
        string BoostAddress { get; set; }
        int NordaTorPort { get; }
        bool GPURender { get; }

        bool ConnectionStale { get; }

        bool Connected { get; }
        string ConnectionStatus { get; }
        bool IsLiveRenderingWithCluster { get; set; }

        Task<bool> PrepareToRender();
        Task<bool> TryConnectAsync();

        /// <summary>
        /// Takes address and port as arguments, together with an isVisualize flag, unlike the
        /// parameterless overload.
        /// </summary>
        Task<bool> TryConnectAsync(string address, int port, bool isVisualize);

        void Connect();
        void Close();
        /// <summary>
        /// Status codes are untyped ints here and in FinalizeRender and UpdateRenderJobStatus, so
        /// callers and implementers must agree on the values.
        /// </summary>
        void SetStatus(int status);
        void FinalizeRender(int status);
        void UpdateRenderJobStatus(int status);
        void UpdateCancellationAction(Action cancellationAction);
    }
}
