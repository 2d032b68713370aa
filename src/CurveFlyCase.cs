/// <summary>
/// The extra curve of a curve fly: Clock adds an offset curve to the straight flight; XY moves x on the
/// flight's curve and y on the extra curve.
/// </summary>
public enum CurveFlyCase
{
    Clock,
    XY,
}
