namespace Facebook.Unity
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface for results of the app links API call.
    /// </summary>
    public interface IAppLinkResult : IResult
    {
        string Url { get; }

        string TargetUrl { get; }

        string Ref { get; }

        /// <summary>
        /// Extra key-value data carried by the app link.
        /// </summary>
        IDictionary<string, object> Extras { get; }
    }
}
