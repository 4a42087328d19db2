/*
 * Extends IResult with a callback id, visible only inside its assembly.
 */
namespace Facebook.Unity
{
    internal interface IInternalResult : IResult
    {
        string CallbackId { get; }
    }
}
