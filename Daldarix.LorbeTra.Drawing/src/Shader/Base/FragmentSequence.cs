/*
 * Collects vertex, pixel and compute fragment entries for a shader and splits them into one or
 * more ShaderFunctionSequence passes. SplitSequence chooses how to split from two things: the
 * highest Sequential number and the MultiPassBlend setting. The result is a single pass, one pass
 * per sequence number, or passes grouped so that the counted varyings stay within 8. Each pass is
 * built by filtering the three lists by pass type and turning every entry into a
 * FragmentInvocation through GetFragmentEntryInvocation. That method numbers generated varying
 * read and write channels from two counters kept as instance state. Each pass builder resets those
 * counters before filling its pass, so channel numbers restart at 0 in every pass.
 */
using System.Collections.Generic;

using Daldarix.Common.Base.Diagnostics;

namespace Daldarix.LorbeTra.Drawing.Shader.Base
{
    // We need to break a fragment into separate passes if it accesses
    // more than 8 varyings
    internal class FragmentEntry
    {
        /// <summary>
        /// Decides which passes include this entry. BuildShaderHash handles All, Primary,
        /// NonPrimary and Sequential differently, and SplitForSinglePass drops NonPrimary entries.
        /// </summary>
        public FragmentEntryPassType PassType;
        /// <summary>
        /// Read only when PassType is Sequential; the largest such value plus one becomes the pass
        /// count in SplitSequence.
        /// </summary>
        public int SequenceNumber;
        /// <summary>
        /// Returned as is for NotSpecial entries; special entries ignore it and get a generated
        /// varying read or write invocation instead.
        /// </summary>
        public FragmentInvocation Fragment;
        /// <summary>
        /// NotSpecial marks an ordinary fragment. Any other value selects a generated varying read
        /// or write, and only those entries are counted as varying requirements.
        /// </summary>
        public SpecialFragmentType SpecialFragmentType;

        /// <summary>
        /// Shows the fragment name, or the special type when no fragment is attached, as for
        /// generated varying entries.
        /// </summary>
        public override string ToString()
        {
            if (Fragment != null)
            {
                return Fragment.FragmentName;
            }

            return SpecialFragmentType.ToString();
        }
    }

    /// <summary>
    /// Names a fragment function to call, with its arguments; in this code UseCentroidSemantics is
    /// set only on the generated centroid varying reads.
    /// </summary>
    internal class FragmentInvocation
    {
        public string FragmentName;
        public string[] FragmentArguments;
        public bool UseCentroidSemantics;
        public override string ToString()
        {
            return FragmentName;
        }
    }

    /// <summary>
    /// Holds the three fragment lists and the blend mode, with SplitSequence as the entry point;
    /// the two tmp counters are scratch state that is only meaningful while one pass is being
    /// built.
    /// </summary>
    public class FragmentSequence
    {
        /// <summary>
        /// Next channel index for generated varying writes; GetFragmentEntryInvocation
        /// post-increments it, and both pass builders reset it to 0.
        /// </summary>
        private int tmpNumVertexVaryingPassed;
        /// <summary>
        /// Next channel index for generated varying reads; after a pass is built it is compared
        /// with 8 to reject passes that need more read channels.
        /// </summary>
        private int tmpNumPixelVaryingPassed;
        private readonly List<FragmentEntry> vertexFragments = new List<FragmentEntry>();

        private readonly List<FragmentEntry> pixelFragments = new List<FragmentEntry>();

        /// <summary>
        /// None gives each sequence number a pass of its own; any other value lets
        /// SplitBasedOnVaryingUsage merge consecutive sequences into one pass.
        /// </summary>
        private MultiPassBlendType multipassblendtype;

        internal List<FragmentEntry> VertexFragments
        {
            get { return vertexFragments; }
        }

        internal List<FragmentEntry> PixelFragments
        {
            get { return pixelFragments; }
        }

        /// <summary>
        /// Filtered and split like the vertex and pixel lists, but its Sequential entries do not
        /// raise the pass count computed by FindGreatestSequential.
        /// </summary>
        internal List<FragmentEntry> ComputeFragments { get; } = new List<FragmentEntry>();

