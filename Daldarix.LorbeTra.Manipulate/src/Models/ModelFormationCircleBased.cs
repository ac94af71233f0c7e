/*
 * Places items on a circular arc between MinRadians and MaxRadians and turns a parameter t into
 * one item's transform. The angle comes from t directly. The rounded step count t*(ItemCount.X-1)
 * sets how many times the relative rotation and scale are composed. Each item is pushed out along
 * Distance.C and rotated about Distance.B.
 */
using System;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.Project.Base;

namespace Daldarix.LorbeTra.Manipulate.Models
{
    public class ModelFormationCircleBased : IModelFormation
    {
        #region Constructors

        public ModelFormationCircleBased( Int3 itemCount, 
                                          CirclePatternData patternData )
        {
            ItemCount = itemCount;
            CirclePatternData = patternData;
        }

        #endregion

        #region Public properties

        public Int3 ItemCount { get; }

        public CirclePatternData CirclePatternData { get; }

        #endregion
        
        #region Public methods

        public Matrix34 GetMatrix( float t )
        {
            var radinasRange = CirclePatternData.MaxRadians - CirclePatternData.MinRadians;

            float angle;
            float unit;
            // A full circle, where the range equals 360 degrees within double.Epsilon, is split
            // into ItemCount.X gaps so the last item does not land on the first. For example, X=4
            // with a range of 2π gives unit π/2, and t=1 gives MinRadians+3π/2.
            if ( MathHelpers.IsWithinEpsilon( (double) MathHelpers.RadiansToDegrees( radinasRange ),
                                              360d,
                                              double.Epsilon ) )
            {
                unit  = radinasRange / ItemCount.X;
                angle = CirclePatternData.MinRadians + t * ( ItemCount.X - 1 ) * unit;
            }
            else
            {
                // An open arc spreads items over X-1 gaps so that t=1 lands on MaxRadians. For
                // example, X=3 with a range of π gives unit π/2, and t=0.5 gives MinRadians+π/2.
                // With one item, the whole range is the unit.
                unit  = ( ItemCount.X > 1 ) ? radinasRange / ( ItemCount.X - 1 ) : radinasRange;
                angle = CirclePatternData.MinRadians + t * radinasRange;
            }
            
            var offset    = Matrix34.Identity;
            // The radial push along Distance.C is the spacing length divided by the angular unit.
            // A larger Distance.D or a smaller gap angle moves items farther out.
            offset.D = offset.D.Add(CirclePatternData.Distance.C.Scale(CirclePatternData.Distance.D.Magnitude() / unit));
            
            var rotation  = Matrix34.Identity;
            var scale     = Matrix34.Identity;
            
            var distOffset     = 0.0f;
            
            if ( CirclePatternData.RelativeDistance )
            {
                // Math.Round rounds halves to even, so 2.5 steps count as 2. With X=3 and t=1, two
                // steps give distOffset = angle*(1+2) - angle*2 = angle.
                for ( int i = 1;
                      i <= Math.Round( t * ( ItemCount.X - 1 ) );
                      i++ )
                {
                    distOffset += angle * i;
                }

                distOffset -= angle * t * ( ItemCount.X - 1 );
            }
            
            // Item n gets Rotation composed n times. Without the flag, every item gets the same
            // Rotation.
            if ( CirclePatternData.RelativeRotation )
            {
                for ( int i = 1;
                      i <= Math.Round( t * ( ItemCount.X - 1 ) );
                      i++ )
                {
                    rotation *= CirclePatternData.Rotation;
                }
            }
            else
            {
                rotation = CirclePatternData.Rotation;
            }

            // Scale follows the same rule as rotation: composed once per step, or shared by every
            // item.
            if ( CirclePatternData.RelativeScale )
            {
                for ( int i = 1;
                      i <= Math.Round( t * ( ItemCount.X - 1 ) );
                      i++ )
                {
                    scale *= CirclePatternData.Scale;
                }
            }
            else
            {
                scale = CirclePatternData.Scale;
            }

            // The spread angle is capped at MaxRadians.
            angle = Math.Min( CirclePatternData.MaxRadians,
                              angle + distOffset );
            var pos   = Matrix34.Rotation( angle,
                                           CirclePatternData.Distance.B );
            var model = Matrix34.Multiply( offset,
                                           pos );

            // Only the translation of model is kept. Its orientation is replaced by rotation's
            // axes, and scale is applied last, on the left.
            return scale * new Matrix34( rotation.A, rotation.B, rotation.C, model.D );
        }
        
        public Matrix34 GetMatrix( float x,
                                   float y,
                                   float z )
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
