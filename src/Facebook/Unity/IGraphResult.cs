namespace Facebook.Unity
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface for results of graph API calls.
    /// </summary>
    public interface IGraphResult : IResult
    {
        /// <summary>Gets the result list if present</summary>
        IList<object> ResultList { get; }

        /// <summary>Gets a picture texture from a picture graph request</summary>
        UnityEngine.Texture2D Texture { get; }
    }
}
