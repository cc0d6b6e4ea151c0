// Stand-in for the launcher program that a real launcher-bundle.zip holds: it only writes each
// argument it was started with, one per line, to launched-args.txt in its working directory.
using System.IO;

internal static class Launcher
{
    private static void Main(string[] args)
    {
        File.WriteAllLines("launched-args.txt", args);
    }
}
