/// <summary>
/// Two-operand math operations, numbered Addition 0 through Maximum 6.
/// </summary>
public enum StellarMathOp2
{
    Addition = 0,
    Subtraction,
    Multiplication,
    Division,
    Power,
    Minimum,
    Maximum
}
