// The start: loads a scene (default Title) and plays it on typed commands, one a line (see README).
using System;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Host.Start(args.Length > 0 ? args[0] : "Title");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                Host.Do(line);
        }
    }
}
