using UnityEngine;

/// <summary>
/// The number of a stage on the 3D map, drawn as one atlas sprite a digit on the children "Digit1"
/// (leftmost) to "Digit3". Digits a number does not use are hidden.
/// </summary>
public class StageNumber3D : MonoBehaviour
{
    private const int MaxDigits = 3;

    public void SetStageNumber(int stageNumber)
    {
        string digits = UIDrawer.Singleton.GetNumberText(stageNumber);
        for (int i = 0; i < MaxDigits; i++)
        {
            MeshAtlas digit = transform.FindComponent<MeshAtlas>("Digit" + (i + 1));
            if (i < digits.Length)
            {
                digit.gameObject.SetActive(true);
                digit.spriteName = UIDrawer.Singleton.GetDigitSprite(digits[i]);
            }
            else
            {
                digit.gameObject.SetActive(false);
            }
        }
    }
}
