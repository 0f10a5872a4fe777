// Stand-in for the platform start-up (Forms.Init and the phone's activity): runs an Application on the console,
// or, for tests, on a main loop of its own that they drive through a Screen.
using System;
using System.Threading;

namespace Xamarin.Forms.Platform
{
    public static class ConsolePlatform
    {
        static Screen s_console;

        /// <summary>Makes the calling thread the app's main thread; call before creating the Application.</summary>
        public static void Init()
        {
            s_console = new Screen(new MainLoop(), true);
            s_console.Loop.Bind();
        }

        /// <summary>Starts the app, prints its pages and reads commands from standard input until quit.</summary>
        public static void Run(Application app)
        {
            if (s_console == null) Init();
            var screen = s_console;
            screen.App = app;
            screen.Loop.Post(_ => app.SendStart(), null);
            // work done off the main thread (background loads) shows at the next tick
            var tick = new Timer(_ => screen.Loop.Post(__ => { }, null), null, 500, 500);
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    var command = line;
                    if (command.Trim().Length > 0)
                        screen.Loop.Post(_ =>
                        {
                            try { screen.Render(); screen.Execute(command); }
                            catch (Exception e) { Console.WriteLine("? " + e.Message.Split('\n')[0]); }
                        }, null);
                }
                screen.Loop.Stop();
            }) { IsBackground = true, Name = "stdin" }.Start();
            screen.Loop.Run();
            tick.Dispose();
        }

        /// <summary>Creates the app on a new main loop and starts it; the Screen drives it as a person would.</summary>
        public static Screen Start(Func<Application> create)
        {
            var screen = new Screen(new MainLoop(), false);
            new Thread(screen.Loop.Run) { IsBackground = true, Name = "main" }.Start();
            screen.Act(() =>
            {
                screen.App = create();
                screen.App.SendStart();
            });
            return screen;
        }
    }
}
