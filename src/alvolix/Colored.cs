/*
 * Writes one line to the console in red, blue or green, then resets the colour so later output
 * uses the default again.
 */
using System;

namespace alvolix
{
    internal class Colored
    {
        public static void WriteConsole(string message, string color)
        {
            // Only the exact lowercase names match; any other string, including null or "Red",
            // matches no case and nothing is printed.
            switch (color)
            {
                case "red":
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine(message);
                    Console.ResetColor();
                    break;
                case "blue":
                    Console.ForegroundColor = ConsoleColor.Blue;
                    Console.WriteLine(message);
                    Console.ResetColor();
                    break;
                case "green":
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine(message);
                    Console.ResetColor();
                    break;
            }
        }
    }
}
