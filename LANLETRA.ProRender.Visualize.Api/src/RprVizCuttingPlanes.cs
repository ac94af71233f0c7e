/*
 * Replaces the renderer's clipping planes with the section planes from the options and publishes
 * ClippingDataChanged only when the new plane set differs from the committed one.
 */
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Events;
using LANLETRA.ProRender.Framework.Maths;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizCuttingPlanes
    {
        ClippingData _data;
        ClippingData _newData;

        IEventAggregator Events { get; set; }

        public RprVizCuttingPlanes(IEventAggregator events)
        {
            Events = events;
            _data = new ClippingData();
        }

        public void Update(Options options)
        {
            // Options that do not establish section planes leave the current clipping untouched.
            if (options == null || !options.EstablishSectionPlanes)
            {
                return;
            }

            // Built fresh rather than merged, so a null plane list yields an empty set that clears
            // earlier planes.
            _newData = new ClippingData();

            if (options.SectionPlanes != null)
            {
                foreach (var sectionPlane in options.SectionPlanes)
                {
                    // Each normal is negated when converted.
                    _newData.AddPlane(new ClippingPlaneData()
                    {
                        Position = Vector3.FromViz(sectionPlane.Origin),
                        Normal = -Vector3.FromViz(sectionPlane.Normal)
                    });
                }
            }

            UpdateData();
        }

        void UpdateData()
        {
            if (_newData.Equals(_data))
            {
                return;
            }

            _data = _newData;

            Events.Publish(new ClippingDataChanged(_data));
        }
    }
}
