/*
 * Parses the options over defaults (folder "save", 1080x1920, seed 0), starts the game through
 * Host.Start and prints the first screen. It then reads standard input a line at a time, hands
 * each command to Host.Command and prints Host.ScreenText after it. A bad option exits with code 2
 * before the game starts, and a failed command prints its error while the loop goes on.
 */
using System;
using UnityEngine;

/// <summary>
/// Console player of the game: dotnet run --project example -- [--data DIR] [--screen WxH] [--seed N].
/// Reads commands from standard input, one a line, and prints the screen after each.
/// </summary>
public static class Program
{
    const string Usage = "usage: dotnet run --project example -- [--data DIR] [--screen WxH] [--seed N]\n"
        + "commands: button NAME | tap OBJECT | drag OBJECT TARGET | back | wait SECONDS | pause | resume | quit";

    public static int Main(string[] args)
    {
        string data = "save";
        int width = 1080;
        int height = 1920;
        int seed = 0;

        try
        {
            for (int i = 0; i < args.Length; i++)
            {
                // value is null when the option is the last argument; each option consumes it with
                // i++, and "--seed" alone reaches int.Parse("") and a FormatException.
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--data":
                        data = value ?? throw new FormatException("--data needs a folder");
                        i++;
                        break;
                    case "--screen":
                        // "1080x1920" gives two parts; a missing value becomes "" and one part, so
                        // it is rejected.
                        string[] size = (value ?? "").Split('x');
                        if (size.Length != 2)
                        {
                            throw new FormatException("--screen needs WxH, e.g. 1080x1920");
                        }
                        width = int.Parse(size[0]);
                        height = int.Parse(size[1]);
                        i++;
                        break;
                    case "--seed":
                        seed = int.Parse(value ?? "");
                        i++;
                        break;
                    default:
                        throw new FormatException("unknown option " + args[i]);
                }
            }
        }
        catch (FormatException e)
        {
            Console.Error.WriteLine(e.Message);
            Console.Error.WriteLine(Usage);
            return 2;
        }

        Host.Start(data, width, height, seed);
        Console.Write(Host.ScreenText());

        string line;
        // The hasQuit check stops reading right after a "quit" command, leaving any later lines
        // unread.
        while (!Application.hasQuit && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped with no echo and no screen.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }

            Console.WriteLine("> " + line);
            try
            {
                Host.Command(line);
            }
            catch (ArgumentException e)
            {
                // The screen is not printed after an error, since the command changed nothing or
                // only part of it.
                Console.WriteLine("error: " + e.Message);
                continue;
            }
            Console.Write(Host.ScreenText());
        }

        // End of input closes the app.
        if (!Application.hasQuit)
        {
            Host.Quit();
        }
        return 0;
    }
}
