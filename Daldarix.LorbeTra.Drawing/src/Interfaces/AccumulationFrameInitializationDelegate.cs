namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    /// <summary>
    /// Called to initialize a frame of an accumulation sequence.
    /// </summary>
    public delegate void AccumulationFrameInitializationDelegate( int accumulationFrame, BaseFrameContext frame );
}
