// Stand-in for host tools that can't be had here: Microsoft's Visual C++ redistributable installers
// (vcredist_*.exe) and .NET's regasm.exe. The build copies it under those names; it prints the name
// it was started under and its arguments, appends that line to <name>.log beside itself, and exits 0.
using System;
using System.IO;
using System.Reflection;

namespace Redistributable
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string exe = Assembly.GetEntryAssembly().Location;
            string line = Path.GetFileName(exe) + " " + string.Join(" ", args);
            Console.WriteLine(line);
            File.AppendAllText(Path.ChangeExtension(exe, ".log"), line + Environment.NewLine);
        }
    }
}
