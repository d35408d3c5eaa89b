using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("3.25.0.0")]
[assembly: AssemblyFileVersion("3.25.0.0")]
[assembly: InternalsVisibleTo("MelsaFen.Tests")]
