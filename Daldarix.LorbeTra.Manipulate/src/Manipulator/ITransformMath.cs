/*
 * Declares Matrix34 transform helpers that each take a start matrix and return the transformed
 * result. They cover rotation about a point, translation, scaling in a basis, and scaling a
 * location from a point.
 */
#region

using System.Reflection;
using Daldarix.Common.Base.Types;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    [Obfuscation(Exclude = true)]
    public interface ITransformMath
    {
        Matrix34 RotateAroundPoint(Matrix34 start, Matrix34 incrementalrotation, Float3 point);
        Matrix34 Translate(Matrix34 start, Float3 motion);
        Matrix34 ScaleFromBasis(Matrix34 start, Matrix34 scale, Matrix34 scaleBasis);
        Matrix34 ScaleLocationFromPoint(Matrix34 start, Matrix34 scale, Float3 point);
    }
}
