/*
 * Supplies the attribute type the C# compiler applies to extension methods.
 */
namespace System.Runtime.CompilerServices
{
    public class ExtensionAttribute : Attribute
    {
        public ExtensionAttribute()
        { }
    }
}
