// Part of the stand-in for the phone (Android + Xamarin.Forms' Android platform): the start of
// the program. It starts the real App on the stand-in phone, prints the screen once the app is
// idle and reads typed touches: `N text`, `N`, `N K`, menu, back, y, n, quit.
using System;

namespace PhoneStandIn
{
    static class Program
    {
        static int Main()
        {
            Phone phone = Phone.Start(Console.Out);
            Print(phone);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                if (line == "quit")
                    break;
                try
                {
                    phone.Input(line);
                }
                catch (Exception e)
                {
                    bool usage = e is ArgumentException || e is InvalidOperationException || e is TimeoutException;
                    Console.WriteLine("** " + (usage ? "" : "crash: " + e.GetType().Name + ": ") + e.Message);
                }
                Print(phone);
            }
            return 0;
        }

        static void Print(Phone phone)
        {
            try
            {
                if (phone.PendingAlert == null)
                    Console.Write(phone.Screen());
            }
            catch (TimeoutException e)
            {
                Console.WriteLine("** " + e.Message);
            }
        }
    }
}