        public MultiPassBlendType MultiPassBlend
        {
            get { return multipassblendtype; }
            set { multipassblendtype = value; }
        }

        #region Split

        // We can return more than one because some sequences need to be
        // broken up artificially because they're too big.
        // Optimally, the shader authors will specify the multipassblendtype as "Blend"
        // so that we don't generate too many shaders.
        //
        // Otherwise, we'll have to make sequential calls to the shader generator.
        public List<ShaderFunctionSequence> SplitSequence()
        {
            // Example: Sequential entries numbered 0, 1 and 2 give greatestseq 3. With no
            // Sequential entries, or only number 0, greatestseq is 1 and a single pass is built.
            int greatestseq = FindGreatestSequential() + 1;

            if (greatestseq == 1)
            {
                return SplitForSinglePass();
            }

            // Without a multi-pass blend each sequential group gets a pass of its own.
            if (multipassblendtype == MultiPassBlendType.None)
            {
                return SplitCompletely(greatestseq);
            }

            // With a blend mode set, consecutive sequences share a pass for as long as the varying
            // count allows.
            return SplitBasedOnVaryingUsage(greatestseq);
        }

        // Normal case
        private List<ShaderFunctionSequence> SplitForSinglePass()
        {
            // The read counter must start at 0 so that channels are numbered from 0 and the over-8
            // check below counts only this pass.
            tmpNumPixelVaryingPassed = 0;
            tmpNumVertexVaryingPassed = 0;

            ShaderFunctionSequence fnseq = new ShaderFunctionSequence();

            foreach (FragmentEntry e in vertexFragments)
            {
                // NonPrimary entries fall to default and are left out; they are only added to
                // passes that start after sequence 0, in BuildShaderHash.
                switch (e.PassType)
                {
                    default:
                        break;
                    case FragmentEntryPassType.All:
                    case FragmentEntryPassType.Primary:
                    case FragmentEntryPassType.Sequential:
                        fnseq.vsFragments.Add(GetFragmentEntryInvocation(e));
                        break;
                }
            }

            foreach (FragmentEntry e in pixelFragments)
            {
                switch (e.PassType)
                {
                    default:
                        break;
                    case FragmentEntryPassType.All:
                    case FragmentEntryPassType.Primary:
                    case FragmentEntryPassType.Sequential:
                        FragmentInvocation fninvoke = GetFragmentEntryInvocation(e);
                        fnseq.psFragments.Add(fninvoke);
                        break;
                }
            }

            // Compute entries are filtered the same way, and reads among them also advance the
            // read counter.
            foreach (FragmentEntry e in ComputeFragments)
            {
                switch (e.PassType)
                {
                    default:
                        break;

                    case FragmentEntryPassType.All:
                    case FragmentEntryPassType.Primary:
                    case FragmentEntryPassType.Sequential:
                        FragmentInvocation fninvoke = GetFragmentEntryInvocation(e);
                        fnseq.csFragments.Add(fninvoke);
                        break;
                }
            }

            // More than 8 read channels, for example 9 read entries across the three lists, makes
            // the whole split return null instead of a list.
            if (tmpNumPixelVaryingPassed > 8)
            {
                // There is no way to copy varyings, so mixing an all fragment
                // with a primary or sequential fragment could exceed 8 channels.
                // We cannot compensate, though maybe we can in the future
                ConsoleOutput.Error("FragmentSequence: This hardware cannot render this fragment sequence. It requires too many varying channels, and cannot be simplified with current methods. The fragments will need to be rewritten to use fewer channels.");

                return null;
            }

            List<ShaderFunctionSequence> output = new List<ShaderFunctionSequence>();

            output.Add(fnseq);
            return output;
        }

        // All sequences are used
        private List<ShaderFunctionSequence> SplitCompletely(int passcount)
        {
            List<ShaderFunctionSequence> output = new List<ShaderFunctionSequence>();

            // Pass cx holds only sequence cx. Pass 0 also gets the Primary entries, each later
            // pass gets the NonPrimary ones, and every pass gets the All entries. A null from
            // BuildShaderHash is kept as an element of the list.
            for (int cx = 0; cx < passcount; cx++)
            {
                output.Add(BuildShaderHash(cx, cx));
            }

            return output;
        }

