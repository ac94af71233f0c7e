/*
 * Holds an ordered list of drawing passes plus an optional input render target, and joins
 * sequences so that one feeds the next. ChainSequence puts the passes of two sequences into a new
 * one, gives the second's output passes the target of the first's last output pass, then lets the
 * second sequence redirect the first's output passes into its own input. Passes are shared, not
 * copied, so chaining changes pass objects still held by the source sequences.
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using Daldarix.LorbeTra.Drawing.Base;

namespace Daldarix.LorbeTra.Drawing.Pass
{
  public class PassSequence : IPassSequence
  {
    private readonly List<IDrawingPass> passes = new List<IDrawingPass>();

    private RenderTarget passSequenceInput;
    private SetContextToWriteToInputDelegate invocationDelegate;

    public List<IDrawingPass> Passes
    {
      get { return this.passes; }
    }

    public RenderTarget PassSequenceInput
    {
      get
      {
        return this.passSequenceInput;
      }

      set
      {
        this.passSequenceInput = value;
      }
    }

    public SetContextToWriteToInputDelegate SetContextToInputDelegate
    {
      get
      {
        return this.invocationDelegate;
      }

      set
      {
        this.invocationDelegate = value;
      }
    }

    /// <summary>
    /// The delegate, if set, runs for every pass before any redirect; only output passes are then
    /// pointed at PassSequenceInput and have their three dump flags cleared, after which a pass
    /// whose TargetType is still UseTemporary no longer passes IsOutputPass.
    /// </summary>
    public void SetContextToWriteToInput(IDrawingPass pass)
    {
      this.invocationDelegate?.Invoke(pass);

      if (this.passSequenceInput != null && IsOutputPass(pass))
      {
        pass.DrawingTarget.SetRenderTarget(this.PassSequenceInput, true);
        pass.DrawingTarget.DumpToBitMap = false;
        pass.DrawingTarget.DumpToBitmapImage = false;
        pass.DrawingTarget.DumpToImage = false;
      }
    }

    private static bool IsOutputPass(IDrawingPass pass)
    {
      // DumpToImage plays no part here, so a UseTemporary pass with only DumpToImage set is not an
      // output pass.
      return pass.DrawingTarget.TargetType == TargetSurfaces.TargetBackbuffer ||
             (pass.DrawingTarget.TargetType == TargetSurfaces.UseTemporary && (pass.DrawingTarget.DumpToBitMap || pass.DrawingTarget.DumpToBitmapImage));
    }

    public static IPassSequence ChainSequence(IPassSequence sequence1, IPassSequence sequence2)
    {
      if (sequence1 == null)
      {
        // A null side returns the other sequence itself rather than a copy, and two nulls give
        // null.
        return sequence2;
      }

      if (sequence2 == null)
      {
        return sequence1;
      }

      IPassSequence newSequence = new PassSequence();

      newSequence.Passes.AddRange(sequence1.Passes);
      newSequence.Passes.AddRange(sequence2.Passes);
      // Only the input target carries over; the new sequence's SetContextToInputDelegate stays
      // null.
      newSequence.PassSequenceInput = sequence1.PassSequenceInput;

      // This scan runs before the redirect loop below, so it sees sequence1's targets unchanged;
      // when several passes qualify, the last one in list order wins.
      IDrawingPass lastOutputPass = null;

      foreach (IDrawingPass pass in sequence1.Passes)
      {
        if (IsOutputPass(pass))
        {
          lastOutputPass = pass;
        }
      }

      if (lastOutputPass != null)
      {
        foreach (IDrawingPass pass in sequence2.Passes)
        {
          if (IsOutputPass(pass))
          {
            pass.DrawingTarget.CopyTargetFrom(lastOutputPass.DrawingTarget);
          }
        }
      }

      foreach (IDrawingPass pass in sequence1.Passes)
      {
        // The second sequence needs to inherit the PassSequenceInput from the first so this is what we use.
        sequence2.SetContextToWriteToInput(pass);
      }

      return newSequence;
    }

    /// <summary>
    /// This method chains together a bunch of sequences into 1 sequence.
    /// </summary>
    /// <param name="sequences">Sequences to chain together</param>
    /// <returns>Returns one combined sequence</returns>
    public static IPassSequence ChainSequence(IEnumerable<IPassSequence> sequences)
    {
      // Folds from the left, so A, B, C become ChainSequence(ChainSequence(A, B), C); nulls after
      // the first non-null entry are skipped, leading nulls leave the result null until a non-null
      // entry appears, and an empty list returns null.
      IPassSequence currentSequence = null;

      foreach (IPassSequence sequence in sequences)
      {
        if (currentSequence == null)
        {
          currentSequence = sequence;
        }
        else if (sequence != null)
        {
          currentSequence = ChainSequence(currentSequence, sequence);
        }
      }

      return currentSequence;
    }
  }
}
