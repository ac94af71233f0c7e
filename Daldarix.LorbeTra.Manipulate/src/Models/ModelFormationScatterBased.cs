/*
 * Produces a random transform on each call. Position, rotation and scale are drawn independently
 * between minimum and maximum values held in ScatterPatternData. The t argument does not enter the
 * result, so repeated calls with the same t give different matrices. Rotation and scale bounds are
 * decomposed from matrices, lerped component by component, and recomposed with Matrix34.Compose.
 */
using System;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.Project.Base;

namespace Daldarix.LorbeTra.Manipulate.Models
{
    public class ModelFormationScatterBased : IModelFormation
    {
        #region Constructors

        public ModelFormationScatterBased( Int3 itemCount, ScatterPatternData patternData )
        {
            ItemCount           = itemCount;
            ScatterPatternData  = patternData;
            // No seed is passed, so a sequence of placements cannot be replayed.
            _rand               = new Random();
        }

        #endregion

        #region Public properties

        public Int3 ItemCount { get; }

        public ScatterPatternData ScatterPatternData { get; }

        #endregion

        #region Public methods

        public Matrix34 GetMatrix( float t )
        {
            // Each axis uses its own draw from [0, 1), so the position lands inside the box
            // spanned by the translations of Distance and DistanceMax. For example, a minimum of
            // 0, a maximum of 10 and a draw of 0.25 give 2.5.
            var position = new Float3( MathHelpers.Lerp( ScatterPatternData.Distance.D.X,
                                                ScatterPatternData.DistanceMax.D.X,
                                                (float) _rand.NextDouble() ),
                              MathHelpers.Lerp( ScatterPatternData.Distance.D.Y,
                                                ScatterPatternData.DistanceMax.D.Y,
                                                (float) _rand.NextDouble() ),
                              MathHelpers.Lerp( ScatterPatternData.Distance.D.Z,
                                                ScatterPatternData.DistanceMax.D.Z,
                                                (float) _rand.NextDouble() ) );
            
            // Only the rotation output is kept from the rotation bounds, and only the scale output
            // from the scale bounds. The other parts of those matrices are discarded.
            Matrix34.Decompose( ScatterPatternData.Rotation,
                                out _,
                                out _,
                                out var rot0 );

            Matrix34.Decompose( ScatterPatternData.RotationMax,
                                out _,
                                out _,
                                out var rot1 );

            Matrix34.Decompose( ScatterPatternData.Scale,
                                out _,
                                out var scale0,
                                out _ );
            
            Matrix34.Decompose( ScatterPatternData.ScaleMax,
                                out _,
                                out var scale1,
                                out _ );

            // Each rotation component is lerped with its own draw, so the components vary
            // independently.
            var rotation = new Float3( MathHelpers.Lerp( rot0.X,
                                                   rot1.X,
                                                   (float)_rand.NextDouble() ),                                      
                                      MathHelpers.Lerp( rot0.Y,
                                                   rot1.Y,
                                                   (float)_rand.NextDouble() ),                                      
                                      MathHelpers.Lerp( rot0.Z,
                                                   rot1.Z,
                                                   (float)_rand.NextDouble() ) );

            Float3 scale;
            
            // Uniform scale uses one draw between the X components for all three axes, so the Y
            // and Z components of the bounds are not read.
            if ( ScatterPatternData.UniformScale )
            {
                var s = MathHelpers.Lerp( scale0.X,
                                    scale1.X,
                                    (float)_rand.NextDouble() );
                scale = new Float3( s, s, s );
            }
            else
            {
                // Non-uniform scale draws each axis separately, which can stretch the item
                // unevenly.
                scale = new Float3( MathHelpers.Lerp( scale0.X,
                                                scale1.X,
                                                (float)_rand.NextDouble() ),                                      
                                    MathHelpers.Lerp( scale0.Y,
                                                scale1.Y,
                                                (float)_rand.NextDouble() ),                                      
                                    MathHelpers.Lerp( scale0.Z,
                                                scale1.Z,
                                                (float)_rand.NextDouble() ) );
            }

            // Each call consumes seven draws with uniform scale and nine without, in the order
            // position, rotation, scale.
            return Matrix34.Compose( position,
                                     scale,
                                     rotation );
        }

        public Matrix34 GetMatrix( float x,
                                   float y,
                                   float z )
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Non-public fields

        /// <summary>
        /// Shared by every call on this instance. Each draw advances its state, so the order of
        /// calls decides which values each item receives.
        /// </summary>
        private readonly Random _rand;

        #endregion
    }
}
