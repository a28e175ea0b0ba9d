/// <summary>
/// A named text of a wall post: shown under the post (SharingInfo.Properties) or sent to the statistics with it
/// (SharingInfo.StatProperties: "st2", "st3").
/// </summary>
public class PublishProperty
{
    public string name;
    public string text;

    public PublishProperty(string name, string text)
    {
        this.name = name;
        this.text = text;
    }
}
