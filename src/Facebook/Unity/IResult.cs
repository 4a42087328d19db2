namespace Facebook.Unity
{
    using System.Collections.Generic;

    /// <summary>
    /// The constraint lets a single callback shape serve every result type.
    /// </summary>
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>
    /// Interface for Facebook API return values.
    /// </summary>
    public interface IResult
    {
        /// <summary>Gets the error if any occured</summary>
        string Error { get; }

        /// <summary>Gets the parsed results of the call to Facebook</summary>
        IDictionary<string, object> ResultDictionary { get; }

        /// <summary>Gets a value indicating whether the call was cancelled.</summary>
        bool Cancelled { get; }

        /// <summary>Gets the raw, unparsed result</summary>
        string RawResult { get; }
    }

    /// <summary>
    /// Adds the access token to the common result fields.
    /// </summary>
    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }
}