        // One or more sequences are used based on their varying requirements
        private List<ShaderFunctionSequence> SplitBasedOnVaryingUsage(int passcount)
        {
            // passcount is an int, so this call picks the overload that returns one count per
            // sequence number; the next three calls pass an enum value and each get a single
            // count.
            List<int> varingreqs = CalculateVaryingRequirements(passcount);
            int allpasscount = CalculateVaryingRequirements(FragmentEntryPassType.All);
            int primarypasscount = CalculateVaryingRequirements(FragmentEntryPassType.Primary);
            int nonprimarypasscount = CalculateVaryingRequirements(FragmentEntryPassType.NonPrimary);

            List<ShaderFunctionSequence> output = new List<ShaderFunctionSequence>();

            // Rule:
            // each sequence should use as many varyings from begin to end as possible
            // always start a new shader hash if we cannot compensate for varyings

            int lastoptimal = allpasscount + primarypasscount;
            int beginsequence = 0;

            // Example with All 1, Primary 2, NonPrimary 1 and per-sequence counts [3,2,4]: the
            // count starts at 3, sequence 0 makes it 6 and sequence 1 makes it 8. Sequence 2 would
            // make 12, so sequences 0-1 form a pass, the count restarts at 1+1=2, and sequence 2
            // brings it to 6.
            for (int cx = 0; cx < passcount; cx++)
            {
                // The pass is closed before sequence cx, and sequence cx then opens the next pass;
                // the limit of 8 matches the read-channel check in BuildShaderHash.
                if (lastoptimal + varingreqs[cx] > 8)
                {
                    ShaderFunctionSequence fnseq = BuildShaderHash(beginsequence, cx - 1);
                    output.Add(fnseq);

                    // Also, mark the begin sequence as where the last shader ended
                    beginsequence = cx;
                    // Passes after the first carry NonPrimary entries instead of Primary ones, so
                    // the base count changes to match.
                    lastoptimal = allpasscount + nonprimarypasscount;
                }

                // Added after any reset, so sequence cx counts toward the pass it now belongs to.
                lastoptimal += varingreqs[cx];
            }

            // Take the end part, if it exists
            if (beginsequence <= passcount - 1)
            {
                ShaderFunctionSequence fnseq = BuildShaderHash(beginsequence, passcount - 1);
                output.Add(fnseq);
            }

            return output;
        }

        #endregion Split

        /// <summary>
        /// Returns 0 when there are no Sequential entries; only the vertex and pixel lists are
        /// scanned.
        /// </summary>
        private int FindGreatestSequential()
        {
            int greatestsequential = 0;

            foreach (FragmentEntry e in vertexFragments)
            {
                if (e.PassType == FragmentEntryPassType.Sequential)
                {
                    greatestsequential = System.Math.Max(e.SequenceNumber, greatestsequential);
                }
            }

            foreach (FragmentEntry e in pixelFragments)
            {
                if (e.PassType == FragmentEntryPassType.Sequential)
                {
                    greatestsequential = System.Math.Max(e.SequenceNumber, greatestsequential);
                }
            }

            return greatestsequential;
        }

        /// <summary>
        /// Counts special entries (varying reads or writes) of the given pass type, in the vertex
        /// list only; ordinary fragments add nothing.
        /// </summary>
        private int CalculateVaryingRequirements(FragmentEntryPassType passfilter)
        {
            // Varyings should really only be read from secondary fragments
            int retval = 0;
            foreach (FragmentEntry e in vertexFragments)
            {
                if ((e.SpecialFragmentType != SpecialFragmentType.NotSpecial) && (e.PassType == passfilter))
                {
                    retval++;
                }
            }
            return retval;
        }

