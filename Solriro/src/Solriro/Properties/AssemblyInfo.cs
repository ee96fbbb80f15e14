using System.Runtime.CompilerServices;

// The protocol commands are internal; the tests drive them the way ConetManager does.
[assembly: InternalsVisibleTo("Tests")]
