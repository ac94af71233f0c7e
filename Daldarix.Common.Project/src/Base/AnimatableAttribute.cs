namespace Daldarix.Common.Project.Base
{
    using System;
    using System.Reflection;
    
    /// <summary>
    /// Attribute which specifies a property which can be animated.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
    public class AnimatableAttribute : Attribute
    {
        #region Constant(s) and Static Member(s)

        /// <summary>
        /// Separates property and sub-property names in a path. For example, "Position" followed by
        /// the separator and a sub-property name.
        /// </summary>
        public const char SubPropertyNameSeparator = '.';

        #endregion Constant(s) and Static Member(s)

        /// <summary>
        /// Gets and sets a value indicating whether the animatable property should be visualized.
        /// False by default.
        /// </summary>
        public bool Visualize { get; set; }

        /// <summary>
        /// Gets and sets the animatable sub property name.
        /// </summary>
        public string SubPropertyName { get; set; }

        /// <summary>
        /// Gets and sets a value indicating whether all animatable subproperties should be animated when readyonly
        /// properties with subcomponents (Float3, Bool3, Matrix34) are detected.
        /// </summary>
        public bool AnimateAllAnimatableSubProperties { get; set; }
    }
}
