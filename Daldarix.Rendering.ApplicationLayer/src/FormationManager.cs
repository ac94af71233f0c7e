/*
 * Lists the formation shapes used to arrange model instances and the contract of a manager that
 * builds a formation and applies it to a list of model instance data models. The enum shows
 * through EnumLocalizedConverter, and each Description holds a resource key rather than display
 * text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Rendering.ApplicationLayer
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum FormationType
    {
        /// <summary>
        /// None is the first member and so the default value 0 of the enum.
        /// </summary>
        [Description("CommonResources.CommonResource.C_None")]
        None,
        [Description("EnumResources.EnumResource.FormationType_Line")]
        Line,
        [Description("EnumResources.EnumResource.FormationType_Diagonal")]
        Diagonal,
        [Description("EnumResources.EnumResource.FormationType_Vee")]
        Vee,
        [Description("EnumResources.EnumResource.FormationType_LockedVee")]
        LockedVee,
        [Description("EnumResources.EnumResource.FormationType_Circle")]
        Circle,
        [Description("EnumResources.EnumResource.FormationType_Semicircle")]
        Semicircle,
        
    }

    [Obfuscation(Exclude = true)]
    public interface IFormationManager
    {       
        /// <summary>
        /// Builds a formation description from a shape, a model count, an orientation value and a
        /// spacing.
        /// </summary>
        IModelFormation CreateFormation(FormationType formationType, Int32 modelCount, Single orientationValue, Single spacing);       
        /// <summary>
        /// Applies a previously created formation to the given model instances.
        /// </summary>
        void ApplyFormation(IModelFormation modelFormation, IList<IModelInstanceDataModel> modelNodes);
    }
}
