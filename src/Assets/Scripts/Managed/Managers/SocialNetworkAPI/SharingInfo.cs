using System.Collections.Generic;

/// <summary>
/// What to publish on the social network (SocialNetworkApi.Publish): a wall post (Sharing), the wall post of an
/// achievement (Achievement), or an Open Graph action that the player shares explicitly (Explicit) or that is posted
/// for him (Implicit, the default). The network's API reads the fields its kind needs.
/// </summary>
public class SharingInfo
{
    public enum Type
    {
        Implicit,
        Explicit,
        Sharing,
        Achievement,
    }

    private bool? _wallpostConfirmation;

    public Type SharingType { get; set; }

    // wall post
    public string EventKey { get; set; }
    /// <summary>Whose wall to post on: a social-network id, or null for the player's own</summary>
    public string SocialNetworkID { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
    public string Description { get; set; }
    public string Image { get; set; }
    public List<PublishProperty> Properties { get; set; }
    public List<PublishAction> Actions { get; set; }
    public List<PublishProperty> StatProperties { get; set; }
    public publishDelegate SharingCallback { get; set; }

    /// <summary>
    /// Whether the player confirms the wall post; unless set, the setting of SocialNetworkApi
    /// (PostToWallWithConfirmation)
    /// </summary>
    public bool WallpostConfirmation
    {
        get
        {
            if (_wallpostConfirmation.HasValue)
            {
                return _wallpostConfirmation.Value;
            }
            SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
            return snApi == null || snApi.PostToWallWithConfirmation;
        }
        set
        {
            _wallpostConfirmation = value;
        }
    }

    // Open Graph action: the type ("unlock?newunit", "custom?level", ...) and the id of its object
    public string OpenGraphType { get; set; }
    public string OpenGraphEventUID { get; set; }
    public publishOpenGraphActivityDelegate OpenGraphCallback { get; set; }

    // achievement
    public SharedTypes.AchievementData AchievementData { get; set; }
    public SharedTypes.AchievementInfo AchievementInfo { get; set; }

    public bool isImplicit
    {
        get { return SharingType == Type.Implicit; }
    }

    public bool isExplicit
    {
        get { return SharingType == Type.Explicit; }
    }

    public bool isSharing
    {
        get { return SharingType == Type.Sharing; }
    }

    public bool isAchievement
    {
        get { return SharingType == Type.Achievement; }
    }

    /// <summary>
    /// Completes the wall post of an achievement from its data: the award image and the event key when the caller
    /// gave none, and the statistics subtypes (st2: the achievement's statistics category, or its type; st3: its id)
    /// </summary>
    public void PrepareAchievement()
    {
        if (AchievementData == null)
        {
            return;
        }

        short id = AchievementData.id;
        if (string.IsNullOrEmpty(Image))
        {
            Image = string.Format(Logic.ShowAwardTask.IMAGE_NEW_ACHIEVEMENT_FORMAT, id);
        }
        if (string.IsNullOrEmpty(EventKey))
        {
            EventKey = "achievement_" + id;
        }
        if (Properties == null)
        {
            Properties = new List<PublishProperty>();
        }
        if (StatProperties == null)
        {
            StatProperties = new List<PublishProperty>();
        }

        string category;
        if (AchievementInfo != null && !string.IsNullOrEmpty(AchievementInfo.st2))
        {
            category = AchievementInfo.st2;
        }
        else
        {
            category = (AchievementData.achievementId != null) ? AchievementData.achievementId.achievementType.ToString() : string.Empty;
        }
        _setStatProperty("st2", category);
        _setStatProperty("st3", id.ToString());
    }

    private void _setStatProperty(string name, string text)
    {
        PublishProperty property = StatProperties.Find(x => x.name == name);
        if (property == null)
        {
            StatProperties.Add(new PublishProperty(name, text));
        }
        else
        {
            property.text = text;
        }
    }
}
