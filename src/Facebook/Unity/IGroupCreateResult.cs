namespace Facebook.Unity
{
    /// <summary>
    /// Interface for group create result
    /// </summary>
    public interface IGroupCreateResult : IResult
    {
        /// <summary>Gets the group id of the group that was created</summary>
        string GroupId { get; }
    }
}
