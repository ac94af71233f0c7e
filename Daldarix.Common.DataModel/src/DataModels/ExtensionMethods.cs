/*
 * Extension helpers over the data-model graph, in four main groups. Reachability, lookup and
 * cloning walk the references each model exposes, and the clone methods share a caller-supplied
 * original-to-clone dictionary. Hierarchy and scene queries climb Parent chains or scan project
 * collections. Camera, light, decal and animation helpers derive values from stored properties.
 * Configuration-record updates copy the record list, edit the copy and hand the whole list to an
 * IChanger, so the configuration itself is not touched until the changer installs the new list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data.DsPbr;
using Daldarix.Common.Project.Base;
using Daldarix.ObjectPanarchy.Panarchy;

namespace Daldarix.Common.DataModel.DataModels
{
    public static partial class ExtensionMethods
    {
        /// <summary>
        /// True if there is a possible pointer from one to the other (are the file scopes connected)
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static bool CanReach(this IBaseDataModel from, IBaseDataModel to)
        {
            // Builds the full reachable set from `from` and tests membership, so the whole graph
            // is walked on every call. `from` reaches itself, because Traverse seeds its result
            // with the start node.
            return Traverse(from).Contains(to);
        }

        /// <summary>
        /// Returns the start node plus every model reachable through AllReferences, transitively.
        /// Example: with A→B, B→A and B→C, Traverse(A) gives {A, B, C}. The cycle back to A stops
        /// because A is already in the set.
        /// </summary>
        public static HashSet<IBaseDataModel> Traverse(this IBaseDataModel dataModel)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException(nameof(dataModel));
            }

            // The start node is added before recursing, so a reference cycle leading back to it is
            // not walked a second time.
            var visited = new HashSet<IBaseDataModel>() {dataModel};
            TraverseRecursively(dataModel, visited);

            return visited;
        }

        private static void TraverseRecursively(IBaseDataModel dataModel, HashSet<IBaseDataModel> visited)
        {
            // Depth-first recursion, so stack depth grows with the longest chain of newly found
            // models. A very long reference chain therefore uses a matching amount of stack.
            foreach (var childModel in dataModel.AllReferences)
            {
                // HashSet.Add both tests and records membership, so each model is expanded at most
                // once. Null entries in the reference list are skipped.
                if (childModel != null && visited.Add(childModel))
                {
                    TraverseRecursively(childModel, visited);
                }
            }
        }

        /// <summary>
        /// Same walk as Traverse, but it follows DataReferences instead of AllReferences, so the
        /// result can differ from Traverse for the same start node.
        /// </summary>
        public static HashSet<IBaseDataModel> TraverseDataRefs(this IBaseDataModel dataModel)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException(nameof(dataModel));
            }

            var visited = new HashSet<IBaseDataModel>() { dataModel };
            TraverseDataRefsRecursively(dataModel, visited);

            return visited;
        }

        private static void TraverseDataRefsRecursively(IBaseDataModel dataModel, HashSet<IBaseDataModel> visited)
        {
            // Mirrors TraverseRecursively: nulls are skipped and already-seen models are not
            // expanded again.
            foreach (var childModel in dataModel.DataReferences)
            {
                if (childModel != null && visited.Add(childModel))
                {
                    TraverseDataRefsRecursively(childModel, visited);
                }
            }
        }

        /// <summary>
        /// Lazily yields each visited model whose AllReferences contains target. Nothing runs until
        /// the result is enumerated, and each enumeration walks the graph again. A model that lists
        /// target more than once is yielded once per listing.
        /// </summary>
        public static IEnumerable<IBaseDataModel> WhoPointsAt(this IBaseDataModel root, IBaseDataModel target)
        {
            // The root is marked visited up front so that a cycle back to it does not restart the
            // walk from the root.
            var visited = new HashSet<IBaseDataModel>() { root };

            foreach (var model in WhoPointsAtRecursively(root, target, visited))
            {
                yield return model;
            }
        }

        private static IEnumerable<IBaseDataModel> WhoPointsAtRecursively(IBaseDataModel current, IBaseDataModel target, HashSet<IBaseDataModel> visited)
        {
            foreach (var referent in current.AllReferences)
            {
                // The match test runs before the visited test, so a model pointing at target is
                // reported even when target itself was reached earlier through another path.
                if (referent.Equals(target))
                {
                    yield return current;
                }

                // Recursion continues into any referent not yet visited, including target itself,
                // so models that target points at are searched as well.
                if (visited.Add(referent))
                {
                    // Recursively search referents
                    foreach (var model in WhoPointsAtRecursively(referent, target, visited))
                    {
                        yield return model;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search over DataReferences that returns the first model whose DataReferences
        /// contains target. A node is checked before its children, and children are searched in
        /// list order. Example: root has [A, B], and only B owns T; the search checks root, then
        /// all of A's subtree, then finds T in B and returns B. It returns null when no owner is
        /// found.
        /// </summary>
        public static IBaseDataModel WhoOwns(this IBaseDataModel root, IBaseDataModel target)
        {
            // Check if the root directly owns the target
            if (root.DataReferencesContains(target))
            {
                return root;
            }

            // Recursively check the children of the root
            foreach (var child in root.DataReferences)
            {
                // Recursive call to find the parent in the child nodes
                var foundParent = child.WhoOwns(target);
                // A non-null result from a child's subtree ends the search immediately, so later
                // siblings are not examined.
                if (foundParent != null)
                {
                    return foundParent;
                }
            }

            // If the target is not owned by any node
            return null;
        }

        public static IEnumerable<string> PropertiesThatPointAt(this IBaseDataModel referrer, IBaseDataModel referent)
        {
            // Reflection over the referrer's public properties. It keeps read-write properties
            // whose declared type is IBaseDataModel or derives from it, invokes each getter and
            // compares the value with referent by reference. The query is deferred, so the getters
            // run when the result is enumerated, not when this method returns.
            return
                  referrer.GetType().GetProperties()
                  .Where(propertyInfo => propertyInfo.GetGetMethod() != null) // Only property with getter
                  .Where(propertyInfo => propertyInfo.GetSetMethod() != null) // Only properties with setter
                  .Where(propertyInfo => typeof(IBaseDataModel).IsAssignableFrom(propertyInfo.PropertyType)) // Only if both are have same inheritance
                  .Where(propertyInfo => referent == propertyInfo.GetGetMethod().Invoke(referrer, new Type[] { })) // Find if the referrer is pointing at the referent currently
                  .Select(propertyInfo => propertyInfo.Name);
        }

        public static IEnumerable<string> EnumerablePropertiesThatPointAt(this IBaseDataModel referrer,
            IBaseDataModel referent)
        {
            // Reflection counterpart for collection properties. It keeps read-only generic
            // properties and checks the open generic definition of each declared property type
            // against IObservableEnumerable<>. It then keeps properties whose non-null value,
            // filtered to IBaseDataModel items, contains referent. The getter is invoked twice per
            // surviving property, once for the null test and once for the content test.
            return
                referrer.GetType().GetProperties()
                    .Where(propertyInfo => propertyInfo.GetGetMethod() != null) // Only property with getter
                    .Where(propertyInfo => propertyInfo.GetSetMethod() == null) // Only properties without setter
                    .Where(propertyInfo => propertyInfo.PropertyType.IsGenericType) // Avoiding the next call from barfing since it requires GenericTypeDefinitions
                    .Where(propertyInfo => typeof(IObservableEnumerable<>).IsAssignableFrom(propertyInfo.PropertyType.GetGenericTypeDefinition()))
                    .Where(propertyInfo => propertyInfo.GetGetMethod().Invoke(referrer, new Type[] { }) != null)
                    .Where(
                        propertyInfo =>
                            ((IEnumerable)propertyInfo.GetGetMethod()
                                .Invoke(referrer, new Type[] { }))
                                .OfType<IBaseDataModel>()
                                .Contains(referent)) // Find if the referrer is pointing at the referent currently
                    .Select(propertyInfo => propertyInfo.Name);
        }

        /// <summary>
        /// Find the parent for the given Data Model
        /// </summary>
        /// <param name="child"></param>
        public static TYPE FindParentOf<TYPE>(this IBaseDataModel root, IBaseDataModel child) where TYPE : class, IBaseDataModel
        {
            // The `as` cast returns null both when no owner exists and when the owner is not a
            // TYPE, so callers cannot tell those two cases apart.
            return root.WhoOwns(child) as TYPE;
        }

        /// <summary> 
        /// Find a Data Model from the scope of the given one
        /// </summary> 
        public static IBaseDataModel FindByGuid(this IBaseDataModel root, Guid guid)
        {
            // Walks the whole reachable set before searching it. If two reachable models share a
            // Guid, which one is returned follows HashSet enumeration order.
            return Traverse(root).FirstOrDefault(dm => dm.Guid == guid);
        }

        /// <summary>
        /// Has the (Type, object) shape of a reflection type filter. The criteria argument is
        /// ignored, and the result is true for any type assignable to
        /// IEnumerable&lt;IBaseDataModel&gt;, such as List&lt;IBaseDataModel&gt; or, through
        /// covariance, IEnumerable&lt;IPartInstanceDataModel&gt;.
        /// </summary>
        private static bool MyInterfaceFilter(Type type, Object criteria)
        {
            return typeof(IEnumerable<IBaseDataModel>).IsAssignableFrom(type);
        }

        /// <summary>
        /// Make a deep copy of the Data Model through the scope of the given one
        /// (this methods allocate a new dictionary to hold the reference tree translations)
        /// </summary>
        /// <returns></returns>
        public static TYPE DeepClone<TYPE>(this TYPE root) where TYPE : IBaseDataModel
        {
            // A fresh mapping means no earlier clones are reused: every model reachable from root
            // is cloned in this call. False is passed for replaceGuids.
            IDictionary<IBaseDataModel,IBaseDataModel> mapping = new Dictionary<IBaseDataModel, IBaseDataModel>();

            return DeepClone(root, false, ref mapping);
        }

        /// <summary>
        /// Make a deep copy of the Data Model through the scope of the given one
        /// (this methods allocate a new dictionary to hold the reference tree translations)
        /// </summary>
        /// <returns></returns>
        public static TYPE DeepCloneWithoutModels<TYPE>(this TYPE root) where TYPE : IBaseDataModel
        {
            // Fresh mapping as in DeepClone. The generic overload called here leaves positionable
            // models and model sets out of the copy.
            IDictionary<IBaseDataModel, IBaseDataModel> mapping = new Dictionary<IBaseDataModel, IBaseDataModel>();

            return DeepCloneWithoutModels(root, false, ref mapping);
        }

        /// <summary>
        /// Make a deep copy of the Data Model through the scope of the given one (similar as DeepClone) but,
        /// rewrite the references using the provided mapping between original data models and the cloned ones
        /// </summary>
        /// <typeparam name="TYPE"></typeparam>
        /// <param name="root"></param>
        /// <param name="mapping"></param>
        public static TYPE DeepClone<TYPE, MAPPING>(this TYPE root, bool replaceGuids, ref MAPPING mapping)
            where TYPE : IBaseDataModel
            where MAPPING : IDictionary<IBaseDataModel, IBaseDataModel>
        {
            // Traverse the data model and create new instances backed by an empty dictionary
            var originalDataModels = Traverse(root).ToList();

            // Create new instances visiting all nodes in the reference tree
            List<IBaseDataModel> usedInOriginal = new List<IBaseDataModel>();
            // Two passes. The first clones every reachable model not already in the mapping and
            // records the original-to-clone pair. The second rewrites the references inside each
            // new clone through the mapping. The passes must stay in this order, because a
            // reference can only be translated once its target's clone exists. Example: A→B→C with
            // a mapping already holding {C: C'} creates A' and B', then rewrites B' against the
            // mapping, which already holds C'.
            foreach (var originalReferent in originalDataModels)
            {
                // Models the caller already mapped keep their existing clone. This lets several
                // calls that share one mapping produce a single copy of a shared model.
                if (!mapping.ContainsKey(originalReferent))
                {
                    var clone = (IBaseDataModel)originalReferent.Clone(replaceGuids);

                    mapping.Add(originalReferent, clone);
                    // Lists only the clones made in this call, so the rewrite pass leaves clones
                    // from earlier calls untouched.
                    usedInOriginal.Add(originalReferent);
                }
            }


            // Rewrite the references found in the new tree
            foreach (var originalReferent in usedInOriginal)
            {
                // Runs only after the first loop has filled the mapping for the whole reachable
                // set.
                RewriteReferences(mapping[originalReferent], ref mapping);
            }

            // Return the root of the new tree
            return (TYPE)mapping[root];
        }

        /// <summary>
        /// Make a deep copy of the Data Model through the scope of the given one (similar as DeepClone) but,
        /// rewrite the references using the provided mapping between original data models and the cloned ones
        /// </summary>
        /// <typeparam name="TYPE"></typeparam>
        /// <param name="root"></param>
        /// <param name="mapping"></param>
        public static TYPE DeepCloneWithoutModels<TYPE, MAPPING>(this TYPE root, bool replaceGuids, ref MAPPING mapping)
            where TYPE : IBaseDataModel
            where MAPPING : IDictionary<IBaseDataModel, IBaseDataModel>
        {
            // Traverse the data model and create new instances backed by an empty dictionary
            var originalDataModels = Traverse(root).ToList();

            // Create new instances visiting all nodes in the reference tree
            List<IBaseDataModel> usedInOriginal = new List<IBaseDataModel>();
            // Same two-pass scheme as DeepClone, but some models are filtered out. The skip
            // happens after the traversal, so models reachable only through a skipped node are
            // still cloned. Root itself must not be positionable or a ModelSetDataModel unless the
            // mapping already holds it, because the final mapping[root] lookup throws
            // KeyNotFoundException when the key is absent.
            foreach (var originalReferent in originalDataModels)
            {
                if (originalReferent is IPositionableDataModel)
                {
                    // Positionable models are reported on the console before being skipped, while
                    // model sets are skipped with no output.
                    Console.Out.WriteLine("Not writing type {0} to palette", (originalReferent).GetType().Name);
                    continue;
                }
                if (originalReferent is ModelSetDataModel) continue; // don't copy modelsets out to the asset library
                if (!mapping.ContainsKey(originalReferent)) // if mapping doesn't already have this (we won't be creating more than one of the same instance as a result)
                {
                    var clone = (IBaseDataModel)originalReferent.Clone(replaceGuids);

                    mapping.Add(originalReferent, clone);
                    usedInOriginal.Add(originalReferent);
                }
            }

            // Rewrite the references found in the new tree
            foreach (var originalReferent in usedInOriginal)
            {
                RewriteReferences(mapping[originalReferent], ref mapping);
            }

            // Return the root of the new tree
            return (TYPE)mapping[root];
        }


        /// <summary>
        /// Make a shallow copy of the Data Model through the scope of the given one (similar as DeepClone) but,
        /// rewrite the references using the provided mapping between original data models and the cloned ones
        /// </summary>
        /// <typeparam name="TYPE"></typeparam>
        /// <param name="root"></param>
        /// <param name="mapping"></param>
        public static TYPE ShallowClone<TYPE,MAPPING>(this TYPE root, bool replaceGuids, ref MAPPING mapping)
             where TYPE : IBaseDataModel
             where MAPPING : IDictionary<IBaseDataModel, IBaseDataModel>
        {
            // Make a clone
            TYPE clone = (TYPE)root.Clone(replaceGuids);

            // Only root is cloned. Its references are handed to RewriteReferences with the
            // caller's mapping, which this method does not extend, not even with the root-to-clone
            // pair.
            RewriteReferences(clone, ref mapping);

            // Return the root of the new tree
            return clone;
        }

        #region Recompute of the LinkBackReferences
        /// <summary>
        /// Traverse the entire scope of a given DataModel, compute its LinkBackReferences lists and return a dictionary
        /// of the entire scope where to each element is associated with the list of DataModels refering to it
        /// (usually among other) through LinkBackReferences. This method do NOT modifies the current LinkBackReferences
        /// </summary>
        /// <param name="searchRoot"></param>
        public static Dictionary<IBaseDataModel, List<IBaseDataModel>> ComputeAllLinkBackReferences(this IBaseDataModel searchRoot)
        {
            // Inverts LinkReferences over the models reachable through DataReferences: each key is
            // a link target, and its list holds the referrers in traversal order. Example: T1 and
            // T2 both list C, so the result is {C: [T1, T2]}. A model with no incoming link is not
            // a key, and a referrer that lists the same target twice appears twice in that list.
            // Targets need not themselves be reachable through DataReferences.
            var linkBackReferences = new Dictionary<IBaseDataModel, List<IBaseDataModel>>();

            foreach (var dataModel in searchRoot.TraverseDataRefs()) // only go over the data references since only TextureDatas can refer to channels
            {
                foreach (var target in dataModel.LinkReferences)
                {
                    // Creates the list the first time a target is seen, so the value for every key
                    // has at least one entry.
                    if (!linkBackReferences.ContainsKey(target))
                    {
                        linkBackReferences.Add(target, new List<IBaseDataModel>());
                    }

                    linkBackReferences[target].Add(dataModel);
                }
            }
            return linkBackReferences;
        }
        #endregion

        public static bool DetermineIsLegacy(this IBaseDataModel dataModel)
        {
            // Only inventory materials can be legacy; any other model returns false.
            var invMatDataModel = dataModel as IInventoryMaterialDataModel;
            if (invMatDataModel != null)
            {
                // The MDL check comes first and returns false. After it, any material that is not
                // DsPbrMaterial counts as legacy, including a null Material, because `is` is false
                // for null.
                if (invMatDataModel.Material is GenericMdlMaterial)
                {
                    return false;
                }
                if (!(invMatDataModel.Material is DsPbrMaterial))
                {
                    return true;
                }
            }
            return false;
        }

        #region Active Utilities
        /// <summary>
        /// Extension method for just testing if the (part, material, model) triplet are active
        /// </summary>
        /// <returns></returns>
        public static bool IsActive(this IPartInstanceDataModel partInstance)
        {
            // Every check must pass. A null Material is accepted, but a null Model makes the part
            // inactive. Example: a part with no material whose model is active and enabled passes
            // as long as the part itself is active, enabled and resolved visible.
            if (!partInstance.Active) return false;
            if (!partInstance.Enabled) return false;
            if (!partInstance.VisibleResolved) return false;
            if (partInstance.Material != null)
                if (!partInstance.Material.Active) return false;
            if (partInstance.Model == null || !partInstance.Model.Active || !partInstance.Model.Enabled)
                return false;
            return true;
        }

        #endregion Active Utilities

        #region Hierarchy Utilities

        /// <summary>
        /// Returns root joints which have no parent.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static IEnumerable<IPartInstanceDataModel> GetRootJoints(this IModelInstanceDataModel model)
        {
            // Deferred query, so it reflects Parts at the time it is enumerated rather than when
            // the method is called.
            return model.Parts.Where(joint => joint.Parent == null);
        }

        /// <summary>
        /// find child of a modelllllllllllllllllllllllllllllllllll
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static IEnumerable<IPartInstanceDataModel> FindModelChilds(this IModelInstanceDataModel model)
        {
            // The Select is an identity projection, so this yields the model's Parts in their
            // stored order, nested parts included.
            return model.Parts.Select(testpart => testpart);
        }

        /// <summary>
        /// Returns child joints.
        /// </summary>
        /// <param name="joint"></param>
        /// <returns></returns>
        public static IEnumerable<IPartInstanceDataModel> GetChildJoints(this IPartInstanceDataModel joint)
        {
            // Direct children only, found by scanning the owning model's Parts for the matching
            // Parent. A part without a model has no children here.
            if (joint.Model == null)
                return Enumerable.Empty<IPartInstanceDataModel>();

            return joint.Model.Parts.Where(siblingjoint => siblingjoint.Parent == joint);
        }

        /// <summary>
        /// Returns sibling joints.
        /// </summary>
        /// <param name="joint"></param>
        /// <returns></returns>
        public static IEnumerable<IPartInstanceDataModel> GetSiblingJoints(this IPartInstanceDataModel joint)
        {
            if (joint.Model == null)
                return Enumerable.Empty<IPartInstanceDataModel>();

            // Parts sharing the same Parent, with the joint itself excluded. Two root parts, whose
            // Parent is null, are therefore siblings of each other.
            return
                joint.Model.Parts.Where(
                    siblingjoint => siblingjoint.Parent == joint.Parent && siblingjoint != joint);
        }

        /// <summary>
        /// Returns all recursive child parts
        /// </summary>
        /// <param name="joint"></param>
        /// <returns></returns>
        public static IEnumerable<IPartInstanceDataModel> FindAllRecursiveChildParts(this IPartInstanceDataModel part)
        {
            // Tests each part of the owning model with IsTransformDescendentOf, so the cost grows
            // with part count times hierarchy depth. The part itself is excluded.
            if (part.Model == null)
                return new List<IPartInstanceDataModel>();

            return part.Model.Parts.Where(testpart => testpart != part && IsTransformDescendentOf(testpart, part));
        }

        /// <summary>
        /// Returns all recursive child parts (including self)
        /// </summary>
        /// <param name="joint"></param>
        /// <returns></returns>
        public static IEnumerable<IPartInstanceDataModel> FindAllRecursiveChildPartsAndSelf(this IPartInstanceDataModel part)
        {
            if (part.Model == null)
                return new List<IPartInstanceDataModel>();

            // Same scan as FindAllRecursiveChildParts, but the equality test keeps the part itself
            // in the result.
            return part.Model.Parts.Where(testpart => testpart == part || IsTransformDescendentOf(testpart, part));
        }

        public static bool IsTransformDescendentOf(this IPositionableDataModel query, IPositionableDataModel ancestor)
        {
            // Walks up the Parent chain starting at query itself, so a node counts as its own
            // descendant. Example: with C.Parent = B and B.Parent = A, (C, A) is true and (A, C)
            // is false, because A's chain reaches null without meeting C.
            for (var test = query; test != null; test = test.Parent)
            {
                if (test == ancestor) return true;
            }
            return false;
        }

        /// <summary>
        /// Return transitive closure of the partsSet of each part in the partsSet; the returned set includes the original parts in the partsSet.
        /// </summary>
        public static void ExpandPartSetToIncludeDescendents(HashSet<IModelInstanceDataModel> encompassingModels, HashSet<IPartInstanceDataModel> partsSet)
        {
            // Grows partsSet in place so that it also holds every part whose Parent chain reaches
            // a part already in the set. Processing order does not matter, because the recursive
            // helper adds intermediate ancestors itself. Example: set {A} with C.Parent = B and
            // B.Parent = A; visiting C first recurses to B, finds A in the set, adds B and then
            // adds C.
            foreach (var model in encompassingModels)
            {
                foreach (var part in model.Parts)
                {
                    IfPartIsTransformDescendentOfSetThenIncludeInSet(partsSet, part);
                }
            }
        }
        /// <summary>
        /// Returns true when the part is in the set or has just been added. The climb continues
        /// only through parents that are IPartInstanceDataModel, so it stops at a model or other
        /// non-part parent and the part is left out.
        /// </summary>
        static bool IfPartIsTransformDescendentOfSetThenIncludeInSet(HashSet<IPartInstanceDataModel> set, IPartInstanceDataModel part)
        {
            if (set.Contains(part)) { return true; }
            if (part.Parent is IPartInstanceDataModel && IfPartIsTransformDescendentOfSetThenIncludeInSet(set, (IPartInstanceDataModel)part.Parent))
            {
                set.Add(part);
                return true;
            }
            return false;
        }
        #endregion Hierarchy Utilities

        public static FormationType GetFormationType(this IPatternInstanceDm patternInstanceDm)
        {
            // Type patterns do not match null, so a null PatternData, like any unlisted pattern
            // type, falls through to None.
            switch (patternInstanceDm.PatternData)
            {
                case CirclePatternData _:
                    return FormationType.Circle;
                case VeePatternData _:
                    return FormationType.Vee;
                case GridPatternData _:
                    return FormationType.Grid;
                case ScatterPatternData _:
                    return FormationType.Scatter;
                default:
                    return FormationType.None;
            }
        }

        /// <summary>
        /// Scans every world in the project for models, props, lights, cameras and parts whose
        /// Parent is this positionable. The five queries are deferred, so the project is rescanned
        /// each time the result is enumerated.
        /// </summary>
        public static IEnumerable<IPositionableDataModel> FindChildTransforms(this IPositionableDataModel positionable,
            IDataProvider dataProvider)
        {
            // If a model is the child of this transform. 
            var childModelstransforms =
                from world in dataProvider.Project.Worlds
                from modelSet in world.ModelSets
                from model in modelSet.Models
                where model.Parent == positionable
                select model as IPositionableDataModel;

            // If a prop is the child of this transform. 
            var childPropstransforms =
                from world in dataProvider.Project.Worlds
                from scene in world.Scenes
                from prop in scene.Props
                where prop.Parent == positionable
                select prop as IPositionableDataModel;

            // If a light is the child of this transform. 
            var childLightstransforms =
                from world in dataProvider.Project.Worlds
                from scene in world.Scenes
                from lightSet in scene.LightSets
                from light in lightSet.Lights
                where light.Parent == positionable
                select light as IPositionableDataModel;

            // If a camera is the child of this transform. 
            var childCamerastransforms =
                from world in dataProvider.Project.Worlds
                from camera in world.Cameras
                where camera.Parent == positionable
                select camera as IPositionableDataModel;

            // If a part is the child of this transform. 
            var childPartstransforms =
                from world in dataProvider.Project.Worlds
                from modelSet in world.ModelSets
                from model in modelSet.Models
                from part in model.Parts
                where part.Parent == positionable
                select part as IPositionableDataModel;

            // Results come in a fixed order: models, then props, lights, cameras and finally
            // parts.
            return childModelstransforms
                .Concat(childPropstransforms)
                .Concat(childLightstransforms)
                .Concat(childCamerastransforms)
                .Concat(childPartstransforms);
        }

        public static bool RequiresGroundPlaneShadow(this IBackgroundDataModel background)
        {
            // The shadow plane needs both a sphere background and the flag, while the reflector
            // below depends only on the background type.
            return background.BackgroundType == BackgroundType.Sphere && background.EnableGroundShadow;
        }

        public static bool RequiresGroundPlaneReflector(this IBackgroundDataModel background)
        {
            return background.BackgroundType == BackgroundType.Sphere;
        }

        public static float GetFStopValue(this ICameraDataModel camera)
        {
            // F-stop = focal length / (2π · ApertureRadius). Example: focal length 50 with
            // aperture radius 1 gives 50 / 6.283 ≈ 7.96. A zero radius makes the float division
            // yield infinity for a positive focal length.
            return (camera.GetFocalLength() / (2 * (float) Math.PI * camera.ApertureRadius));
        }

        public static void SetFStopValue(this ICameraDataModel camera, IChanger changer, float fstop)
        {
            // Inverse of GetFStopValue: radius = focal / (2π · fstop). Example: f-stop 8 at focal
            // 50 gives a radius of about 0.995, so reading the f-stop back returns 8 while the
            // field of view is unchanged. The property is named as a string, so that string must
            // match the camera property name.
            changer.ChangeProperty(camera, "ApertureRadius", (camera.GetFocalLength() / (2 * (float) Math.PI * fstop)));
        }

        public static float GetFocalLength(this ICameraDataModel camera)
        {
            // Derives focal length from the vertical field of view, so the camera stores no focal
            // length of its own.
            return CameraHelpers.CalculateFocalLengthFromPerspectiveFov(camera.PerspectiveVFieldOfView);
        }

        public static float GetFocalLengthFromFov(this ICameraDataModel camera, float fov)
        {
            return CameraHelpers.CalculateFocalLengthFromPerspectiveFov(fov);
        }

        public static void SetFocalLength(this ICameraDataModel camera, IChanger changer, float focallength)
        {
            // Only the field of view changes here. Because ApertureRadius is kept, the f-stop
            // reported by GetFStopValue shifts with the new focal length.
            changer.ChangeProperty(camera, "PerspectiveVFieldOfView",
                CameraHelpers.CalculatePerspectiveVFovFromFocalLength(focallength));
        }

        public static Color3F GetOverallLightIntensity(this ILightDataModel light)
        {
            // Product of the white point for the colour temperature, the light colour and one
            // intensity. Spot lights use DirectionalIntensity and all other types use
            // PositionalIntensity. Example: a spot light with DirectionalIntensity 2 is the tinted
            // colour scaled by 2.
            return ColorWhitePoints.CalculateWhitePointForColorTemperature(light.ColorTemperature) *
                     new Color3F(light.Color) *
                     (light.LightType == LightTypes.Spot ? light.DirectionalIntensity : light.PositionalIntensity);
        }

        public static IEnumerable<IPartInstanceDataModel> FindReferencingPartInstances(
            this IInventoryMaterialDataModel material, IBaseDataModel root)
        {
            // Searches the whole reachable set from root and compares materials by reference.
            return root.Traverse().OfType<IPartInstanceDataModel>().Where(data => data.Material == material);
        }

        public static IEnumerable<IPartInstanceDataModel> FindCrossReferencedPartInstances(
            this IInventoryMaterialDataModel material, IBaseDataModel root)
        {
            // The inventory comes from the material's own DataProvider, not from root. A part is
            // included when it uses this material or when its Name equals any inventory part name,
            // whatever its material. Names are compared with ordinal, case-sensitive string
            // equality, and the HashSet prevents duplicates.
            var iParts = material.DataProvider.Project.Inventory.Parts;
            List<string> inventoryPartNames = new List<string>();
            foreach (var iPart in iParts)
            {
                inventoryPartNames.Add(iPart.Name);
            }
            HashSet<IBaseDataModel> root_Traverse = root.Traverse();
            HashSet<IPartInstanceDataModel> parts = new HashSet<IPartInstanceDataModel>();
            foreach (var dataModel in root_Traverse)
            {
                IPartInstanceDataModel partInstance = dataModel as IPartInstanceDataModel;

                if (partInstance != null)
                {
                    if (partInstance.Material == material)
                    {
                        parts.Add(partInstance);
                    }
                    else if (inventoryPartNames.Contains(partInstance.Name))
                    {
                        parts.Add(partInstance);
                    }
                }
            }

            return parts;
        }

        public static float GetOpacity(this IInventoryMaterialDataModel material)
        {
            // Non-PBR materials report full opacity. PBR materials report CutoutOpacity, except
            // for the DsPbr texture case below.
            var basePbrMat = material.Material as BasePbrMaterial;
            if (basePbrMat != null)
            {
                var dsPbrMat = basePbrMat as DsPbrMaterial;
                if (dsPbrMat != null)
                {
                    var transparencyMap = dsPbrMat.MaterialParameterItemList.Find(
                           param => param.ParameterName == DsPbrMaterial.TransparencyMapParameterName);
                    if (transparencyMap != null)
                    {
                        // A transparency texture counts only when a texture is referenced and the
                        // matching local texture operations enable texturing; then opacity is 1.
                        // Example: a DsPbr material with a transparency texture but
                        // EnableTexturing false falls through to CutoutOpacity.
                        if (transparencyMap.TextureReferenceGuid != Guid.Empty)
                        {
                            // Local operations are matched to the parameter by name, and the first
                            // match wins.
                            var localTexOperations = material.TextureOperationsList.FirstOrDefault(texOps => texOps.ParameterName == transparencyMap.ParameterName);
                            if (localTexOperations != null && localTexOperations.EnableTexturing)
                            {
                                return 1;
                            }
                        }
                    }
                }

                return (float)basePbrMat.CutoutOpacity;
            }

            return 1f;
        }

        public static IGenericMaterialDefinitionInfo MaterialDefinitionInfo(this IInventoryMaterialDataModel dataModel)
        {
            // MDL materials need both the MDL material and an MdlFileHandle asset; otherwise the
            // result is null. Materials that are neither MDL nor DsPbr also give null.
            var mdl = dataModel.Material as GenericMdlMaterial;
            if (mdl != null)
            {
                var mdlHandle = dataModel.AssetHandle as MdlFileHandle;
                if (mdlHandle != null)
                {
                    return mdlHandle.GetInfoForDefinition(mdl?.MdlMaterialDataBaseName);
                }
            }
            else if (dataModel.Material is DsPbrMaterial dspbr)
            {
                if (dspbr.IsPredefined)
                {
                    // An unknown predefined sub-type is logged as a warning and replaced by the
                    // parser's default definition.
                    if (!DsPbrMaterialDefinitionParser.MaterialIds.Contains(dspbr.MaterialSubType))
                    {
                        LogManager.GetLogger().Warn($"Couldn't find DSPBR appearance type {dspbr.MaterialSubType}, falling back to {DsPbrMaterialDefinitionParser.DefaultMaterialId}");
                        return DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(DsPbrMaterialDefinitionParser.DefaultMaterialId);
                    }
                    else if (dspbr.MaterialDefinitionInfo.MajorVersion > DsPbrMaterialDefinitionParser.CurrentMajorVersion ||
                        dspbr.MaterialDefinitionInfo.MinorVersion > DsPbrMaterialDefinitionParser.CurrentMinorVersion)
                    {
                        return DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(dspbr.MaterialSubType);
                    }
                }
                // Reached for non-predefined DsPbr materials, and for predefined ones whose
                // sub-type is known and whose stored version does not exceed the current one.
                return dspbr.MaterialDefinitionInfo;
            }
            return null;
        }

        public static IEnumerable<IPartInstanceDataModel> FindReferencingPartInstances(
            this IInventoryPartDataModel inventoryPart, IBaseDataModel root)
        {
            // Same whole-graph search as the material overload, matching InventoryPart by
            // reference.
            return root.Traverse().OfType<IPartInstanceDataModel>().Where(data => data.InventoryPart == inventoryPart);
        }

        public static Float3 GetProjectionNormal(this IDecalDataModel decal)
        {
            // The projection frame stores the tangent, normal and binormal as its a, b and c
            // components, in that order.
            return decal.LocalSpaceProjection.b;
        }

        public static Float3 GetProjectionTangent(this IDecalDataModel decal)
        {
            return decal.LocalSpaceProjection.a;
        }

        public static Float3 GetProjectionBinormal(this IDecalDataModel decal)
        {
            return decal.LocalSpaceProjection.c;
        }

        public static IEnumerable<IAnimationDataModel> GetCurrentAnimations(this IAnimatableDataModel animatable, ISimpleCurrents currents)
        {
            // Lazily filters the animations. With no currents or no current set, every animation
            // passes. Otherwise only animations reachable from the current set pass, including
            // those nested in groups. Each CanReach call rebuilds the set's full animation
            // collection.
            foreach (var animation in animatable.Animations)
            {
                if (currents == null || currents.CurrentAnimationSet == null ||
                   currents.CurrentAnimationSet.CanReach(animation))
                {
                    yield return animation;
                }
            }
        }


        public static IAnimationKeyframeDataModel GetKeyframeAtTime(this IKeyframedAnimationDataModel animationDataModel, float time)
        {
            // Uses a default tolerance of 0.001 time units.
            return GetKeyframeAtTime(animationDataModel, time, 0.001f);
        }

        public static IAnimationKeyframeDataModel GetKeyframeAtTime(this IKeyframedAnimationDataModel animationDataModel, float time, float threshold)
        {
            // Returns the first keyframe in stored order within the tolerance, not the closest
            // one. Example: with keys at 1.0000 then 1.0005 and time 1.0004, the first key is
            // returned. The comparison is strict, so a difference exactly equal to the threshold
            // does not match.
            foreach (var keyframeDataModel in animationDataModel.AnimationKeyframes)
            {
                if (Math.Abs(keyframeDataModel.Time - time) < threshold)
                {
                    return keyframeDataModel;
                }
            }
            return null;
        }

        public static IAnimationKeyframeDataModel GetKeyframeClosestToTime(this IKeyframedAnimationDataModel animationDataModel, float time)
        {
            // The starting minimum of 1000 means keyframes 1000 or more time units away are never
            // chosen, and the result is null. Equal distances keep the earlier keyframe, and an
            // empty list returns null.
            float minDif = 1000;
            IAnimationKeyframeDataModel closestFrame = null;
            foreach (var keyframeDataModel in animationDataModel.AnimationKeyframes)
            {
                float thisDif = (float)(Math.Abs(keyframeDataModel.Time - time));
                if (thisDif < minDif)
                {
                    minDif = thisDif;
                    closestFrame = keyframeDataModel;
                }
            }
            return closestFrame;
        }

        public static float GetAnimationStartTime(this IAnimationDataModel animation)
        {
            // Types are tried in this order, so a model implementing several of these interfaces
            // is handled by the first match. Keyframe-based types start at their earliest
            // keyframe, or at 0 with no keyframes.
            var keyframedAnimation = animation as IKeyframedAnimationDataModel;
            if (keyframedAnimation != null)
            {
                var frame = GetTimeSortedKeyframes(keyframedAnimation).FirstOrDefault();
                return frame == null ? 0 : frame.Time;
            }

            var cameraSequence = animation as ICameraSequenceAnimationDataModel;
            if (cameraSequence != null)
            {
                var frame = GetTimeSortedKeyframes(cameraSequence).FirstOrDefault();
                return frame == null ? 0 : frame.Time;
            }

            var grouped = animation as IGroupedAnimationDm;
            if (grouped != null)
            {
                var frame = GetTimeSortedKeyframes(grouped).FirstOrDefault();
                return frame == null ? 0 : frame.Time;
            }

            var timeFrameAnimation = animation as ITimeFrameDataModel;
            if (timeFrameAnimation != null)
            {
                return timeFrameAnimation.StartTime;
            }

            return 0;
        }

        public static float GetAnimationEndTime(this IAnimationDataModel animation)
        {
            var keyframedAnimation = animation as IKeyframedAnimationDataModel;
            if (keyframedAnimation != null)
            {
                // Keyframed animations end at the last keyframe plus LoopEndSegmentLength.
                // Example: keys at 0 and 2 with a loop segment of 0.5 end at 2.5. With no
                // keyframes the end is 0.01, not 0.
                var frame = GetTimeSortedKeyframes(keyframedAnimation).LastOrDefault();
                // If the duration was 0, then set it to 0.01
                return frame == null ? 0.01f : frame.Time + keyframedAnimation.LoopEndSegmentLength;
            }

            var cameraSequence = animation as ICameraSequenceAnimationDataModel;
            if (cameraSequence != null)
            {
                var frame = GetTimeSortedKeyframes(cameraSequence).LastOrDefault();
                // Camera sequences and grouped animations end at their last keyframe time, with no
                // loop segment added.
                return frame == null ? 0.01F : frame.Time;
            }

            var grouped = animation as IGroupedAnimationDm;
            if (grouped != null)
            {
                var frame = GetTimeSortedKeyframes(grouped).LastOrDefault();
                return frame == null ? 0.01F : frame.Time;
            }

            if (animation is ITimeFrameDataModel)
            {
                var timeFrameAnimation = (ITimeFrameDataModel)animation;
                // Time-frame animations end at StartTime + Duration. Animations of any other type
                // end at 0.
                return timeFrameAnimation.StartTime + timeFrameAnimation.Duration;
            }

            return 0;
        }

        public static IEnumerable<IAnimationKeyframeDataModel> GetTimeSortedKeyframes(
            this IKeyframedAnimationDataModel keyframeAnimation)
        {
            // OrderBy is stable, so keyframes with equal times keep their stored order. The sort
            // is deferred until enumeration.
            return keyframeAnimation.AnimationKeyframes.OrderBy(key => key.Time);
        }

        public static IEnumerable<ICameraSwitchKeyframeDm> GetTimeSortedKeyframes(
            this ICameraSequenceAnimationDataModel animation)
        {
            return animation.Keyframes.OrderBy(key => key.Time);
        }

        public static IEnumerable<IAnimationKeyframeDataModel> GetTimeSortedKeyframes(
            this IGroupedAnimationDm animation)
        {
            return animation.Keyframes.OrderBy(key => key.Time);
        }

        #region Configuration Record Extensions
        public static void UpdatePartRecordVisibility(this IConfigurationDataModel config, IPartInstanceDataModel part, bool visible, float visibleOpacity, bool shadowCatcherEnabled, float shadowCatcherIntensity, float shadowCatcherReflection, float shadowCatcherRoughness, IChanger changer)
        {
            // Copy, edit, commit: the records are copied so that edits do not touch the
            // configuration's own list before the changer installs the new one. Only the first
            // record for the part is considered. When none exists, a new record is appended and
            // committed.
            var partRecords = MakeCopyOfConfigPartRecords(config);
            foreach (var record in partRecords)
            {
                if (record.PartDataModel == part)
                {
                    // No change is committed when visibility is already configured, the floats
                    // differ by less than 0.01 and the booleans match. Example: a stored opacity
                    // of 0.5 against a requested 0.505, with everything else equal, returns
                    // without calling the changer.
                    if (record.DoConfigureVisibility && Math.Abs(record.VisibleOpacity - visibleOpacity) < .01F && record.Visible == visible &&
                    record.ShadowCatcherEnabled == shadowCatcherEnabled &&
                    Math.Abs(record.ShadowCatcherIntensity - shadowCatcherIntensity) < .01F &&
                    Math.Abs(record.ShadowCatcherReflection - shadowCatcherReflection) < .01F &&
                    Math.Abs(record.ShadowCatcherRoughness - shadowCatcherRoughness) < .01F)
                        return;

                    // The record's material fields are left as they are; only visibility and
                    // shadow-catcher values are overwritten.
                    record.DoConfigureVisibility = true;
                    record.Visible = visible;
                    record.VisibleOpacity = visibleOpacity;

                    // Set shadow catcher data
                    record.ShadowCatcherEnabled = shadowCatcherEnabled;
                    record.ShadowCatcherIntensity = shadowCatcherIntensity;
                    record.ShadowCatcherReflection = shadowCatcherReflection;
                    record.ShadowCatcherRoughness = shadowCatcherRoughness;

                    // The whole copied list is committed, not just the edited record.
                    changer.ChangeProperty(config, "PartRecords", partRecords);
                    return;
                }
            }

            var newVisRecord = new ConfigurationDataModelPartRecord()
            {
                PartDataModel = part,
                VisibleOpacity = visibleOpacity,
                Visible = visible,
                ShadowCatcherEnabled = shadowCatcherEnabled,
                ShadowCatcherIntensity = shadowCatcherIntensity,
                ShadowCatcherReflection = shadowCatcherReflection,
                ShadowCatcherRoughness = shadowCatcherRoughness,
                DoConfigureVisibility = true,
            };
            partRecords.Add(newVisRecord);

            changer.ChangeProperty(config, "PartRecords", partRecords);
        }

        public static void UpdatePartRecordsVisibility(this IConfigurationDataModel config, IEnumerable<IPartInstanceDataModel> parts, bool visible, float visibleOpacity, IChanger changer)
        {
            // Batch form that updates every record matching each part, not just the first. It
            // appends a record for parts with none and calls the changer once, even when nothing
            // changed. Shadow-catcher fields are not touched, so new records keep the record
            // type's defaults for them. A part listed twice gets one record, because the second
            // pass finds the record added by the first.
            var partRecords = MakeCopyOfConfigPartRecords(config);

            foreach (var part in parts)
            {
                bool visRecProcessed = false;

                foreach (var record in partRecords)
                {
                    if (record.PartDataModel == part)
                    {
                        visRecProcessed = true;

                        // A record already matching within 0.01 is left unchanged and the scan
                        // moves on to the next record.
                        if (record.DoConfigureVisibility && Math.Abs(record.VisibleOpacity - visibleOpacity) < .01F && record.Visible == visible)
                            continue;

                        record.DoConfigureVisibility = true;
                        record.Visible = visible;
                        record.VisibleOpacity = visibleOpacity;
                    }
                }

                if (!visRecProcessed)
                {
                    var newVisRecord = new ConfigurationDataModelPartRecord()
                    {
                        PartDataModel = part,
                        VisibleOpacity = visibleOpacity,
                        Visible = visible,
                        DoConfigureVisibility = true,
                    };
                    partRecords.Add(newVisRecord);
                }
            }

            changer.ChangeProperty(config, "PartRecords", partRecords);
        }

        public static void UpdateOrAddPartRecordMaterial(this IConfigurationDataModel config, IPartInstanceDataModel part, IInventoryMaterialDataModel material, IChanger changer)
        {
            // Material counterpart of UpdatePartRecordVisibility. Visibility fields are untouched,
            // and a new record configures only the material.
            var partRecords = MakeCopyOfConfigPartRecords(config);

            foreach (var record in partRecords)
            {
                if (record.PartDataModel == part)
                {
                    // No change is committed when the material is already configured and is the
                    // same instance.
                    if (record.DoConfigureMaterial && record.PartMaterial == material)
                        return;

                    record.PartMaterial = material;
                    record.DoConfigureMaterial = true;

                    changer.ChangeProperty(config, "PartRecords", partRecords);
                    return;
                }
            }

            var newVisRecord = new ConfigurationDataModelPartRecord()
            {
                PartDataModel = part,
                DoConfigureMaterial = true,
                PartMaterial = material
            };
            partRecords.Add(newVisRecord);

            changer.ChangeProperty(config, "PartRecords", partRecords);
        }

        public static void UpdatePartRecordMaterial(this IConfigurationDataModel config, IInventoryMaterialDataModel currentMaterial,
            IInventoryMaterialDataModel newMaterial, IChanger changer)
        {
            // Replaces the material in every record that references currentMaterial, whether or
            // not DoConfigureMaterial is set. The comparison is by reference, so a null
            // currentMaterial matches records whose PartMaterial is null. Nothing is committed
            // when no record matched.
            var partRecords = MakeCopyOfConfigPartRecords(config);

            bool foundMat = false;
            foreach (var record in partRecords)
            {
                if (record.PartMaterial == currentMaterial)
                {
                    foundMat = true;
                    record.PartMaterial = newMaterial;
                }
            }

            if (foundMat)
            {
                changer.ChangeProperty(config, "PartRecords", partRecords);
            }
        }

        public static List<ConfigurationDataModelPartRecord> MakeCopyOfConfigPartRecords(
            this IConfigurationDataModel config)
        {
            // Builds new record objects with the same field values, while the data models they
            // point to stay shared. Any field added to the record type must be copied here as
            // well, or every update that goes through this copy resets it to its default.
            List<ConfigurationDataModelPartRecord> partRecords = new List<ConfigurationDataModelPartRecord>();
            foreach (var part in config.PartRecords)
            {
                partRecords.Add(new ConfigurationDataModelPartRecord()
                {
                    DoConfigureMaterial = part.DoConfigureMaterial,
                    DoConfigureVisibility = part.DoConfigureVisibility,
                    PartDataModel = part.PartDataModel,
                    PartMaterial = part.PartMaterial,
                    VisibleOpacity = part.VisibleOpacity,
                    Visible = part.Visible,
                    ShadowCatcherEnabled = part.ShadowCatcherEnabled,
                    ShadowCatcherIntensity = part.ShadowCatcherIntensity,
                    ShadowCatcherReflection = part.ShadowCatcherReflection,
                    ShadowCatcherRoughness = part.ShadowCatcherRoughness,
                });
            }

            return partRecords;
        }

        public static List<ConfigurationDataModelModelRecord> MakeCopyOfConfigModelRecords(
           this IConfigurationDataModel config)
        {
            // Copies the three model-record fields into new record objects, for the same
            // copy-then-commit pattern as the part records.
            List<ConfigurationDataModelModelRecord> modelRecords = new List<ConfigurationDataModelModelRecord>();
            foreach (var model in config.ModelRecords)
            {
                modelRecords.Add(new ConfigurationDataModelModelRecord()
                {
                    ModelDataModel = model.ModelDataModel,
                    VisibleOpacity = model.VisibleOpacity,
                    Visible = model.Visible,
                });
            }

            return modelRecords;
        }

        public static List<ConfigurationDataModelCutPlaneRecord> MakeCopyOfConfigCutPlaneRecords(
           this IConfigurationDataModel config)
        {
            // Copies the cut-plane records (plane and Active flag) into new objects.
            List<ConfigurationDataModelCutPlaneRecord> cutplaneRecords = new List<ConfigurationDataModelCutPlaneRecord>();
            foreach (var cp in config.CutPlaneRecords)
            {
                cutplaneRecords.Add(new ConfigurationDataModelCutPlaneRecord()
                {
                    CutPlaneDataModel = cp.CutPlaneDataModel,
                    Active = cp.Active,
                });
            }

            return cutplaneRecords;
        }

        public static void UpdateModelRecord(this IConfigurationDataModel config, IModelInstanceDataModel model, bool visible, float visibleOpacity, IChanger changer)
        {
            // Model-record version of the copy, edit, commit pattern. There is no configure flag,
            // so a matching record with the same visibility within 0.01 opacity means no change.
            var partRecords = MakeCopyOfConfigModelRecords(config);
            foreach (var record in partRecords)
            {
                if (record.ModelDataModel == model)
                {
                    if (Math.Abs(record.VisibleOpacity - visibleOpacity) < .01F && record.Visible == visible)
                        return;

                    record.VisibleOpacity = visibleOpacity;
                    record.Visible = visible;

                    changer.ChangeProperty(config, "ModelRecords", partRecords);
                    return;
                }
            }

            var newVisRecord = new ConfigurationDataModelModelRecord()
            {
                ModelDataModel = model,
                VisibleOpacity = visibleOpacity,
                Visible = visible,
            };
            partRecords.Add(newVisRecord);

            changer.ChangeProperty(config, "ModelRecords", partRecords);
        }

        public static void UpdateModelRecords(this IConfigurationDataModel config, IEnumerable<IModelInstanceDataModel> models, bool visible, float visibleOpacity, IChanger changer)
        {
            // Batch form. Matching records are updated, missing ones appended, and the changer is
            // called once even when nothing changed.
            var outputRecords = MakeCopyOfConfigModelRecords(config);

            foreach (var model in models)
            {
                bool modRecProcessed = false;

                foreach (var record in outputRecords)
                {
                    if (record.ModelDataModel == model)
                    {
                        modRecProcessed = true;

                        if (Math.Abs(record.VisibleOpacity - visibleOpacity) < .01F && record.Visible == visible)
                            continue;

                        record.VisibleOpacity = visibleOpacity;
                        record.Visible = visible;
                    }
                }

                if (!modRecProcessed)
                {
                    var newVisRecord = new ConfigurationDataModelModelRecord()
                    {
                        ModelDataModel = model,
                        VisibleOpacity = visibleOpacity,
                        Visible = visible,
                    };
                    outputRecords.Add(newVisRecord);
                }
            }

            changer.ChangeProperty(config, "ModelRecords", outputRecords);
        }

        public static void UpdateCutPlaneRecord(this IConfigurationDataModel config, ICutPlaneDataModel cutPlane,
            bool active, IChanger changer)
        {
            // Cut-plane version: the Active flag is compared exactly, so only a real change is
            // committed.
            var records = MakeCopyOfConfigCutPlaneRecords(config);
            foreach (var record in records)
            {
                if (record.CutPlaneDataModel == cutPlane)
                {
                    if (record.Active == active)
                        return;

                    record.Active = active;

                    changer.ChangeProperty(config, "CutPlaneRecords", records);
                    return;
                }
            }

            var newVisRecord = new ConfigurationDataModelCutPlaneRecord
            {
                CutPlaneDataModel = cutPlane,
                Active = active
            };
            records.Add(newVisRecord);

            changer.ChangeProperty(config, "CutPlaneRecords", records);
        }


        public static ConfigurationDataModelModelRecord GetConfiguredModelRecord(this IConfigurationDataModel config, IModelInstanceDataModel model)
        {
            // Matches by Guid rather than by reference, so a record for a different instance with
            // the same Guid is found. It returns the first match, or null when none matches.
            return
                config.ModelRecords.Where(cdmmr => cdmmr.ModelDataModel.Guid == model.Guid)
                    .DefaultIfEmpty(null)
                    .First();
        }

        public static ConfigurationDataModelPartRecord GetConfiguredPartRecord(this IConfigurationDataModel config, IPartInstanceDataModel part)
        {
            // Part-record lookup with the same Guid matching and null result as the model lookup.
            return
                config.PartRecords.Where(cdmmr => cdmmr.PartDataModel.Guid == part.Guid)
                    .DefaultIfEmpty(null)
                    .First();
        }

        public static ConfigurationDataModelCutPlaneRecord GetConfiguredCutPlaneRecord(this IConfigurationDataModel config, ICutPlaneDataModel cp)
        {
            return
                config.CutPlaneRecords.Where(cdmmr => cdmmr.CutPlaneDataModel.Guid == cp.Guid)
                    .DefaultIfEmpty(null)
                    .First();
        }
        #endregion

        public static IAnimationSetDataModel GetCurrentAnimationSet(this IModelSetDataModel modelSet)
        {
            // Resolves the current set by Guid, or null when no set carries that Guid.
            return modelSet.AnimationSets.FirstOrDefault(set => set.Guid == modelSet.CurrentAnimationSetGuid);
        }

        public static bool CanReach(this IAnimationSetDataModel from, IAnimationDataModel to)
        {
            // Builds the full nested animation set on every call before testing membership.
            return from.GetAllAnimationsRecursive().Contains(to);
        }

        public static HashSet<IAnimationDataModel> GetAllAnimationsRecursive(this IAnimationSetDataModel animationSet)
        {
            // Collects the set's direct animations and, for grouped animations at any depth, their
            // contents. Groups are included alongside their children, and the HashSet removes
            // duplicates.
            var visited = new HashSet<IAnimationDataModel>();
            foreach (var child in animationSet.Animations)
            {
                visited.Add(child);
                IGroupedAnimationDm grouped = child as IGroupedAnimationDm;
                if (grouped != null)
                {
                    TraverseRecursively(grouped, ref visited);
                }
            }

            return visited;
        }

        private static void TraverseRecursively(IGroupedAnimationDm groupedAnimation, ref HashSet<IAnimationDataModel> visited)
        {
            foreach (var childModel in groupedAnimation.Animations)
            {
                visited.Add(childModel);
                IGroupedAnimationDm child = childModel as IGroupedAnimationDm;
                if (child != null)
                {
                    TraverseRecursively(child, ref visited);
                }
            }
        }

        public static float GetCylindricalMappingProjectionRadius(this IDecalDataModel self)
        {
            // Radius is the length of the C axis of the projection matrix, and height below is the
            // length of the B axis.
            Matrix34 matrix = GetCylindricalMappingProjectionMatrix(self);

            return matrix.C.Magnitude();
        }

        public static float GetCylindricalMappingProjectionHeight(this IDecalDataModel self)
        {
            Matrix34 matrix = GetCylindricalMappingProjectionMatrix(self);

            return matrix.B.Magnitude();
        }

        public static Matrix34 GetCylindricalMappingProjectionMatrix(this IDecalDataModel self)
        {
            // Composes a pre-transform with the decal's world matrix. The pre-transform is a
            // translation of -0.5 along Y multiplied by a scale of (0.5, ProjectionMappingHeight,
            // 0.5), and the product order follows Matrix34's own multiplication. Example: a
            // ProjectionMappingHeight of 2 gives a Y scale of 2 in that pre-transform.
            var worldSpaceMatrix = self.GetWorldMatrix();

            // Have to compute prematrix to move origin out to unit cylinder center at TS0.
            var normalizeMatrix = Matrix34.Translation(0, -0.5f, 0) * Matrix34.Scale(new Float3(0.5f, self.ProjectionMappingHeight, 0.5f));

            // Complete the transform to project into unit cylindrical space.
            var mMatrix = normalizeMatrix * worldSpaceMatrix;

            return mMatrix;
        }

        public static double DetermineDecalWidth(this IDecalDataModel self, IContext context)
        {
            var modelHelpers = context.GetService<IModelHelpers>();
                    
            TextureCoordinateGenerationEnum mappingType = self.DecalCoordinateMapping;
            // The width formula depends on the coordinate mapping type. For the cylindrical cases,
            // the arc length needs the IDecalHelpers service, and π / TileS is returned when that
            // service is missing.
            switch (mappingType)
            {
                case TextureCoordinateGenerationEnum.CylindricalLegacy:
                    {
                        var worldMatrix = self.GetWorldMatrix();
                        var halfWidth = worldMatrix.A.Magnitude();
                        var decalHelpers = context.GetService<IDecalHelpers>();
                        if(decalHelpers != null)
                        {
                            //decal width[meters], angle width[radians]
                            var decalAngleWidth = (float)(2 * Math.PI) / (self.TextureOperations.TileS * self.TextureOperations.PreScaleS);
                            return decalHelpers.GetArcLength(halfWidth, decalAngleWidth);
                        }
                        else
                        {
                            //decal width[meters], angle width[radians]
                            return Math.PI / self.TextureOperations.TileS;
                        }
                    }
                case TextureCoordinateGenerationEnum.Ortho:
                    {
                        // Ortho width = 1 / TileS / PreScaleS, multiplied by METERS_PER_INCH for
                        // the MidrotateOffsetScale transform. Example: TileS 0.5 and PreScaleS 2
                        // give 1.
                        float preScale = self.TextureOperations.PreScaleS;
                        if (self.TextureOperations.UvTransform == TextureOperations.UvTransformType.MidrotateOffsetScale)
                        {
                            return ((1 / self.TextureOperations.TileS) / preScale) * DecalDataModel.METERS_PER_INCH;
                        }
                        return ((1 / self.TextureOperations.TileS) / preScale);
                    }
                case TextureCoordinateGenerationEnum.Cylindrical:
                    {
                        // Same angle as the legacy case, but the radius comes from the projection
                        // matrix's C axis.
                        var radius =  self.GetCylindricalMappingProjectionRadius();

                        var decalHelpers = context.GetService<IDecalHelpers>();
                        if(decalHelpers != null)
                        {
                            
                            var angle = (2 * (float)Math.PI) / (self.TextureOperations.TileS * (self.TextureOperations.PreScaleS));
                            return decalHelpers.GetArcLength(radius, angle);
                        }
                        else
                        {
                            return Math.PI / self.TextureOperations.TileS;
                        }
                    }
                default:
                    {
                        // Without a part, the decal's world matrix is used alone. With a part, it
                        // is multiplied by mesh-world times the inverse of the part's world-space
                        // bounding-box matrix, and the width is twice the length of the a axis.
                        var partWorldMatrix = Matrix34.Identity;
                        if (self.Part != null)
                        {                 
                            var meshWorldMatrix = self.Part.GetMeshWorldMatrix();
                            var worldMatrix = self.Part.GetWorldMatrix();
                            OrientedBox boundingBox = modelHelpers.GetPartInstanceWorldSpaceBoundingBox(self.Part);
                            Matrix34 worldToObject = boundingBox.matrix.Invert();
                            partWorldMatrix = meshWorldMatrix * worldToObject;    
                        }

                        var decalWorldMatrix = self.GetWorldMatrix() * partWorldMatrix;
                        return decalWorldMatrix.a.Magnitude() * 2f;
                    }
            }
        }

        public static double DetermineDecalHeight(this IDecalDataModel self, IContext context)
        {
            var modelHelpers = context.GetService<IModelHelpers>();

            TextureCoordinateGenerationEnum mappingType = self.DecalCoordinateMapping;
            switch (mappingType)
            {
                // Same structure as the width, but the angular height is π / (TileT · PreScaleT),
                // half the width's 2π numerator.
                case TextureCoordinateGenerationEnum.CylindricalLegacy:
                    {
                        var worldMatrix = self.GetWorldMatrix();
                        var halfHeight = worldMatrix.A.Magnitude();
                        
                        var decalHelpers = context.GetService<IDecalHelpers>();
                        if(decalHelpers != null)
                        {
                            //decal height [meters], angle height [radians]
                            var decalAngleHeight = ((float)Math.PI) / (self.TextureOperations.TileT * self.TextureOperations.PreScaleT);
                            return decalHelpers.GetArcLength(halfHeight, decalAngleHeight);
                        }
                        else
                        {
                            //decal height [meters] angle height [radians]
                            return Math.PI / self.TextureOperations.TileT;
                        }
                    }
                case TextureCoordinateGenerationEnum.Ortho:
                    {
                        // Ortho height = 1 / TileT / PreScaleT, multiplied by METERS_PER_INCH for
                        // MidrotateOffsetScale.
                        float preScale = self.TextureOperations.PreScaleT;
                        if (self.TextureOperations.UvTransform == TextureOperations.UvTransformType.MidrotateOffsetScale)
                        {
                            return ((1 / self.TextureOperations.TileT) / preScale) * DecalDataModel.METERS_PER_INCH;
                        }
                        return ((1 / self.TextureOperations.TileT) / preScale);
                        
                    }
                case TextureCoordinateGenerationEnum.Cylindrical:
                    {
                        // FlipT negates the prescale, and that sign carries through to the result.
                        // Example: projection height 1, TileT 1, PreScaleT 1 and
                        // ProjectionMappingHeight 1 give 2, or -2 with FlipT set.
                        float preScaleFlipT = self.TextureOperations.PreScaleT * (self.TextureOperations.FlipT ? -1 : 1);

                        var height = self.GetCylindricalMappingProjectionHeight();

                        // When height = 1, the unit cylinder occupies the full T0 range, 
                        // therefore our total decal length is (2 * height) / (tile * prescale);
                        var ratioNormalHeight = 2.0f / (self.TextureOperations.TileT * preScaleFlipT);

                        return  (height * ratioNormalHeight) * self.ProjectionMappingHeight;
                    }
                default:
                    {
                        // Same part-relative matrix as the width, but the height is twice the
                        // length of the c axis.
                        var partWorldMatrix = Matrix34.Identity;
                        if (self.Part != null)
                        {
                            var meshWorldMatrix = self.Part.GetMeshWorldMatrix();
                            OrientedBox boundingBox = modelHelpers.GetPartInstanceWorldSpaceBoundingBox(self.Part);
                            Matrix34 worldToObject = boundingBox.matrix.Invert();
                            partWorldMatrix = meshWorldMatrix * worldToObject;
                        }

                        var decalWorldMatrix = self.GetWorldMatrix() * partWorldMatrix;
                        return decalWorldMatrix.c.Magnitude() * 2f;
                    }
            }
        }

        /// <summary>
        /// If it's a SW import return based on tesselation availability
        /// </summary>
        public static ImporterHint GetImporterHint(this IImportSettingsViewModel viewModel)
        {
            // Only SW imports get a hint derived from tessellation: Spatial when it is available,
            // DisplayList otherwise. All other imports get Priority.
            if (viewModel.IsSWImport)
            {
                return viewModel.MeshRefinementViewModel.IsTessellationAvailable ? ImporterHint.Spatial : ImporterHint.DisplayList;
            }

            return ImporterHint.Priority;
        }

        /// <summary>
        /// CADNoTess it will set the meshRefinement Data to null
        /// </summary>
        public static void SetImporterHint(this IImportSettingsViewModel viewModel, ImporterHint hint)
        {
            // DisplayList is the only hint with an effect: it clears the mesh refinement data. The
            // hint itself is not stored, so GetImporterHint keeps deriving its answer from
            // IsSWImport and tessellation availability.
            if (hint == ImporterHint.DisplayList)
            {
                viewModel.MeshRefinementViewModel.Data = null;
            }
        }
    }
}
