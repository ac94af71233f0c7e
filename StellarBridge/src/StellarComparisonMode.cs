/// <summary>
/// Six comparison operators, implicitly numbered Equal 0 through LessEqual 5.
/// </summary>
public enum StellarComparisonMode
{
    Equal,
    NotEqual,
    Greater,
    GreaterEqual,
    Less,
    LessEqual
}
