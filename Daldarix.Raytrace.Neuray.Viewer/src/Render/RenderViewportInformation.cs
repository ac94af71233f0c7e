/*
 * Holds a viewport's pixel size and gamma correction, exposes them through IViewportInformation,
 * and raises PropertyChanged on each change.
 */
using System;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.General;
using System.ComponentModel;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Viewer.Render
{
    [Obfuscation(Exclude = true)]
    public class RenderViewportInformation : IViewportInformation, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at 1x1 until SetCurrentSize is called, and CurrentSize, CurrentPixelDimensions
        /// and GetCurrentSize all return this value.
        /// </summary>
        private Int2 size = new Int2(1,1);

        public void SetCurrentSize(Int2 size)
        {
            this.size = size;
            // Raised after the field is stored, so handlers reading CurrentSize see the new size.
            PropertyChanged.RaisePropertyChanged(this,"CurrentSize");
        }

        public void SetGamma(float correction)
        {
            GammaCorrection = correction;
            PropertyChanged.RaisePropertyChanged(this,"GammaCorrection");
        }

        public Int2 GetCurrentSize()
        {
            return size;
        }

        public Int2 CurrentSize => size;

        public Int2 CurrentPixelDimensions => size;

        /// <summary>
        /// Fixed bounds from (0,0) to int.MaxValue on both axes, so every pixel of any viewport
        /// lies inside them.
        /// </summary>
        public Int2 TileBoundMin
        {
            get { return new Int2(0,0); }
            set { throw new NotImplementedException(); }
        }

        public Int2 TileBoundMax
        {
            get { return new Int2(int.MaxValue, int.MaxValue); }
            set { throw new NotImplementedException(); }
        }

        public void SetTileBounds(Int2 min, Int2 max)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Starts at 0, and only SetGamma changes it.
        /// </summary>
        public float GammaCorrection { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
