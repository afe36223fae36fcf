/*
 * Starts the setup program: Main registers both page handlers under their class names and passes
 * them, with the command-line arguments, to a GenericSetup.Program.
 */
using System;
using System.Collections.Generic;
using GenericSetup;
using GenericSetup.EventHandlers;
using BT002.EventHandlers;

namespace BT002
{
    static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var eventHandlers = new Dictionary<string, IBaseEventHandler>
            {
                { "SettingEventHandler1", new SettingEventHandler1() },
                { "SettingEventHandler2", new SettingEventHandler2() },
            };
            _program.Run(args, eventHandlers);
        }

        /// <summary>
        /// The static initializer runs before Main, so _program is already set when Main calls Run.
        /// </summary>
        private static IProgram _program = new GenericSetup.Program();
    }
}
