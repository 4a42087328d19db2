namespace Facebook.Unity
{
    /// <summary>
    /// Delegate for facebook initialization.
    /// </summary>
    public delegate void InitDelegate();

    /// <summary>
    /// Delegate for hide unity event.
    /// </summary>
    public delegate void HideUnityDelegate(bool isUnityShown);

    /// <summary>
    /// Available actions for OG share.
    /// </summary>
    /// <remarks>Some of these actions still require Graph API permission for it to work.</remarks>
    /// <remarks>This enum is meant to be used with the OG Share Dialog only.</remarks>
    public enum OGActionType
    {
        /// <summary>
        /// Action verbs for the OG share dialog only. Some of them still need Graph API permission.
        /// </summary>
        SEND,
        ASKFOR,
        TURN,
    }

    /// <summary>
    /// Available modes for share.
    /// </summary>
    public enum ShareDialogMode
    {
        /// <summary>Let the sdk decided the best mode to use.</summary>
        AUTOMATIC,

        /// <summary>Use the Facebook native app to share the content.</summary>
        NATIVE,

        /// <summary>Use the web fallback dialog to share the content.</summary>
        WEB,

        /// <summary>Use the feed fallback dialog to share the content.</summary>
        FEED,
    }

    /// <summary>
    /// Http method to use.
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        /// GET reads, POST creates or updates, and DELETE removes.
        /// </summary>
        GET,
        POST,
        DELETE,
    }
}
