namespace Facebook.Unity
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface for app requests result
    /// </summary>
    public interface IAppRequestResult : IResult
    {
        /// <summary>Gets the request id of the app request</summary>
        string RequestID { get; }

        /// <summary>Gets the users the request was sent to</summary>
        IEnumerable<string> To { get; }
    }
}
