using System;
using System.Reflection;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Facts about the running program.
    /// </summary>
    public static class MyApp
    {
        /// <summary>
        /// The product named by the program's assembly (AssemblyProduct, else its name).
        /// </summary>
        public static string ProductName
        {
            get
            {
                Assembly asm = Assembly.GetEntryAssembly() ?? typeof(MyApp).Assembly;
                AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyProductAttribute));
                if (product != null && !string.IsNullOrEmpty(product.Product))
                    return product.Product;
                return asm.GetName().Name;
            }
        }
    }
}
