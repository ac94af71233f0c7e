// Stand-in for the ProRender framework's render completion rule (LANLETRA.ProRender.Framework.Data.CompletionData, CompletionType).
namespace LANLETRA.ProRender.Framework.Data
{
    public enum CompletionType
    {
        None,
        PassLimit
    }

    public class CompletionData
    {
        public CompletionType Type { get; set; }
        public PassLimitData PassLimit { get; set; } = new PassLimitData();
    }

    public class PassLimitData
    {
        public uint LimitCount { get; set; }
    }
}
