/*
 * Holds the background manipulation actors that share one draw-control manager; the rotation actor
 * is created once, in the constructor.
 */
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Background
{
    public class BackgroundActors
    {

        public RotateBackgroundActor RotateBackground { get; }

        public BackgroundActors(IDrawControlManager drawControlManager)
        {
            RotateBackground = new RotateBackgroundActor(drawControlManager);
        }
    }
}
