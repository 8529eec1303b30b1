// Stand-in for the loader (Alien Loader.exe) that the updater starts: it only notes, in loader.log beside
// itself, that it was started.
using System;
using System.IO;

namespace AlienLoader
{
    static class Program
    {
        static void Main()
        {
            string line = DateTime.Now.ToString("s") + " Alien Loader started";
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "loader.log"), line + Environment.NewLine);
            Console.WriteLine(line);
        }
    }
}
