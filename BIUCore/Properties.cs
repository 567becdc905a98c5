using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("BIUCore.Tests")]
