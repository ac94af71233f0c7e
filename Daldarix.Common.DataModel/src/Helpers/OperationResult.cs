using System;
using Daldarix.Common.Base.General;

namespace Daldarix.Common.DataModel.Helpers {

    /// <summary>
    /// What is left of an operation whose heavy work is done: the part that must still run, on the
    /// thread that owns the document. It can be run directly or handed on as an action.
    /// </summary>
    public class OperationResult {
        private readonly Action completion;

        public OperationResult(Action completion) {
            this.completion = completion;
        }

        public void Invoke() {
            completion?.Invoke();
        }

        public static implicit operator Action(OperationResult result) {
            return result.Invoke;
        }

        public static implicit operator VoidDelegate(OperationResult result) {
            return result.Invoke;
        }
    }
}
