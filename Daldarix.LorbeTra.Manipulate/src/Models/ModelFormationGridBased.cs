/*
 * Lays items out on a 3D grid. Spacing along the first axis comes from a single centered line in
 * the line-based base class, and the other two axes are added as offsets along Distance.B and
 * Distance.C. GetMatrix(x, y, z) turns each normalized coordinate into a rounded item index. The
 * sum of those indices sets how many times the relative rotation and scale are composed.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Project.Base;

namespace Daldarix.LorbeTra.Manipulate.Models
{
    public class ModelFormationGridBased : ModelFormationLineBased
    {
        #region Constructors

        public ModelFormationGridBased( Int3 itemCount,
                                        GridPatternData patternData ) : base( itemCount )
        {
            GridPatternData = patternData;

            var dir = GridPatternData.Distance.A;
            // The line is centered on the origin. For example, X=5 and |Distance.D|=2 give offset
            // 4, so items run from -4·A to +4·A.
            var offset = ( ( ItemCount.X - 1 ) * GridPatternData.Distance.D.Magnitude() ) / 2 ;
            AddLine( -dir.Scale( offset ),
                     dir.Scale( offset ),
                     1 );
        }

        #endregion

        #region Public properties

        public GridPatternData GridPatternData { get; }

        #endregion

        #region Public methods

        public override Matrix34 GetMatrix( float t ) { throw new NotImplementedException(); }

        public override Matrix34 GetMatrix( float x,
                                            float y,
                                            float z )
        {
            // Each coordinate becomes a rounded index; for example, x=0.5 with X=5 gives t=2.
            // Math.Round rounds halves to even.
            var t = (float)Math.Round( x * ( ItemCount.X - 1 ) );
            var w = (float)Math.Round( y * ( ItemCount.Y - 1 ) );
            var h = (float)Math.Round( z * ( ItemCount.Z - 1 ) );
            // With a single line, the base class interpolates it directly, giving the x position
            // as a pure translation.
            var model = base.GetMatrix( x );
            
            var rotation  = Matrix34.Identity;
            var scale     = Matrix34.Identity;
            Float3 offset;
            
            if ( GridPatternData.RelativeDistance )
            {
                float wDist = 0;
                float hDist = 0;
                float tDist = 0;
                
                var dist = GridPatternData.Distance.D;
                
                // wDist sums over the x index t, hDist over w, and tDist over h. Each adds |D|·i
                // per step, so index n accumulates |D|·n(n+1)/2.
                for ( int i = 1;
                      i <= t;
                      i++ )
                {
                    wDist += dist.Magnitude() * i;
                }
                
                for ( int i = 1;
                      i <= w;
                      i++ )
                {
                    hDist += dist.Magnitude() * i;
                }
                
                for ( int i = 1;
                      i <= h;
                      i++ )
                {
                    tDist += dist.Magnitude() * i;
                }

                // Only the x term drops the last step, leaving |D|·t(t-1)/2 on top of the evenly
                // spaced line. For example, t=3 adds 3|D|.
                wDist -= dist.Magnitude() * t;

                offset = GridPatternData.Distance.A.Scale( wDist )
                         .Add( GridPatternData.Distance.B.Scale( hDist )
                         .Add( GridPatternData.Distance.C.Scale( tDist ) ) );
            }
            else
            {
                // Here the x spacing comes entirely from the line, so only the y and z offsets are
                // added, at |D| per index.
                offset = GridPatternData.Distance.B.Scale( w * GridPatternData.Distance.D.Magnitude() )
                         .Add( GridPatternData.Distance.C.Scale( h * GridPatternData.Distance.D.Magnitude() ) );
            }
            
            if ( GridPatternData.RelativeRotation )
            {
                // The step count is the index sum t+w+h. For example, index (1,2,0) composes
                // Rotation three times.
                for ( int i = 1;
                      i <= t + w + h;
                      i++ )
                {
                    rotation *= GridPatternData.Rotation;
                }
            }
            else
            {
                rotation = GridPatternData.Rotation;
            }

            // Scale uses the same t+w+h step count as rotation, or the shared Scale when the flag
            // is off.
            if ( GridPatternData.RelativeScale )
            {
                for ( int i = 1;
                      i <= t + w + h;
                      i++ )
                {
                    scale *= GridPatternData.Scale;
                }
            }
            else
            {
                scale = GridPatternData.Scale;
            }

            model.D = model.D.Add(offset);
            // Position is model plus offset, orientation comes from rotation's axes only, and
            // scale is applied last, on the left.
            return scale * new Matrix34( rotation.A, rotation.B, rotation.C, model.D );
        }

        #endregion
    }
}
