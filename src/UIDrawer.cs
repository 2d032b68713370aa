using System.Globalization;

/// <summary>
/// How numbers are written on screen: the number drawers of the windows and the 3D stage numbers
/// of the map ask it for their text and digit sprites. Made once when the app starts.
/// </summary>
public class UIDrawer
{
    public UIDrawer()
    {
        Singleton = this;
    }

    public static UIDrawer Singleton { get; private set; }

    /// <summary>
    /// A number as shown: its digits, with a minus sign when negative.
    /// </summary>
    public string GetNumberText(int number)
    {
        return number.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A count of things as shown: "x" and the number, e.g. "x5".
    /// </summary>
    public string GetCountText(int count)
    {
        return "x" + GetNumberText(count);
    }

    /// <summary>
    /// The atlas sprite of one digit character, e.g. "Num7".
    /// </summary>
    public string GetDigitSprite(char digit)
    {
        return "Num" + digit;
    }
}
