[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("QECommon.Tests")]
