/*
 * Declares two delegate types: one taking two ints, one taking a RenderAction_e.
 */
using SolidWorks.Visualize.Interfaces;

namespace SolidWorks.Visualize.Implementation.Render
{
    public delegate void PreviewRequestHandler(int w, int h);
    public delegate void ChangeRenderActionHandler(RenderAction_e renderAction);
}
