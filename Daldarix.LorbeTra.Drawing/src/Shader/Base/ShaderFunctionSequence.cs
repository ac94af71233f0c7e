/*
 * Holds three ordered lists of fragment invocations for the vertex, pixel and compute stages and
 * defines value equality over them. Equals checks all three counts first, then walks each list in
 * order, comparing names and then argument arrays. GetHashCode folds only the names, stage after
 * stage, into one running value. Changing the lists after a sequence has been placed in a hashed
 * collection changes its hash.
 */
using System.Collections.Generic;

namespace Daldarix.LorbeTra.Drawing.Shader.Base
{
    /// <summary>
    /// Describes the call sequence of shader fragments for the vertex, pixel and compute stages. The hash depends only on
    /// the number, order and names of the fragments; Equals additionally compares the fragment arguments.
    /// </summary>
    public class ShaderFunctionSequence
    {
        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so a derived sequence never equals a base one,
            // even with identical lists.
            if (null == obj || GetType() != obj.GetType())
                return false;

            ShaderFunctionSequence other = (ShaderFunctionSequence)obj;

            // If the fragment counts differ, return false
            if (vsFragments.Count != other.vsFragments.Count)
                return false;
            // All three counts are checked before any loop, so the index-based loops below never
            // read past the end of other's lists.
            if (psFragments.Count != other.psFragments.Count)
                return false;
            if (csFragments.Count != other.csFragments.Count)
                return false;

            // If the function names map to different model fragments, return false
            for (int i = 0; i < vsFragments.Count; i++)
            {
                // String == is ordinal and case-sensitive, so names differing only in case are
                // different fragments.
                if (vsFragments[i].FragmentName != other.vsFragments[i].FragmentName)
                    return false;

                // Check arguments if they exist
                if (vsFragments[i].FragmentArguments == null && other.vsFragments[i].FragmentArguments != null)
                    return false;
                // Both null counts as a match, but null against any array, even an empty one, is a
                // mismatch.
                if (vsFragments[i].FragmentArguments != null && other.vsFragments[i].FragmentArguments == null)
                    return false;

                if (vsFragments[i].FragmentArguments != null && other.vsFragments[i].FragmentArguments != null)
                {
                    if (vsFragments[i].FragmentArguments.Length != other.vsFragments[i].FragmentArguments.Length)
                        return false;

                    for (int j = 0; j < vsFragments[i].FragmentArguments.Length; j++)
                    {
                        // Each argument uses its own Equals, so the argument type decides what
                        // counts as equal, and position matters.
                        if( !vsFragments[i].FragmentArguments[j].Equals(other.vsFragments[i].FragmentArguments[j] ) )
                            return false;
                    }
                }
            }

            // If the function names map to different model fragments, return false
            for (int i = 0; i < psFragments.Count; i++)
            {
                // The pixel stage gets the same name and argument checks as the vertex stage.
                if (psFragments[i].FragmentName != other.psFragments[i].FragmentName)
                    return false;

                // Check arguments if they exist
                if (psFragments[i].FragmentArguments == null && other.psFragments[i].FragmentArguments != null)
                    return false;
                if (psFragments[i].FragmentArguments != null && other.psFragments[i].FragmentArguments == null)
                    return false;

                if (psFragments[i].FragmentArguments != null && other.psFragments[i].FragmentArguments != null)
                {
                    if (psFragments[i].FragmentArguments.Length != other.psFragments[i].FragmentArguments.Length)
                        return false;

                    for (int j = 0; j < psFragments[i].FragmentArguments.Length; j++)
                    {
                        if( !psFragments[i].FragmentArguments[j].Equals(other.psFragments[i].FragmentArguments[j] ) )
                            return false;
                    }
                }
            }

            // If the function names map to different model fragments, return false
            for (int i = 0; i < csFragments.Count; i++)
            {
                // The compute stage gets the same checks again.
                if (csFragments[i].FragmentName != other.csFragments[i].FragmentName)
                    return false;

                // Check arguments if they exist
                if (csFragments[i].FragmentArguments == null && other.csFragments[i].FragmentArguments != null)
                    return false;
                if (csFragments[i].FragmentArguments != null && other.csFragments[i].FragmentArguments == null)
                    return false;

                if (csFragments[i].FragmentArguments != null && other.csFragments[i].FragmentArguments != null)
                {
                    if (csFragments[i].FragmentArguments.Length != other.csFragments[i].FragmentArguments.Length)
                        return false;

                    for (int j = 0; j < csFragments[i].FragmentArguments.Length; j++)
                    {
                        if( !csFragments[i].FragmentArguments[j].Equals(other.csFragments[i].FragmentArguments[j] ) )
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Starts at 0 and applies hash*17 + nameHash per fragment: two vertex names hashing to a
        /// and b give 17a + b. Stage boundaries are not marked, so one vertex fragment "X" hashes
        /// the same as one pixel fragment "X". Arguments are ignored entirely, and Equals resolves
        /// both kinds of collision.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;

            for (int i = 0; i < vsFragments.Count; i++)
            {
                // Multiplication overflow wraps in the default unchecked context.
                hash = hash * 17 + vsFragments[i].FragmentName.GetHashCode();
            }

            for (int i = 0; i < psFragments.Count; i++)
            {
                hash = hash * 17 + psFragments[i].FragmentName.GetHashCode();
            }

            for (int i = 0; i < csFragments.Count; i++)
            {
                hash = hash * 17 + csFragments[i].FragmentName.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// These internal, mutable lists are the only state behind both Equals and GetHashCode.
        /// </summary>
        internal List<FragmentInvocation> vsFragments = new List<FragmentInvocation>();
        internal List<FragmentInvocation> psFragments = new List<FragmentInvocation>();
        internal List<FragmentInvocation> csFragments = new List<FragmentInvocation>();
    }
}
