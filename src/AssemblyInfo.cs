using System.Runtime.CompilerServices;

// The csproj's InternalsVisibleTo item is not emitted while GenerateAssemblyInfo is off, and the
// device library's classes are internal.
[assembly: InternalsVisibleTo("MobileTrans.Tests")]
