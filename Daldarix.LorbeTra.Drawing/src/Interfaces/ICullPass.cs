/*
 * Declares four culling and sorting steps, each run against one IDrawingPass; the adapter context
 * binds it to CullPass.
 */
using System.Reflection;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [Obfuscation( Exclude = true )]
    public interface ICullPass
    {
        void DoDrawableSorting( IDrawingPass drawingPass );
        void CullUnavailableDrawables( IDrawingPass drawingPass );
        void RecalculateClippingPlanes( IDrawingPass drawingPass );
        void CullContextRenderList( IDrawingPass drawingPass );
    }
}
