/*
 * Declares reconstructing a pattern instance's pattern and applying its formation.
 */
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Manipulate
{
    public interface IFormationManager
    {
        void ReconstructPattern(IPatternInstanceDm patternInstanceDm);
        void ApplyFormation(IPatternInstanceDm patternInstanceDm);
    }
}
