/*
 * Defines the fixed set of currents ids, one for each kind of current item, and gathers them into
 * a read-only list when the type is initialized. The static constructor uses reflection to find
 * every public static field of type CurrentsId, so a new id added as such a field joins All with
 * no further code. IdForType walks All and returns the first id whose data model interface is
 * implemented by the object's runtime type, or null when none matches.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Currents
{
    public static class CurrentsIds
    {
        /// <summary>
        /// An empty filter array makes FilterFunction reject every model for this id.
        /// </summary>
        public static readonly CurrentsId WorldsId = new CurrentsId("Worlds", @"B9FDD7FB-8678-4fde-9559-953AE18367E4",
            typeof(IWorldDataModel),
            new Type[] { });

        public static readonly CurrentsId ScenesId = new CurrentsId("Scenes", @"61E9372A-E9FA-4a24-875B-18ECFED9CD2E",
            typeof(ISceneDataModel),
            new[] { typeof(ILightSetDataModel), typeof(IPropInstanceDataModel) });

        /// <summary>
        /// Guid parsing accepts both the braced and the unbraced forms used across these ids.
        /// </summary>
        public static readonly CurrentsId ModelSetsId = new CurrentsId("ModelSets", @"{39134097-7BBF-42c9-B6B0-E280E3709224}",
            typeof(IModelSetDataModel),
            new[] { typeof(IModelInstanceDataModel), typeof(IPartInstanceDataModel) });

        public static readonly CurrentsId LightSetsId = new CurrentsId("LightSets", @"{B968322E-ED36-44a1-BF3C-09F4E3EE9484}",
            typeof(ILightSetDataModel),
            new[] { typeof(ILightDataModel), typeof(ILightSetDataModel) });

        public static readonly CurrentsId BackgroundsId = new CurrentsId("Backgrounds", @"{5F2AF10E-2374-4184-B1A3-829E1E18876D}",
            typeof(IBackgroundDataModel),
            new Type[] { });

        public static readonly CurrentsId BackgroundPlatesId = new CurrentsId("BackgroundPlates", @"{2EF594E6-6241-4b26-888C-6A4BAE6FC17C}",
            typeof(IBackgroundPlateDataModel),
            new Type[] { });

        public static readonly CurrentsId ForegroundPlatesId = new CurrentsId("ForegroundPlates", @"{BAADF00D-D3AD-F33D-1337-F00D12DACAFE}",
            typeof(IForegroundPlateDataModel),
            new Type[] { });

        public static readonly CurrentsId CamerasId = new CurrentsId("Cameras", @"{96884B81-961B-42ab-83BA-4C2513405367}",
            typeof(ICameraDataModel),
            new Type[] { });

        public static readonly CurrentsId AnimationSetId = new CurrentsId("AnimationSets", @"{DADEADBA-BE0F-F33D-1700-0000FAFAFAFA}",
            typeof(IAnimationSetDataModel),
            new Type[] { });

        public static readonly CurrentsId AnimationId = new CurrentsId("Animations", @"{AFAFAFAF-BE0F-F33D-1700-0000FAFAFAFA}",
            typeof(IAnimationDataModel),
            new Type[] { });

        /// <summary>
        /// Left out of its own scan, because its field type is IList&lt;CurrentsId&gt; and not
        /// CurrentsId.
        /// </summary>
        public static readonly IList<CurrentsId> All;

        /// <summary>
        /// Static field initializers run before this body, so every id has already been constructed
        /// when it is read here.
        /// </summary>
        static CurrentsIds()
        {
            var all = new List<CurrentsId>();

            var fields = typeof(CurrentsIds).GetFields(BindingFlags.Static | BindingFlags.Public);

            foreach (var field in fields)
            {
                if (field.FieldType == typeof(CurrentsId))
                {
                    // The static fields are read with a null target, since static fields have no
                    // instance.
                    all.Add((CurrentsId)field.GetValue(null));
                }
            }

            All = all.AsReadOnly();
        }

        /// <summary>
        /// Passing null throws at GetType. If an object implements the interfaces of more than one
        /// id, the result is whichever of those ids comes first in All.
        /// </summary>
        public static CurrentsId IdForType(object what)
        {
            var t = what.GetType();

            foreach (var id in All)
            {
                if (id.DataModelType.IsAssignableFrom(t))
                {
                    return id;
                }
            }

            return null;
        }
    }
}
