/*
 * Supplies the marker type the compiler needs for records and init-only properties on .NET
 * Standard 2.0.
 */
namespace System.Runtime.CompilerServices
{
    public class IsExternalInit
    {
    }
}
