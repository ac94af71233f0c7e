using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Project.Base
{
    /// <summary>The way a positionable element in the world is handled when in a hierarchy.
    /// </summary>
	[System.Reflection.Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum PositionableHierarchyType
    {
        /// <summary>
        /// Sets how much of the parent's transform a child inherits.
        /// </summary>
        [Description("EnumResources.EnumResource.PositionableHierarchyType_TranslationOnly")]
        TranslationOnly,
        [Description("EnumResources.EnumResource.PositionableHierarchyType_CompleteTransform")]
        CompleteTransform,
        /// <summary>
        /// The resource key says MatedTo while the member is MateTo; both names are used as they
        /// stand.
        /// </summary>
        [Description("EnumResources.EnumResource.PositionableHierarchyType_MatedTo")]
        MateTo
    }
}
