// Starts the AI provider stand-in (AiProviderStandIn.cs) on the port given as the only argument,
// and runs until it is ended (Ctrl+C).
using System;
using System.Threading;

namespace AiProviderStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (new AiProviderStandInServer(int.Parse(args[0])))
            {
                Console.WriteLine("AI provider stand-in on http://127.0.0.1:" + args[0] + "/ until Ctrl+C");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