        /// <summary>
        /// The same count, limited to Sequential entries with the given sequence number; a number
        /// with no such entries yields 0.
        /// </summary>
        private int CalculateSequentialVaryingRequirements(int sequentialindex)
        {
            // Varyings should really only be read from secondary fragments
            int retval = 0;
            foreach (FragmentEntry e in vertexFragments)
            {
                if ((e.SpecialFragmentType != SpecialFragmentType.NotSpecial) && (e.PassType == FragmentEntryPassType.Sequential) && (e.SequenceNumber == sequentialindex))
                {
                    retval++;
                }
            }
            return retval;
        }

        /// <summary>
        /// Index i of the result holds the count for sequence i, for i from 0 to numsequentials -
        /// 1.
        /// </summary>
        private List<int> CalculateVaryingRequirements(int numsequentials)
        {
            List<int> varyingreqs = new List<int>();

            for (int cx = 0; cx < numsequentials; cx++)
            {
                varyingreqs.Add(CalculateSequentialVaryingRequirements(cx));
            }

            return varyingreqs;
        }

        // Both ends of the sequence are inclusive
        private ShaderFunctionSequence BuildShaderHash(int basesequence, int lastsequence)
        {
            // Builds the pass covering sequence numbers basesequence through lastsequence; whether
            // it counts as the first pass depends on basesequence alone.
            ShaderFunctionSequence w = new ShaderFunctionSequence();

            // Reset so channel numbers start at 0 in every pass and reads from earlier passes are
            // not counted here.
            tmpNumPixelVaryingPassed = 0;
            tmpNumVertexVaryingPassed = 0;

            foreach (FragmentEntry e in vertexFragments)
            {
                // All entries go into every pass, and Primary entries only into the pass starting
                // at sequence 0. NonPrimary entries go into passes starting later, and Sequential
                // entries when their number lies in range.
                switch (e.PassType)
                {
                    case FragmentEntryPassType.All:
                        w.vsFragments.Add(GetFragmentEntryInvocation(e));
                        break;
                    case FragmentEntryPassType.NonPrimary:
                        {
                            if (basesequence > 0)
                            {
                                w.vsFragments.Add(GetFragmentEntryInvocation(e));
                            }
                        }
                        break;
                    case FragmentEntryPassType.Primary:
                        {
                            if (basesequence == 0)
                            {
                                w.vsFragments.Add(GetFragmentEntryInvocation(e));
                            }
                        }
                        break;
                    case FragmentEntryPassType.Sequential:
                        // When lastsequence is below basesequence, as in (0, -1), no Sequential
                        // entry qualifies.
                        if ((e.SequenceNumber >= basesequence) && (e.SequenceNumber <= lastsequence))
                        {
                            w.vsFragments.Add(GetFragmentEntryInvocation(e));
                        }
                        break;
                }
            }

            // The pixel and compute lists follow the same rules; they are processed after the
            // vertex list, so their reads take the next channel numbers.
            foreach (FragmentEntry e in pixelFragments)
            {
                switch (e.PassType)
                {
                    case FragmentEntryPassType.All:
                        w.psFragments.Add(GetFragmentEntryInvocation(e));
                        break;
                    case FragmentEntryPassType.NonPrimary:
                        {
                            if (basesequence > 0)
                            {
                                w.psFragments.Add(GetFragmentEntryInvocation(e));
                            }
                        }
                        break;
                    case FragmentEntryPassType.Primary:
                        {
                            if (basesequence == 0)
                            {
                                w.psFragments.Add(GetFragmentEntryInvocation(e));
                            }
                        }
                        break;
                    case FragmentEntryPassType.Sequential:
                        if ((e.SequenceNumber >= basesequence) && (e.SequenceNumber <= lastsequence))
                        {
                            w.psFragments.Add(GetFragmentEntryInvocation(e));
                        }
                        break;
                }
            }

            foreach (FragmentEntry e in ComputeFragments)
            {
                switch (e.PassType)
                {
                    case FragmentEntryPassType.All:
                        w.csFragments.Add(GetFragmentEntryInvocation(e));
                        break;
                    case FragmentEntryPassType.NonPrimary:
                        {
                            if (basesequence > 0)
                            {
                                w.csFragments.Add(GetFragmentEntryInvocation(e));
                            }
                        }
                        break;
                    case FragmentEntryPassType.Primary:
                        {
                            if (basesequence == 0)
                            {
                                w.csFragments.Add(GetFragmentEntryInvocation(e));
                            }
                        }
                        break;
                    case FragmentEntryPassType.Sequential:
                        if ((e.SequenceNumber >= basesequence) && (e.SequenceNumber <= lastsequence))
                        {
                            w.csFragments.Add(GetFragmentEntryInvocation(e));
                        }
                        break;
                }
            }

            // Checked only after all three lists are filled, because reads from any of them
            // advance the counter; the null is returned to the caller in place of a pass.
            if (tmpNumPixelVaryingPassed > 8)
            {
                // There is no way to copy varyings, so mixing an all fragment
                // with a primary or sequential fragment could exceed 8 channels.
                // We cannot compensate, though maybe we can in the future
                ConsoleOutput.Error("FragmentSequence: This hardware cannot render this fragment sequence. It requires too many varying channels, and cannot be simplified with current methods. The fragments will need to be rewritten to use fewer channels.");

                return null;
            }

            return w;
        }

