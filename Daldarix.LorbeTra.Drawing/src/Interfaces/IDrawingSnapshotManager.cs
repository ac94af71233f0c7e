namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    using System.Windows.Media.Imaging;
    using Base;
    using Common.Base.Types;
    using Common.Graphics.Framework;
    using Common.Interfaces.Progress;
    using Exchange.Imaging.Types;
    using System.IO;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// This method defines the access to the 'accumulated' snapshot capabilities, specifically the
    /// don't disturb the viewport behaviour of the functions here.
    /// </summary>
    public delegate void AccumulationFrameInitializationDelegate(AccumulatorSimpleFrameContext p);

    /// <summary>
    /// This interface defines the public access to the drawing snapshot manager
    /// </summary>
    [Obfuscation(Exclude=true)]
    public interface IDrawingSnapshotManager
    {
        /// <summary>
        /// This method performs a snapshot
        /// </summary>
        /// <param name="strategy">The strategy</param>
        /// <param name="settings">The state settings</param>
        /// <param name="size">The size of the return image</param>
        /// <param name="includeAlpha">Whether or not to include the alpha channel</param>
        /// <param name="progressState">The progress state manager</param>
        /// <returns>A snapshot in bitmap image format</returns>
        BitmapImage DoSimpleSnapshot(IDrawingStrategy strategy, DrawingSettings settings, Int2 size, bool includeAlpha, IProgressState progressState);

        /// <summary>
        /// This method performs a snapshot
        /// </summary>
        /// <param name="strategy">The strategy</param>
        /// <param name="settings">The state settings</param>
        /// <param name="size">The size of the return image</param>
        /// <param name="progressState">The progress state manager</param>
        /// <returns>A snapshot in a memory stream format</returns>
        MemoryStream DoSimpleSnapshotIntoMemoryStream(IDrawingStrategy strategy, DrawingSettings settings, Int2 size, IProgressState progressState);

        /// <summary>
        /// This method performs a snapshot into memory stream using multiple strategies.
        /// </summary>
        /// <param name="strats">The strategies</param>
        /// <param name="settings">The state settings</param>
        /// <param name="size">The size of the return image</param>
        /// <param name="progressState">The progress state manager</param>
        /// <returns>A snapshot in a memory stream format</returns>
        MemoryStream DoSimpleMultiStrategySnapshotIntoMemoryStream(IList<IDrawingStrategy> strats, DrawingSettings settings, Int2 size, IProgressState progressState);

        /// <summary>
        /// This method performs a snapshot of an accumulated image from a given strategy
        /// </summary>
        /// <param name="strategy">The strategy</param>
        /// <param name="settings">The state settings</param>
        /// <param name="accumulationCount">The number of accumulations to perform</param>
        /// <param name="size">The size of the return image</param>
        /// <param name="includeAlpha">Whether or not to include the alpha channel</param>
        /// <param name="progressState">The progress state manager</param>
        /// <param name="frameInitializationDelegate">An optional delegate to inject into the framecontext</param>
        /// <returns>An accumulated snapshot in bitmap image format</returns>
        BitmapImage DoAccumulatedSnapshot(IDrawingStrategy strategy, DrawingSettings settings, int accumulationCount, Int2 size, bool includeAlpha, IProgressState progressState, AccumulationFrameInitializationDelegate frameInitializationDelegate);

        /// <summary>
        /// This method performs a snapshot of an accumulated image from a given strategy
        /// </summary>
        /// <param name="strategy">The strategy</param>
        /// <param name="settings">The state settings</param>
        /// <param name="accumulationCount">The number of times to perform that accumulation</param>
        /// <param name="size">The size of the return image</param>
        /// <param name="includeAlpha">Whether or not to include the alpha channel</param>
        /// <param name="progressState">The progress state manager</param>
        /// <param name="frameInitializationDelegate">An optional delegate to inject into the framecontext</param>
        /// <returns>An accumulated snapshot in image format</returns>
        Image DoAccumulatedSnapshotIntoImage(IDrawingStrategy strategy, DrawingSettings settings, int accumulationCount, Int2 size, bool includeAlpha, IProgressState progressState, AccumulationFrameInitializationDelegate frameInitializationDelegate);

        /// <summary>
        /// This method performs a snapshot of an accumulated image from a given strategy
        /// </summary>
        /// <param name="strategy">The strategy</param>
        /// <param name="settings">The state settings</param>
        /// <param name="accumulationCount">The number of times to perform that accumulation</param>
        /// <param name="size">The size of the return image</param>
        /// <param name="progressState">The progress state manager</param>
        /// <param name="frameInitializationDelegate">An optional delegate to inject into the framecontext</param>
        /// <returns>An accumulated snapshot in a memory stream format</returns>
        MemoryStream DoAccumulatedSnapshotIntoMemoryStream(IDrawingStrategy strategy, DrawingSettings settings, int accumulationCount, Int2 size, IProgressState progressState, AccumulationFrameInitializationDelegate frameInitializationDelegate);
    }
}
