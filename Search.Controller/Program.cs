using System;
using System.Windows;
using Search.Toolkit.Metrics;

namespace Search.Controller
{
    /// <summary>
    /// The program's start. Options: --input FILE replays a saved ink file (a name in
    /// Documents\SearchInputData, or a full path); --capture saves each recognized ink line there.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var application = new Application();
            MetricsHelper.Initialize();
            // Created once the dispatcher runs, so the search engine keeps the UI thread's context
            // and the ink replay and the search results come back to the UI thread.
            application.Startup += (sender, e) =>
            {
                var controller = new ListenerUIController();
                int inputIndex = Array.IndexOf(args, "--input");
                if (inputIndex >= 0 && inputIndex + 1 < args.Length)
                {
                    controller.InputFileName = args[inputIndex + 1];
                }
                controller.CaptureInputToFile = Array.IndexOf(args, "--capture") >= 0;
                controller.BringUIForward();
            };
            application.Run();
            MetricsHelper.Dispose();
        }
    }
}
