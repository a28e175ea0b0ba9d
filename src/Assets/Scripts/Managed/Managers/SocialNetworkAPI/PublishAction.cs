/// <summary>
/// An action link of a wall post: its caption (a text, or a text id such as "WS_AskWallpostAction").
/// </summary>
public class PublishAction
{
    public string name;

    public PublishAction(string name)
    {
        this.name = name;
    }
}