        // This function returns the fragment name to call as well as specifying anything needed to complete that call
        private FragmentInvocation GetFragmentEntryInvocation(FragmentEntry e)
        {
            // Each read or write entry gets a new invocation named with the current counter value,
            // and the counter is then incremented. For example, a VaryingRead1 entry that is the
            // third read built for a pass gets ReadVarying_Channel_2_1_fn; the final digit comes
            // from the enum value.
            switch (e.SpecialFragmentType)
            {
                case SpecialFragmentType.NotSpecial:
                    // The stored invocation object itself is returned, so the pass shares it with
                    // the entry.
                    return e.Fragment;

                case SpecialFragmentType.VaryingRead0:
                    return new FragmentInvocation { FragmentName = "ReadVarying_Channel_" + tmpNumPixelVaryingPassed++ + "_0_fn" };
                case SpecialFragmentType.VaryingRead1:
                    return new FragmentInvocation { FragmentName = "ReadVarying_Channel_" + tmpNumPixelVaryingPassed++ + "_1_fn" };
                case SpecialFragmentType.VaryingRead2:
                    return new FragmentInvocation { FragmentName = "ReadVarying_Channel_" + tmpNumPixelVaryingPassed++ + "_2_fn" };
                case SpecialFragmentType.VaryingRead0Centroid:
                    // Centroid reads differ from plain reads only in the flag; they use the same
                    // name pattern and the same counter.
                    return new FragmentInvocation { UseCentroidSemantics = true, FragmentName = "ReadVarying_Channel_" + tmpNumPixelVaryingPassed++ + "_0_fn" };
                case SpecialFragmentType.VaryingRead1Centroid:
                    return new FragmentInvocation { UseCentroidSemantics = true, FragmentName = "ReadVarying_Channel_" + tmpNumPixelVaryingPassed++ + "_1_fn" };
                case SpecialFragmentType.VaryingRead2Centroid:
                    return new FragmentInvocation { UseCentroidSemantics = true, FragmentName = "ReadVarying_Channel_" + tmpNumPixelVaryingPassed++ + "_2_fn" };

                // No centroid options for writing varyings
                case SpecialFragmentType.VaryingWrite0:
                    // Writes use a counter of their own, so read and write channel numbers advance
                    // independently.
                    return new FragmentInvocation { FragmentName = "WriteVarying_Channel_" + tmpNumVertexVaryingPassed++ + "_0_fn" };
                case SpecialFragmentType.VaryingWrite1:
                    return new FragmentInvocation { FragmentName = "WriteVarying_Channel_" + tmpNumVertexVaryingPassed++ + "_1_fn" };
                case SpecialFragmentType.VaryingWrite2:
                    return new FragmentInvocation { FragmentName = "WriteVarying_Channel_" + tmpNumVertexVaryingPassed++ + "_2_fn" };

                default:
                    // Any other SpecialFragmentType value throws, which aborts the split.
                    throw new System.ApplicationException("Invalid Enumeration.");
            }
        }
    }
}
