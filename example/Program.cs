/*
 * Wraps the first command-line argument as a JSON Amount and prints the transaction result.
 */
using System;
using GeIdeaIntegration;

namespace GeIdeaIntegrationExample
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine(new GeIdeaIntegrationClass().PerformTransaction("{\"Amount\":\"" + args[0] + "\"}"));
        }
    }
}
