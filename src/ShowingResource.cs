/*
 * ShowingNumberEffect is a reusable floating number. Init clones a label template beside the
 * original. SetNumber colors the label by block color, places it, restarts its position, alpha and
 * scale tweens, and records the start time. IsEnd reports when the alpha tween's duration has
 * passed, and SetFree hides the label. Because it is a struct, startTime written through one copy
 * is not seen by other copies. ShowingGridFlash and DelayProceedGrid only hold fields.
 */
using UnityEngine;

struct ShowingNumberEffect
{
    UILabel label;
    TweenAlpha tweenAlpha;
    TweenPosition tweenPos;
    TweenScale tweenScale;
    Transform trans;

    long startTime;

    public void Init(GameObject numInstance)
    {
        GameObject inst = (GameObject)MonoBehaviour.Instantiate(numInstance);
        trans = inst.transform;
        trans.parent = numInstance.transform.parent;
        trans.localScale = numInstance.transform.localScale;

        label = trans.GetComponent<UILabel>();
        tweenAlpha = trans.GetComponent<TweenAlpha>();
        tweenPos = trans.GetComponent<TweenPosition>();
        tweenScale = trans.GetComponent<TweenScale>();
    }

    public void SetNumber(int num, int x, int y, TBlockColor color)
    {
        switch (color)
        {
            case TBlockColor.Red:
                label.color = (new Color(0.9019608f, 0.22352941f, 0.30588236f));
                break;
            case TBlockColor.Yellow:
                label.color = (new Color(0.9529412f, 0.8901961f, 0.26666668f));
                break;
            case TBlockColor.White:
                label.color = (new Color(0.8901961f, 0.8901961f, 0.8901961f));
                break;
            case TBlockColor.Blue:
                label.color = (new Color(0.061764706f, 0.42078432f, 0.9519608f));
                break;
            case TBlockColor.Pink:
                label.color = (new Color(0.9009804f, 0.23039216f, 0.877451f));
                break;
            case TBlockColor.Purple:
                label.color = (new Color(0.16078432f, 0.8156863f, 0.8235294f));
                break;
            default:
                label.color = (new Color(0.39f, 0.39f, 0.39f));
                break;
        }

        trans.gameObject.SetActive(true);

        // y is negated, so larger y places the label lower. The tween then rises 30 units, from -y
        // to -(y - 30).
        tweenPos.from = new Vector3(x, -y);
        tweenPos.to = new Vector3(x, -(y - 30));

        tweenPos.ResetToBeginning();
        tweenAlpha.ResetToBeginning();
        tweenScale.ResetToBeginning();

        tweenPos.Play(true);
        tweenAlpha.Play(true);
        tweenScale.Play(true);

        label.text = num.ToString();
        trans.localPosition = new Vector3(x, -y, -120);

        startTime = Timer.millisecondNow();
    }

    /// <summary>
    /// Font size is reset to 35 so that a size set by SetFontSize does not carry over to the next
    /// use.
    /// </summary>
    public void SetFree()
    {
        trans.gameObject.SetActive(false);
        label.fontSize = 35;
    }

    /// <summary>
    /// tweenAlpha.duration is in seconds, so it is multiplied by 1000 to compare with the elapsed
    /// milliseconds.
    /// </summary>
    public bool IsEnd()
    {
        return (Timer.millisecondNow() - startTime > tweenAlpha.duration*1000);
    }

    public void SetFontSize(int size)
    {
        label.fontSize = size;
    }
}

class ShowingGridFlash
{
    public Position pos;
    public float startTime;
}


class DelayProceedGrid
{
    public int x, y;
    public TBlockColor color;
    public float startTime;
    public bool bProceeThingsAround;
    public bool bProceeSelfGrown;
    public CapBlock block;
}
