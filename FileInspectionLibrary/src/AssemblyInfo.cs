[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("FileInspection.Tests")]
