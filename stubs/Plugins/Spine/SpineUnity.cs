// Stand-in for the Spine runtime for Unity (the skeleton renderer): only its namespace, which
// Login.cs names in a using.
namespace Spine.Unity
{
}
