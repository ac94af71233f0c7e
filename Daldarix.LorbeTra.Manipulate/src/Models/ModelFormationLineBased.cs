/*
 * Positions items along a path of weighted line segments and returns pure translation matrices.
 * Segments are appended with AddLine, for example from a derived constructor. GetMatrix(t) maps t
 * across the total weight to one segment and interpolates inside it, so each segment takes a share
 * of t equal to its weight over the total.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Manipulate;

namespace Daldarix.LorbeTra.Manipulate.Models
{
    public class ModelFormationLineBased : IModelFormation
    {
        #region Constructors

        public ModelFormationLineBased( Int3 itemCount ) { ItemCount = itemCount; }

        #endregion

        #region Public properties

        public Int3 ItemCount { get; }
        #endregion

        #region Non-public types

        /// <summary>
        /// One segment of the path. Its matrix is the identity, with the translation lerped from
        /// lineStart to lineEnd.
        /// </summary>
        private class LineInfo
        {
            #region Public methods

            public Matrix34 GetMatrix( float t )
            {
                var pos = Float3.Lerp( lineStart,
                                       lineEnd,
                                       t );

                var model = Matrix34.Identity;
                model.D = pos;
                return model;
            }

            #endregion

            #region Public fields

            public Float3 lineStart;
            public Float3 lineEnd;
            public float weight;

            #endregion
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Lines are walked in the order they were added, so the order of calls sets the path.
        /// </summary>
        public void AddLine( Float3 lineStart,
                             Float3 lineEnd,
                             float weight )
        {
            var line = new LineInfo();
            line.lineStart = lineStart;
            line.lineEnd   = lineEnd;
            line.weight    = weight;
            lines.Add( line );
        }

        public virtual Matrix34 GetMatrix( float t )
        {
            // A single line receives t directly, with no weight normalisation.
            if ( lines.Count == 1 )
            {
                return lines[ 0 ].GetMatrix( t );
            }

            float totalWeight = 0;
            foreach ( var line in lines )
            {
                totalWeight += line.weight;
            }

            // Example with weights 1, 0.01 and 1 and t=0.5: cw is 1.005. The first line falls
            // short, and the second gives lt = 0.005/0.01 = 0.5.
            float cw   = t * totalWeight;
            float prev = 0;
            foreach ( var line in lines )
            {
                if ( ( prev + line.weight ) >= cw )
                {
                    float lt = ( cw - prev ) / line.weight;
                    return line.GetMatrix( lt );
                }
                else
                {
                    prev += line.weight;
                }
            }

            // Reached when no line covers cw. This happens with an empty list, or, for positive
            // weights, with t above 1.
            return Matrix34.Identity;
        }

        public virtual Matrix34 GetMatrix( float x,
                                           float y,
                                           float z )
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Non-public fields

        /// <summary>
        /// Segments in path order.
        /// </summary>
        private readonly List<LineInfo> lines = new List<LineInfo>();

        #endregion
    }
}
