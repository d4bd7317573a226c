/*
 * Starts the connector either as a console process or as a Windows service. When the first
 * argument equals "console", ignoring case, it runs a ServiceRunner directly and waits for ENTER
 * before stopping it; if Start throws, Stop is called and the process waits for ENTER, then exits.
 * Any other invocation sets the working directory to the executable's folder and passes a
 * SpeechLiveService to ServiceBase.Run.
 */
using System;
using System.IO;
using System.ServiceProcess;

namespace SpeechService.SpeechLiveServiceConnector
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            Zentevik.GALNENIA.SpeechExec.Trace.Log("Starting SpeechService.SpeechLiveServiceConnector");

            if (args.Length >= 1 && String.Compare(args[0], "console", true) == 0)
            {
                Console.WriteLine("Zentevik SpeechExec Enterprise SpeechLive Service");
                Console.WriteLine(" starting");
                Zentevik.GALNENIA.SpeechExec.Trace.Log("Creating ServiceRunner main instance");
                ServiceRunner runner = new ServiceRunner();

                bool started = false;

                try
                {
                    runner.Start();
                    started = true;
                }
                catch
                {
                    Console.WriteLine("Couldn't start queue processors, service is not started.");
                    runner.Stop();                   

                    Console.WriteLine("press ENTER to exit");
                    Console.ReadLine();
                }

                if(started)
                {
                    Console.WriteLine(" started");
                    Console.WriteLine("press ENTER to exit");
                    Console.ReadLine();
                    Console.WriteLine(" stopping");
                    runner.Stop();
                    Console.WriteLine(" stopped");
                }                
            }
            else
            {
                // Windows services start with the system folder as working directory, so this
                // makes relative paths resolve against the assembly's own folder.
                Environment.CurrentDirectory = Path.GetDirectoryName(typeof(Program).Assembly.Location);

                ServiceBase.Run(new SpeechLiveService());
            }

        }
    }
   
}
