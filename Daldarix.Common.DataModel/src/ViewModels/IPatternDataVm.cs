/*
 * Holds a settable pattern instance data model, with calls to rebuild the pattern and apply its
 * formation. It is disposable.
 */
namespace Daldarix.Common.DataModel.ViewModels {
    using System;
    using System.Reflection;

    using Daldarix.Common.DataModel.DataModels;

    [Obfuscation(Exclude = true)]
    public interface IPatternDataVm : IDisposable {
        IPatternInstanceDm DataModel { get; set; }
        void ReconstructPattern();
        void ApplyFormation();
    }
}
