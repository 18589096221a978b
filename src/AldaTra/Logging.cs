using System;

namespace AldaTra
{
    class Logging
    {
        private static readonly object consoleLock = new object();

        public static void WriteLog(int level, string text, string type)
        {
            // Lower levels are more important; e.g. with logLevel 1, errors (level 1) are written
            // but level-2 info is dropped.
            if (level > Settings.logLevel)
            {
                return;
            }

            // Colour, write and reset stay under one lock so lines from concurrent timer threads
            // don't pick up each other's colour.
            lock (consoleLock)
            {
                switch (type)
                {
                    case "success": Console.ForegroundColor = ConsoleColor.Green; break;
                    case "warning": Console.ForegroundColor = ConsoleColor.Yellow; break;
                    case "error": Console.ForegroundColor = ConsoleColor.Red; break;
                    default: Console.ForegroundColor = ConsoleColor.Gray; break;
                }
                Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text);
                Console.ResetColor();
            }
        }
    }
}
