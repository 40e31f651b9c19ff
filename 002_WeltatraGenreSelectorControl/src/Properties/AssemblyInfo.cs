using System.Runtime.CompilerServices;

// Directory.Build.props turns GenerateAssemblyInfo off, so an <InternalsVisibleTo> item would not be emitted.
[assembly: InternalsVisibleTo("Tests")]
