/*
 * Hands one SmartService instance to ServiceBase.Run, which blocks until the service stops.
 */
using System.ServiceProcess;
namespace SmartService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new SmartService() });
        }
    }
}
