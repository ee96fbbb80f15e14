using System.Reflection;

// The version information dialog and saved project files read these from the program's file version.
[assembly: AssemblyProduct("HL-G2 Configuration Tool")]
[assembly: AssemblyCopyright("Copyright © Lorvolin Industry")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
