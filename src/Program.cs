/*
 * Runs one command chosen from the arguments: -register name, -auth name challenge, or -get name,
 * with the option matched case-insensitively. Each command prints its JSON result and ends the
 * process itself, and Console.ReadKey holds the main thread until then.
 */
using System;
using CytaFen.Properties;

namespace CytaFen
{
    class Program
    {
        static void Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (String.Compare(args[i], "-register", true) == 0)
                {
                    // When the option's value is missing, the loop stops and Main returns without
                    // printing anything.
                    if (i + 1 >= args.Length)
                        break;
                    Account.Register(args[i + 1]);
                    Console.ReadKey();
                    return;
                }
                else if (String.Compare(args[i], "-auth", true) == 0)
                {
                    if (i + 2 >= args.Length)
                        break;
                    Account.Auth(args[i + 1], args[i + 2]);
                    Console.ReadKey();
                }
                if (String.Compare(args[i], "-get", true) == 0)
                {
                    if (i + 1 >= args.Length)
                        break;
					Account.GetKey(args[i + 1]);
                    Console.ReadKey();
                    return;
                }
            }
        }
    }
}
