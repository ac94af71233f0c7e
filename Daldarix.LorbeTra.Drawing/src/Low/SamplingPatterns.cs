/*
 * Produces random and stratified sample points on a line, square, disc, hemisphere and sphere, and
 * hands hemisphere sets to shaders as named constants. Random samples come from one shared Random,
 * taking points in the cube [-1,1] and rejecting those outside the unit ball or disc. Stratified
 * sequences are cached in five static lists and grown on demand: each new point is redrawn until
 * it keeps a minimum distance from every earlier point. Before the first growth, the lists are
 * replaced once from an embedded resource if it can be read. SerializeToStream writes the lists in
 * the same order that DeserializeFromStream reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Runtime.Serialization;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;


namespace Daldarix.LorbeTra.Drawing.Low
{
    using Daldarix.Common.Base.Types;

    public class SamplingPatterns
    {
        /// <summary>
        /// Every random and generated sample draws from this one default-seeded generator, so
        /// generated points differ between runs unless they came from the embedded data.
        /// </summary>
        private readonly static Random r = new Random();

        /// <summary>
        /// Cached stratified sequences. Each index maps to a fixed point once generated or loaded,
        /// so repeated calls with the same index return the same value.
        /// </summary>
        static List<float> linearSequence = new List<float>();

        static List<Float2> discSequence = new List<Float2>();

        static List<Float2> planeSequence = new List<Float2>();

        static List<Float3> hemiSequence = new List<Float3>();

        static List<Float3> sphereSequence = new List<Float3>();

        /// <summary>
        /// Set by the first LoadSequenceFromEmbeddedResource call whether or not the resource is
        /// found or read, so later calls return at once.
        /// </summary>
        private static bool deserializeOnceOnly = false;

        public static float RandomLinearSample()
        {
            return (float) r.NextDouble();
        }

        public static float RandomZeroCenteredLinearSample()
        {
            // Maps [0,1) to [-1,1): 0.25 gives -0.5 and 0.75 gives 0.5.
            return (float)r.NextDouble()*2.0f-1.0f;
        }

        public static Float2 RandomDiskSample()
        {
            var candidate = new Float2(RandomZeroCenteredLinearSample(), RandomZeroCenteredLinearSample());

            // Rejection sampling keeps only points inside the unit disc, which gives a uniform
            // spread over the disc; about pi/4 of the draws are kept.
            while (candidate.Magnitude2() > 1.0f)
            {
                candidate.X = RandomZeroCenteredLinearSample();
                candidate.Y = RandomZeroCenteredLinearSample();
            }

            return candidate;
        }

        public static Float2 RandomPlaneSample()
        {
            return new Float2(RandomZeroCenteredLinearSample(), RandomZeroCenteredLinearSample());
        }

        public static Float3 RandomSphereSample()
        {
            var candidate = new Float3(RandomZeroCenteredLinearSample(),
                                       RandomZeroCenteredLinearSample(),
                                       RandomZeroCenteredLinearSample());

            // Keeps only points inside the unit ball, about pi/6 of the draws, so that normalizing
            // them later gives directions with no bias toward the cube's corners.
            while (candidate.Magnitude2() > 1.0f)
            {
                candidate.X = RandomZeroCenteredLinearSample();
                candidate.Y = RandomZeroCenteredLinearSample();
                candidate.Z = RandomZeroCenteredLinearSample();
            }

            return candidate;
        }

        public static Float3 RandomHemiSphereSample(Float3 hemisphereorientation)
        {
            var candidate = new Float3(RandomZeroCenteredLinearSample(),
                                       RandomZeroCenteredLinearSample(),
                                       RandomZeroCenteredLinearSample());

            while (candidate.Magnitude2() > 1.0f)
            {
                candidate.X = RandomZeroCenteredLinearSample();
                candidate.Y = RandomZeroCenteredLinearSample();
                candidate.Z = RandomZeroCenteredLinearSample();
            }

            // Only the sign of the dot product is used, so the orientation need not be normalized;
            // reflecting through the origin keeps the point inside the ball. A candidate with a
            // dot of exactly zero is kept as it is.
            if (Float3.Dot(candidate, hemisphereorientation) < 0.0)
            {
                candidate = -candidate;
            }
            return candidate;
        }

        public static Float3 RandomDirection()
        {
            var randomdir = RandomSphereSample();
            // A zero vector cannot be normalized, so the Z axis stands in for it.
            if (randomdir.Magnitude2() > 0.0)
            {
                return  randomdir.Normalize();
            }
            return Float3.ZAxis;
        }

        public static Float3 RandomHemisphericalDirection(Float3 hemisphereorientation)
        {
            var randomdir = RandomHemiSphereSample(hemisphereorientation);
            if (randomdir.Magnitude2() > 0.0)
            {
                return randomdir.Normalize();
            }

            // This fallback returns the orientation exactly as it was passed, unnormalized.
            return hemisphereorientation;
        }

        public static Float3 RandomPerpendicular(Float3 forward)
        {
            forward = forward.Normalize();
            var randompointonsphere = RandomSphereSample();
            randompointonsphere = randompointonsphere.Normalize();
            // Sphere points nearly parallel to forward (more than 0.98 in absolute cosine) would
            // give a short, unstable cross product, so they are redrawn.
            while (Math.Abs(Float3.Dot(randompointonsphere, forward)) > 0.98f) 
            {
                randompointonsphere = RandomSphereSample();
                randompointonsphere = randompointonsphere.Normalize();
            }

            return Float3.Cross(randompointonsphere,forward).Normalize();
        }

        public static Float3 StratifiedPerpendicular(int index, Float3 forward)
        {
            forward = forward.Normalize();

            // Multiplying by four gives each index its own starting entry in the sphere sequence,
            // with room to step forward. For example, index 3 starts at entry 12 and moves to 13,
            // 14 and so on while the entry is nearly parallel to forward.
            index *= 4;

            var randompointonsphere = StratifiedSphereSequence(index);
            randompointonsphere = randompointonsphere.Normalize();
            while (Math.Abs(Float3.Dot(randompointonsphere, forward)) > 0.98f)
            {
                index++;
                randompointonsphere = StratifiedSphereSequence(index);
                randompointonsphere = randompointonsphere.Normalize();
            }

            return Float3.Cross(randompointonsphere, forward).Normalize();
        }

        public static float StratifiedLinearSequence(int index)
        {
            // The first time an index lies past the cached data, the embedded resource is tried
            // once. This can replace every list before any points are generated, so loaded points
            // keep their indices.
            if (linearSequence.Count <= index)
            {
                LoadSequenceFromEmbeddedResource();
            }

            while (linearSequence.Count <= index)
            {
                AppendToLinearSequence();
            }

            return linearSequence[index];
        }

        private static void AppendToLinearSequence()
        {
            // The first point is fixed at the middle of [0,1].
            if (linearSequence.Count == 0) 
            {
                linearSequence.Add(0.5f);
                return;
            }

            // The minimum gap shrinks as the sequence grows. With 4 points, a candidate must lie
            // at least 0.1125 from each of them; with 9 points, 0.05.
            var collisionsize = 0.45f/linearSequence.Count;

            float candidatesample;
            // The loop redraws until the candidate clears every existing point, so the cost of
            // each append grows with the length of the sequence.
            do
            {
                candidatesample = RandomLinearSample();
            }
            while (!CheckLinearSequenceSampleCollision(candidatesample, collisionsize));

            linearSequence.Add(candidatesample);
        }

        private static bool CheckLinearSequenceSampleCollision(float value, float collisionsize)
        {
            foreach(var previoussample in linearSequence)
            {
                // Returns false when the candidate is too close, which makes the caller draw
                // again.
                if (Math.Abs(value - previoussample) < collisionsize)
                {
                    return false;
                }
            }
            return true;
        }

        public static Float2 StratifiedDiscSequence(int index)
        {
            if (discSequence.Count <= index)
            {
                LoadSequenceFromEmbeddedResource();
            }

            while (discSequence.Count <= index)
            {
                AppendToDiscSequence();   
            }

            return discSequence[index];
        }

        private static void AppendToDiscSequence()
        {
            // The first disc point is the centre.
            if (discSequence.Count == 0)
            {
                discSequence.Add(Float2.Origin);
                return;
            }

            // Uses a radius of 0.95 divided by the square root of the count. With 4 points this is
            // 0.475, so a candidate must be more than 0.475 from each earlier point.
            var collisionsize = 0.95f/(float) Math.Sqrt(discSequence.Count);
            
            Float2 candidatesample;
            do
            {
                candidatesample = RandomDiskSample();
            }
            while (!CheckDiscSequenceSampleCollision(candidatesample, collisionsize));

            discSequence.Add(candidatesample);
        }

        private static bool CheckDiscSequenceSampleCollision(Float2 value, float collisionsize)
        {
            foreach (var previoussample in discSequence)
            {
                // Squared distances are compared against the squared radius, which avoids a square
                // root per pair.
                if (Float2.Distance2(previoussample, value) < collisionsize * collisionsize)
                {
                    return false;
                }
            }
            return true;
        }

        public static Float2 StratifiedPlaneSequence(int index)
        {
            if (planeSequence.Count <= index)
            {
                LoadSequenceFromEmbeddedResource();
            }

            while (planeSequence.Count <= index)
            {
                AppendToPlaneSequence();
            }

            return planeSequence[index];
        }

        private static void AppendToPlaneSequence()
        {
            if (planeSequence.Count == 0)
            {
                planeSequence.Add(Float2.Origin);
                return;
            }

            // Same spacing rule as the disc, but candidates cover the whole square [-1,1] in both
            // axes, so plane points can fall outside the unit circle.
            var collisionsize = 0.95f / (float) Math.Sqrt(planeSequence.Count);

            Float2 candidatesample;
            do
            {
                candidatesample = RandomPlaneSample();
            }
            while (!CheckPlaneSequenceSampleCollision(candidatesample, collisionsize));

            planeSequence.Add(candidatesample);
        }

        private static bool CheckPlaneSequenceSampleCollision(Float2 value, float collisionsize)
        {
            foreach (var previoussample in planeSequence)
            {
                if (Float2.Distance2(previoussample, value) < collisionsize * collisionsize)
                {
                    return false;
                }
            }
            return true;
        }

        public static Float3 StratifiedHemisphereSequence(int index)
        {
            if (hemiSequence.Count <= index)
            {
                LoadSequenceFromEmbeddedResource();
            }

            while (hemiSequence.Count <= index)
            {
                AppendToHemiSequence();
            }

            return hemiSequence[index];
        }

        private static void AppendToHemiSequence()
        {
            // The first hemisphere sample is the Y axis, which is also the orientation used for
            // every later sample.
            if (hemiSequence.Count == 0)
            {
                hemiSequence.Add(Float3.YAxis);
                return;
            }

            // The radius falls with the 0.4th power of the count. With 32 points, 32^0.4 is 4, so
            // the minimum chord distance is 0.85/4 = 0.2125.
            var collisionsize = 0.85f / (float)Math.Pow(hemiSequence.Count, 0.4);

            Float3 candidatesample;
            do
            {
                // Candidates are unit directions in the +Y hemisphere, so distances here are chord
                // lengths between points on the unit sphere.
                candidatesample = RandomHemisphericalDirection(Float3.YAxis);
            }
            while (!CheckHemiSequenceSampleCollision(candidatesample, collisionsize));

            hemiSequence.Add(candidatesample);
        }

        private static bool CheckHemiSequenceSampleCollision(Float3 value, float collisionsize)
        {
            foreach (var previoussample in hemiSequence)
            {
                if (Float3.Distance2(previoussample, value) < collisionsize*collisionsize)
                {
                    return false;
                }
            }
            return true;
        }

        public static Float3 StratifiedSphereSequence(int index)
        {
            if (sphereSequence.Count <= index)
            {
                LoadSequenceFromEmbeddedResource();
            }

            while (sphereSequence.Count <= index)
            {
                AppendToSphereSequence();
            }

            return sphereSequence[index];
        }

        private static void AppendToSphereSequence()
        {
            if (sphereSequence.Count == 0)
            {
                // The sphere sequence also starts at the Y axis.
                sphereSequence.Add(Float3.YAxis);
                return;
            }

            // Same scheme as the hemisphere but with 0.95: with 32 points the radius is 0.95/4 =
            // 0.2375.
            var collisionsize = 0.95f/(float) Math.Pow(sphereSequence.Count, 0.4);

            Float3 candidatesample;
            do
            {
                candidatesample = RandomDirection();
            }
            while (!CheckSphereSequenceSampleCollision(candidatesample, collisionsize));

            sphereSequence.Add(candidatesample);
        }

        private static bool CheckSphereSequenceSampleCollision(Float3 value, float collisionsize)
        {
            foreach (var previoussample in sphereSequence)
            {
                if (Float3.Distance2(previoussample, value) < collisionsize * collisionsize)
                {
                    return false;
                }
            }
            return true;
        }

        public static void ClearSamples()
        {
            // Replaces the linear, disc and hemisphere lists with empty ones, so those sequences
            // are generated again from the shared Random on their next use.
            linearSequence = new List<float>();
            discSequence = new List<Float2>();
            hemiSequence = new List<Float3>();
        }

        public static void BuildShaderPropertyMaps(IShaderConstantMapper shaderConstantMapper)
        {
            // Registers 64 constants, each holding 32 hemisphere samples. Set i covers sequence
            // indices i*32 to i*32+31, so set 2 uses indices 64 to 95, and all sets together span
            // indices 0 to 2047.
            for (int i = 0; i < 64;i++)
            {
                // Copying the loop variable gives each lambda its own value. A lambda that
                // captured i itself would see the value i has after the loop ends.
                int hemisampleset = i;
                shaderConstantMapper.RegisterConstant("HemisphericalSampleSet_" + hemisampleset,
                    (context) =>
                        {
                            var v = new Float3[32];
                            for (int n = 0; n < 32; n++)
                            {
                                v[n] = SamplingPatterns.StratifiedHemisphereSequence(
                                    hemisampleset*32 + n);
                            }
                            context.Writer.SetCurrentParameter(v);
                            return true;
                        });
            }
            shaderConstantMapper.RegisterConstant("HemisphericalSampleSetStaged",
                   (context) =>
                   {
                       var poststage = 0;
                       // Materials other than PostProcessMaterial use stage 0. Stage 2 picks
                       // indices 64 to 95, so each post-process stage gets a different block of 32
                       // samples.
                       if (context.Drawable.Material is PostProcessMaterial)
                       {
                           poststage = ((PostProcessMaterial)context.Drawable.Material).PostProcessStage;
                       }
                           var v = new Float3[32];
                       for (int n = 0; n < 32; n++)
                       {
                            v[n] = SamplingPatterns.StratifiedHemisphereSequence(poststage * 32 + n);
                       }
                       context.Writer.SetCurrentParameter(v);
                       return true;
                   });

            shaderConstantMapper.RegisterConstant("HemisphericalSampleSetStaged8",
                  (context) =>
                  {
                      var poststage = 0;
                      if (context.Drawable.Material is PostProcessMaterial)
                      {
                          poststage = ((PostProcessMaterial)context.Drawable.Material).PostProcessStage;
                      }

                 
                      // This smaller set takes 8 samples per stage. Stage 2 uses indices 16 to 23,
                      // which overlap the blocks given to the 32-sample constants.
                      var sampleweight = new Float3[8];
                      for (var i = 0; i < 8;i++ )
                      {
                          sampleweight[i] = StratifiedHemisphereSequence(poststage*8 + i);
                      }

                      context.Writer.SetCurrentParameter(sampleweight);
                      return true;
                  });

            shaderConstantMapper.RegisterConstant("AccumulationFrameDependentHemisphericalSampleSet",
                (context) =>
                {
                    var accumulationframe = context.DrawingPass.FrameContext.AccumulationFrame;

                    var v = new Float3[16];
                    for (int n = 0; n < 16; n++)
                    {
                        // The starting offset moves with the accumulation frame, scaled by
                        // PostMoveBRDFSampleCount. With frame 3 and a count of 16, the samples are
                        // indices 48 to 63. Each call fills 16 entries whatever the count is.
                        v[n] = StratifiedHemisphereSequence(accumulationframe*context.DrawingPass.DeviceContext.GlobalDrawingSettings.PostMoveBRDFSampleCount + n);
                    }
                    context.Writer.SetCurrentParameter(v);
                    return true;
                });
        }

        public static void SerializeToStream(Stream outstream)
        {
            BinaryFormatter serializer = new BinaryFormatter();
            // The order of these five writes must match the order of the reads in
            // DeserializeFromStream, or each list would receive another list's data.
            serializer.Serialize(outstream, linearSequence);
            serializer.Serialize(outstream, discSequence);
            serializer.Serialize(outstream, hemiSequence);
            serializer.Serialize(outstream, planeSequence);
            serializer.Serialize(outstream, sphereSequence);
        }

        public static void DeserializeFromStream(Stream instream)
        {
            BinaryFormatter deserializer = new BinaryFormatter();
            // The binder decides which types the formatter may create while reading the stream.
            deserializer.Binder = new SequenceBinder();
            // Each assignment replaces the cached list. A read that fails throws, and the lists
            // read before it keep their new values.
            linearSequence = deserializer.Deserialize(instream) as List<float>;
            discSequence = deserializer.Deserialize(instream) as List<Float2>;
            hemiSequence = deserializer.Deserialize(instream) as List<Float3>;
            planeSequence = deserializer.Deserialize(instream) as List<Float2>;
            sphereSequence = deserializer.Deserialize(instream) as List<Float3>;
        }

        public static void LoadSequenceFromEmbeddedResource()
        {
            if (deserializeOnceOnly)
            {
                return;
            }
            deserializeOnceOnly = true;

            // A missing resource gives a null stream. The lists are then left as they are and grow
            // by generation.
            Stream manifeststream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Daldarix.LorbeTra.Drawing.Resources.SamplingPatterns.dat");
            if (manifeststream != null)
            {
                try
                {
                    // A SerializationException, including one thrown by the binder for a type it
                    // rejects, is swallowed here. Generation then continues from whatever the
                    // lists hold.
                    DeserializeFromStream(manifeststream);
                }
                catch (SerializationException)
                {
                    
                }
                manifeststream.Close();
            }
        }

        private sealed class SequenceBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType is called with throwOnError set to false, so an unknown name yields
                // null and is rejected below rather than throwing a type-load error.
                var type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Unexpected type in sampling pattern data: " + typeName);
                }
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are checked through their element type and List<T> through its argument,
                // so nested forms such as List<Float3> or Float3[] pass. The allowed leaves are
                // primitives and types in the namespace of Float3.
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsAllowed(type.GetGenericArguments()[0]);
                }
                return type.IsPrimitive || type.Namespace == typeof(Float3).Namespace;
            }
        }
    }
}
