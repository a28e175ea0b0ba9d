/// <summary>
/// One named value of a request to the game's web callbacks (the POST fields of CallPHP) or of an analytics message
/// (Kontagent). The value may be changed in place (SocialNetworkApi.UpdatePostParams).
/// </summary>
public class PostParamPair
{
    public string key;
    public string value;

    public PostParamPair(string key, string value)
    {
        this.key = key;
        this.value = value;
    }

    public override string ToString()
    {
        return key + "=" + value;
    }
}
