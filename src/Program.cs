using System.ServiceProcess;

namespace VeldeTec
{
    static class Program
    {
        // mono-service (or the Windows service manager) hosts the service and calls OnStart, OnPause, OnContinue and OnStop.
        static void Main()
        {
            ServiceBase.Run(new VeldeTec());
        }
    }
}
