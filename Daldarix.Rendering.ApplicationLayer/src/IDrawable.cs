/*
 * Contract for a disposable object that draws itself and sets up its matrices from a time and an
 * aspect ratio.
 */
using System;
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer
{
    [Obfuscation(Exclude = true)]
    public interface IDrawable : IDisposable
    {
        void Draw();
        void SetupMatrices(float time, float aspectRatio);
    }
}
