/*
 * Declares what a type holding animation curves must expose: curves keyed by string set name, plus
 * a read-only flag for whether animation data is present.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Daldarix.Exchange.Common.Types.Animation;

namespace Daldarix.Exchange.Common.Types.Animatable
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public interface IAnimatableDataType
    {
        #region Properties (2)

        /// <summary>
        /// Implementers must provide a setter too, so callers can replace the whole dictionary, not
        /// only edit its entries.
        /// </summary>
        IDictionary<string, AnimationCurveData> AnimationSetNameToAnimationCurveDataDictionary { get; set; }

        bool ContainsAnimationData { get; }

        #endregion Properties
    }
}
