namespace Facebook.Unity
{
    /// <summary>
    /// Interface for result of calls to share dialogs/api.
    /// </summary>
    public interface IShareResult : IResult
    {
        /// <summary>
        /// Id of the post that the share created.
        /// </summary>
        string PostId { get; }
    }
}
