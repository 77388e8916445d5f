/*
 * Declares an empty class with no members.
 */
namespace MelleVel.Common
{
    public class Delegates
    {
    }
}
