using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Mapper.Mappers;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;

namespace Daldarix.Raytrace.Neuray.Viewer.View {
    /// <summary>
    /// A transactor interface to allow us to inject this into a constructor for different uses
    /// </summary>
    public class ViewportTransactor : Transactor, IViewportTransactor {
        /// <summary>
        /// Adds no behaviour to Transactor; it exists so the viewport can ask for its own
        /// transactor type through injection.
        /// </summary>
        public ViewportTransactor(INeurayProvider neurayProvider) : base(neurayProvider) {
        }
    }
}
