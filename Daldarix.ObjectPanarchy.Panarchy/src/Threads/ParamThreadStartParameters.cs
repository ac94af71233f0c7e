/*
 * Start parameters whose delegate receives the promoted context together with StartArgs.
 */
namespace Daldarix.ObjectPanarchy.Panarchy.Threads
{
    public class ParamThreadStartParameters : BaseThreadStartParameters
    {
        private object startArgs;
        private ContextParamThreadStart paramThreadStart;

        public object StartArgs
        {
            get { return startArgs; }
            set { startArgs = value; }
        }

        public ContextParamThreadStart ContextParamThreadStart
        {
            get { return paramThreadStart; }
            set { paramThreadStart = value; }
        }

        /// <summary>
        /// Reads both properties when the thread runs, so values changed after CreateThread but
        /// before the thread is started still take effect.
        /// </summary>
        internal override void Start(IHierarchicalContext context)
        {
            paramThreadStart(context, startArgs);
        }

        public ParamThreadStartParameters(ContextParamThreadStart paramThreadStart, object startArgs)
        {
            this.startArgs = startArgs;
            this.paramThreadStart = paramThreadStart;
        }

    }
}
