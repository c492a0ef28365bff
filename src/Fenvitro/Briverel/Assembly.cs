using System.Reflection;

namespace Fenvitro.Briverel
{
    /// <summary>
    /// Facts about the program read from its assembly's attributes. It stands in Fenvitro.Briverel,
    /// not Numerics, so that the Numerics files naming System.Reflection.Assembly keep finding it.
    /// </summary>
    internal static class Assembly
    {
        /// <summary>
        /// The product name (AssemblyProductAttribute); it names the program's Run value.
        /// </summary>
        public static string getProductName()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product;
        }
    }
}
