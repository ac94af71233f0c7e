/*
 * Records, for each instance container, the renderer instance names and decal names mapped into it
 * as two separate ordered lists, and raises ObjectInserted or ObjectDeleted after each change.
 * Every public method goes through Entries, which creates a container's empty list on first use,
 * so inserts, removals and queries never find a missing key. Instances and decals share the two
 * events; the arguments carry the name in either Instance or Decal, which tells listeners the
 * kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Keeps, per instance container (a model set or a scene), the names of the renderer instances and decals
    /// mapped into it, in insertion order, and tells listeners of each change.
    /// </summary>
    public class SceneContents : ISceneContents
    {
        /// <summary>
        /// Keyed by the container itself; a null container makes every method throw
        /// ArgumentNullException from the dictionary.
        /// </summary>
        private readonly Dictionary<IBaseDataModel, List<string>> instances = new Dictionary<IBaseDataModel, List<string>>();
        private readonly Dictionary<IBaseDataModel, List<string>> decals = new Dictionary<IBaseDataModel, List<string>>();

        public event EventHandler<InstanceListChangedEventArgs> ObjectInserted;

        public event EventHandler<InstanceListChangedEventArgs> ObjectDeleted;

        public void InsertInstance(IBaseDataModel container, string instanceName)
        {
            // Duplicates are kept: inserting the same name twice stores it twice and raises two
            // events.
            Entries(instances, container).Add(instanceName);
            ObjectInserted?.Invoke(this, new InstanceListChangedEventArgs { Container = container, Instance = instanceName });
        }

        public void RemoveInstance(IBaseDataModel container, string instanceName)
        {
            // Remove drops only the first matching name and returns false when none is present, so
            // removing an unknown name raises no event.
            if (Entries(instances, container).Remove(instanceName))
            {
                ObjectDeleted?.Invoke(this, new InstanceListChangedEventArgs { Container = container, Instance = instanceName });
            }
        }

        public void InsertDecal(IBaseDataModel container, string instanceName)
        {
            Entries(decals, container).Add(instanceName);
            ObjectInserted?.Invoke(this, new InstanceListChangedEventArgs { Container = container, Decal = instanceName });
        }

        public void RemoveDecal(IBaseDataModel container, string instanceName)
        {
            if (Entries(decals, container).Remove(instanceName))
            {
                ObjectDeleted?.Invoke(this, new InstanceListChangedEventArgs { Container = container, Decal = instanceName });
            }
        }

        /// <summary>
        /// ToList hands out a copy, so callers can keep or enumerate it while names are inserted or
        /// removed.
        /// </summary>
        public IEnumerable<string> GetInstancesOf(IBaseDataModel container) => Entries(instances, container).ToList();

        public IEnumerable<string> GetDecalsOf(IBaseDataModel container) => Entries(decals, container).ToList();

        private static List<string> Entries(Dictionary<IBaseDataModel, List<string>> lists, IBaseDataModel container)
        {
            List<string> list;
            // Even a query or removal on a new container leaves an empty list behind.
            if (!lists.TryGetValue(container, out list))
            {
                lists[container] = list = new List<string>();
            }

            return list;
        }
    }
}
