/*
 * Extension methods on IChanger that forward a property change only when the new value differs
 * from the current one, so edits that change nothing never reach the changer. Each overload picks
 * the equality test for its type. Matrices use either an exact match or a 1e-5 tolerance, as the
 * changer chooses. Floats use a Single.Epsilon threshold, and the remaining types use their own !=
 * operator.
 */
using System;

using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Manage;

namespace Daldarix.Common.DataModel.DataModels
{
    public static class  ChangerExtensionMethods
    {
        public static void ChangePropertyIfNotEqual(this IChanger changer, IBaseDataModel baseDataModel, string propertyName,
            Matrix33 currentValue, Matrix33 value)
        {
            // The changer decides the mode; in tolerance mode, matrices that Matrix33.Matches
            // accepts within 1e-5 count as equal and nothing is sent.
            if (!(changer.UseExactMatrixCompare() ? Matrix33.MatchesExactly(currentValue, value) : Matrix33.Matches(currentValue, value, 1e-5f)))
            {
                changer.ChangeProperty(baseDataModel, propertyName, value);
            }
        }

        public static void ChangePropertyIfNotEqual(this IChanger changer, IBaseDataModel baseDataModel, string propertyName,
            Matrix34 currentValue, Matrix34 value)
        {
            // Same choice as the Matrix33 overload, applied to Matrix34.
            if (!(changer.UseExactMatrixCompare() ? Matrix34.MatchesExactly(currentValue, value) : Matrix34.Matches(currentValue, value, 1e-5f)))
            {
                changer.ChangeProperty(baseDataModel, propertyName, value);
            }
        }

        public static void ChangePropertyIfNotEqual(this IChanger changer, IBaseDataModel baseDataModel, string propertyName,
            Float2 currentValue, Float2 value)
        {
            // Vector and color overloads have no tolerance of their own: whether a tiny change is
            // forwarded depends on the type's != operator.
            if (currentValue != value)
            {
                changer.ChangeProperty(baseDataModel, propertyName, value);
            }
        }
        public static void ChangePropertyIfNotEqual(this IChanger changer, IBaseDataModel baseDataModel, string propertyName,
            Float3 currentValue, Float3 value)
        {
            if (currentValue != value)
            {
                changer.ChangeProperty(baseDataModel, propertyName, value);
            }
        }
        
        public static void ChangePropertyIfNotEqual(this IChanger changer, IBaseDataModel baseDataModel, string propertyName,
            Float4 currentValue, Float4 value)
        {
            if (currentValue != value)
            {
                changer.ChangeProperty(baseDataModel, propertyName, value);
            }
        }

        public static void ChangePropertyIfNotEqual(this IChanger changer, IBaseDataModel baseDataModel, string propertyName,
            Color3 currentValue, Color3 value)
        {
            if (currentValue != value)
            {
                changer.ChangeProperty(baseDataModel, propertyName, value);
            }
        }

        public static void ChangePropertyIfNotEqual(this IChanger changer, IBaseDataModel baseDataModel, string propertyName,
            Color3F currentValue, Color3F value)
        {
            if (currentValue != value)
            {
                changer.ChangeProperty(baseDataModel, propertyName, value);
            }
        }

        public static void ChangePropertyIfNotEqual(this IChanger changer, IBaseDataModel baseDataModel, string propertyName,
            Color4 currentValue, Color4 value)
        {
            if (currentValue != value)
            {
                changer.ChangeProperty(baseDataModel, propertyName, value);
            }
        }
        
        public static void ChangePropertyIfNotEqual(this IChanger changer, IBaseDataModel baseDataModel, string propertyName,
            Color4F currentValue, Color4F value)
        {
            if (currentValue != value)
            {
                changer.ChangeProperty(baseDataModel, propertyName, value);
            }
        }

        public static void ChangePropertyIfNotEqual(this IChanger changer, IBaseDataModel baseDataModel, string propertyName,
            float currentValue, float value)
        {
            // Single.Epsilon is the smallest positive float, so almost any difference passes, far
            // stricter than the 1e-5 matrix tolerance; if either value is NaN the test is false
            // and no change is sent.
            if (Math.Abs(currentValue - value) > Single.Epsilon)
            {
                changer.ChangeProperty(baseDataModel, propertyName, value);
            }
        }
        
        public static void ChangePropertyIfNotEqual(this IChanger changer, IBaseDataModel baseDataModel, string propertyName,
            int currentValue, int value)
        {
            // Integer and bool overloads compare exactly.
            if (currentValue != value)
            {
                changer.ChangeProperty(baseDataModel, propertyName, value);
            }
        }
        
        public static void ChangePropertyIfNotEqual(this IChanger changer, IBaseDataModel baseDataModel, string propertyName,
            bool currentValue, bool value)
        {
            if (currentValue != value)
            {
                changer.ChangeProperty(baseDataModel, propertyName, value);
            }
        }
    }
}
