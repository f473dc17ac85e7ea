/*
 * Declares an empty internal class with no members.
 */
namespace BririTec.COM
{
    internal class INorvovanPrompt
    {
    }
}
