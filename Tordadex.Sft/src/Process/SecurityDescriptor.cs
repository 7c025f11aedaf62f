/*
 * Declares an empty class with no fields, properties or methods.
 */
namespace Tordadex.Sft.Process
{
    public class SecurityDescriptor
    {
    }
}
