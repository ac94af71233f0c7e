/*
 * Arranges items in a V shape. Two arms fan out from the origin by half the angular range on each
 * side of Distance.C, rotating about Distance.B. The constructor feeds the line-based base class
 * three weighted lines: arm one inward to the origin, a tiny middle segment, then outward along
 * arm two. GetMatrix(t) takes its position from that path. Relative distance, rotation and scale
 * then grow with how many steps an item lies from the middle of the row, found by rounding
 * t*(ItemCount.X-1).
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Project.Base;

namespace Daldarix.LorbeTra.Manipulate.Models
{
    public class ModelFormationVeeBased : ModelFormationLineBased
    {
        #region Constructors

        public ModelFormationVeeBased( Int3 itemCount,
                                       VeePatternData patternData ) : base( itemCount )
        {
            VeePatternData = patternData;

            int isEvenNum;
            // Half the item count, rounded down: X=4 and X=5 both give 2, and X=6 gives 3. This
            // many spacings set the arm length.
            if ( ItemCount.X % 2 == 0 )
            {
                isEvenNum = ItemCount.X / 2;
            }
            else
            {
                isEvenNum = ( ItemCount.X - 1 ) / 2;
            }

            var radiansRange = VeePatternData.MaxRadians - VeePatternData.MinRadians;
            var endPointOffset = isEvenNum * VeePatternData.Distance.D.Magnitude();
            // Each arm is Distance.C turned by half the range about Distance.B, one in each
            // direction, so the angle between the arms is the full range.
            var angleDist = Matrix34.Rotation( -radiansRange / 2.0f, VeePatternData.Distance.B );

            // Multiplies Distance.C by the 3x3 part of the rotation, its A, B and C axes, leaving
            // out the translation.
            _arm1 = new Float3( VeePatternData.Distance.C.X * angleDist.A.X + VeePatternData.Distance.C.Y * angleDist.B.X + VeePatternData.Distance.C.Z * angleDist.C.X,
                                VeePatternData.Distance.C.X* angleDist.A.Y + VeePatternData.Distance.C.Y * angleDist.B.Y+ VeePatternData.Distance.C.Z * angleDist.C.Y,
                                VeePatternData.Distance.C.X* angleDist.A.Z + VeePatternData.Distance.C.Y * angleDist.B.Z+ VeePatternData.Distance.C.Z * angleDist.C.Z);
            
            angleDist = Matrix34.Rotation( radiansRange / 2.0f, VeePatternData.Distance.B );

            _arm2 = new Float3( VeePatternData.Distance.C.X * angleDist.A.X + VeePatternData.Distance.C.Y * angleDist.B.X + VeePatternData.Distance.C.Z * angleDist.C.X,
                                VeePatternData.Distance.C.X* angleDist.A.Y + VeePatternData.Distance.C.Y * angleDist.B.Y+ VeePatternData.Distance.C.Z * angleDist.C.Y,
                                VeePatternData.Distance.C.X* angleDist.A.Z + VeePatternData.Distance.C.Y * angleDist.B.Z+ VeePatternData.Distance.C.Z * angleDist.C.Z);

            // The first arm runs from its tip in to the origin, so small t starts at the far end
            // of arm one.
            AddLine( _arm1.Scale( endPointOffset ),
                     Float3.Origin,
                     1.0f );
            
            // A weight-0.01 segment straddles the origin along Distance.A. With a total weight of
            // 2.01, t between about 0.4975 and 0.5025 lands on it, which places the row's center
            // at the origin.
            AddLine( -VeePatternData.Distance.A.Scale(0.0001f),
                     VeePatternData.Distance.A.Scale(0.0001f),
                     0.01f );
            
            // The second arm runs from the origin out to its tip, so t near 1 reaches the far end.
            AddLine( Float3.Origin,
                     _arm2.Scale( endPointOffset ),
                     1.0f );
        }

        #endregion

        #region Public properties

        public VeePatternData VeePatternData { get; }
        
        #endregion

        #region Public methods

        public override Matrix34 GetMatrix( float t )
        {
            // For example, with X=5, t=0.25 falls on the first line at lt 0.5025. That gives arm
            // one scaled by 2|D|·(1-0.5025), about 0.995|D|.
            var model = base.GetMatrix( t );
            // Without the relative flags, every item gets the pattern's Rotation and Scale
            // unchanged.
            var rotation = VeePatternData.Rotation;
            var scale = VeePatternData.Scale;
            
            if ( VeePatternData.RelativeDistance )
            {
                // p is the item index, with halves rounded to even.
                var p = (int)Math.Round( t * ( ItemCount.X - 1 ) );
                
                // An even count has two middle items, v1 and v2 (X=6 gives 2 and 3), and neither
                // gets extra offset. m is the number of steps from the nearer of them.
                if ( ItemCount.X % 2 == 0 )
                {
                    var v1 = ItemCount.X / 2 - 1;
                    var v2 = ItemCount.X / 2;
            
                    if ( p != v1
                         && p != v2 )
                    {
                        // When p is left of v1, m counts down to v1. Otherwise p is past v2 and m
                        // counts up from it.
                        var m = v1 - p;

                        if ( m < 0 )
                        {
                            m = p - v2;
                        }

                        // d = |D|·(1+…+m) − |D|·m = |D|·m(m−1)/2. One step from the middle adds
                        // nothing, and X=6 with p=0 (m=2) adds |D|.
                        float d = 0;
                        for ( int i = 1;
                              i <= m;
                              i++ )
                        {
                            d += VeePatternData.Distance.D.Magnitude() * i;
                        }

                        d -= VeePatternData.Distance.D.Magnitude() * m;
                
                        // Items past the middle move farther along arm two, and earlier items
                        // along arm one.
                        if ( v1 - p < 0 )
                        {
                            model.D = model.D.Add(_arm2.Scale( d ));
                        }
                        else
                        {
                            model.D = model.D.Add(_arm1.Scale( d ));
                        }
                    }
                }
                else
                {
                    // An odd count has one middle item v (X=5 gives 2). m is the absolute distance
                    // from it, and the same triangular d applies.
                    var v = ( ItemCount.X - 1 ) / 2;
            
                    if ( p != v )
                    {
                        var m = Math.Abs( v - p );
                        float d = 0;
                        for ( int i = 1;
                              i <= m;
                              i++ )
                        {
                            d += VeePatternData.Distance.D.Magnitude() * i;
                        }

                        d -= VeePatternData.Distance.D.Magnitude() * m;
                        if ( v - p < 0 )
                        {
                            model.D = model.D.Add(_arm2.Scale( d ));
                        }
                        else
                        {
                            model.D = model.D.Add(_arm1.Scale( d ));
                        }
                    }
                }
            }
            
            if ( VeePatternData.RelativeRotation )
            {
                // Starting from identity keeps the middle items unrotated. An item m steps out
                // gets Rotation composed m times, with m found as in the distance branch.
                rotation = Matrix34.Identity;

                var p = (int)Math.Round( t * ( ItemCount.X - 1 ) );

                if ( ItemCount.X % 2 == 0 )
                {
                    var v1 = ItemCount.X / 2 - 1;
                    var v2 = ItemCount.X / 2;

                    if ( p != v1
                         && p != v2 )
                    {
                        var m = v1 - p;

                        if ( m < 0 )
                        {
                            m = p - v2;
                        }

                        for ( int i = 1;
                              i <= m;
                              i++ )
                        {
                            rotation *= VeePatternData.Rotation;
                        }
                    }
                }
                else
                {
                    var v = ( ItemCount.X - 1 ) / 2;

                    if ( p != v )
                    {
                        var m = Math.Abs( v - p );

                        for ( int i = 1;
                              i <= m;
                              i++ )
                        {
                            rotation *= VeePatternData.Rotation;
                        }
                    }
                }

            }
            
            if ( VeePatternData.RelativeScale )
            {
                // Scale starts from identity in the same way, so the middle items keep unit scale
                // and outer items compound Scale once per step.
                scale = Matrix34.Identity;

                var p = (int)Math.Round( t * ( ItemCount.X - 1 ) );

                if ( ItemCount.X % 2 == 0 )
                {
                    var v1 = ItemCount.X / 2 - 1;
                    var v2 = ItemCount.X / 2;

                    if ( p != v1
                         && p != v2 )
                    {
                        var m = v1 - p;

                        if ( m < 0 )
                        {
                            m = p - v2;
                        }

                        for ( int i = 1;
                              i <= m;
                              i++ )
                        {
                            scale *= VeePatternData.Scale;
                        }
                    }
                }
                else
                {
                    var v = ( ItemCount.X - 1 ) / 2;

                    if ( p != v )
                    {
                        var m = Math.Abs( v - p );

                        for ( int i = 1;
                              i <= m;
                              i++ )
                        {
                            scale *= VeePatternData.Scale;
                        }
                    }
                }
                
            }
            
            // Position comes from model, orientation from rotation's axes, and scale is applied
            // last, on the left.
            return scale * new Matrix34( rotation.A, rotation.B, rotation.C, model.D );
        }
        #endregion

        #region Non-public fields

        /// <summary>
        /// Arm directions, used both to build the path and to push items outward in relative
        /// distance mode.
        /// </summary>
        private readonly Float3 _arm1;
        private readonly Float3 _arm2;

        #endregion
    }
}
