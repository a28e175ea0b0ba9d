/// <summary>
/// Outcome of a social network web request as DataTools checks it (CheckFBResponce and the others)
/// </summary>
public enum StatusCodeDef
{
    OK = 0,
    NOT_JSON_DATA,
    UNKNOWN_JSON,
    FBREQ_ERROR,
    FBREQ_ERROR_SERVER_PARSING,
    FBREQ_OAUTH_EXCEPTION,
    FBREQ_NOTDEFINED_EXCEPTION,
    FBREQ_MISSING_PERMISSION,
    FBREQ_MISSING_COOKIE,
}
