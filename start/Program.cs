using System;

namespace Start
{
    /// <summary>
    /// The start: boots the host, then runs one typed action a line from standard input.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var host = new Host(Settings.FromEnvironment());
            host.Boot();
            string line;
            while (!host.QuitRequested && (line = Console.ReadLine()) != null)
            {
                host.Execute(line);
            }

            host.Stop();
        }
    }
}
