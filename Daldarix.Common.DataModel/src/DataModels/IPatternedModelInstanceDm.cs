/*
 * One model within a pattern: a model instance that records its source model's Guid, an
 * untransformed position and a true opacity, and can raise an opacity-changed notification on
 * request.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    using System;
    using System.Reflection;
    using Daldarix.Common.Base.Mesh;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Project.Base;

    [Obfuscation(Exclude = true)]
    public interface IPatternedModelInstanceDm : IModelInstanceDataModel
    {
        Guid SourceModelGuid { get; }

        Matrix34 UnTransformedPosition { get; }

        float TrueOpacity { get; }

        void RaiseOpacityChanged();
    }
}
