/*
 * One renderer. Render draws into a target and returns a RenderResult, while BeginRender returns
 * only a bool; IsBusy, Iterations, Status, LastError and FrameReady sit alongside them. SetOption
 * takes a name and an untyped value.
 */
using System;
using System.Reflection;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true)]
    public interface INeurayRenderer : IDisposable
    {
        event EventHandler<FrameReadyEventArgs> FrameReady;
        event EventHandler<EventArgs> RenderEvent;

        RenderResult Render(IRenderTarget target, bool invalidate);

        bool BeginRender(IRenderTarget target, bool invalidate);

        bool IsBusy { get; }
        void Cancel(bool quickStop);
        int Iterations { get; }
        string Name { get; }
        RendererStatus Status { get; }
        RendererException LastError { get; }

        void SetOption(string name, object value);
    }
}
