using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MelsaFen.Tests")]
