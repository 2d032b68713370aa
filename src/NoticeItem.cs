/// <summary>
/// A server notice shown by UIServerNotice. DialogType "word" shows DialogContent as text, "pic"
/// downloads the picture at that URL; OKType "url" opens OKContent in the browser, "ui" opens the
/// window named by OKContent. Frequency 1 shows the notice again each day. The list is saved as
/// JSON with the read marks.
/// </summary>
public class NoticeItem
{
    public string Name { get; set; }
    public string DialogType { get; set; }
    public string DialogContent { get; set; }
    public string OKType { get; set; }
    public string OKContent { get; set; }
    public int Frequency { get; set; }
    public bool IsRead { get; set; }
}
