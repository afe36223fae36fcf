// Stand-in for the GenericSetup framework's program and its Sciter window: page events are read
// as text lines from standard input and the pages' answers are written to standard output.
using System;
using System.Collections.Generic;
using GenericSetup.EventHandlers;
using H2OSciter;

namespace GenericSetup
{
    /// <summary>
    /// The setup program that shows the wizard's pages and hands their events to the handlers.
    /// </summary>
    public interface IProgram
    {
        void Run(string[] args, Dictionary<string, IBaseEventHandler> eventHandlers);
    }

    /// <summary>
    /// Reads one page event a line, "&lt;handler key&gt; &lt;ACTION&gt; [view state JSON]", until
    /// the wizard is closed or the input ends, then writes the runtime install command line.
    /// </summary>
    public class Program : IProgram
    {
        public void Run(string[] args, Dictionary<string, IBaseEventHandler> eventHandlers)
        {
            CustomSciterHost.IsClosed = false;
            // The page's script callback: each answer goes to the page, here one output line.
            var asyncSenderCallback = new SciterValue(answer => Console.WriteLine(answer));
            string line;
            while (!CustomSciterHost.IsClosed && (line = Console.In.ReadLine()) != null)
            {
                try
                {
                    var parts = line.Split(new[] { ' ' }, 3);
                    var senderArgs = new SenderArgs() { Action = parts[1] };
                    eventHandlers[parts[0]].Run(senderArgs, parts.Length > 2 ? parts[2] : null, asyncSenderCallback);
                    CustomSciterHost.RunPosted();
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            Console.WriteLine("RuntimeInstallCommandLine: " + CarrierService.RuntimeInstallCommandLine);
        }
    }
}
