/*
 * Attribute taking one string argument, which its constructor ignores.
 */
using System;

namespace AndroidApps
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
