/// <summary>
/// Edge detection filter choice: Sobel is zero and RobertsCross is one.
/// </summary>
public enum StellarEdgeDetectionAlgorithm
{
    Sobel = 0,
    RobertsCross
}
