// Subscribes to the GAP events through the library's event provider, has the stand-in server find
// the devices named on the command line, and prints what the handlers receive.
namespace BTSTACKSERVERLib.Example
{
    using System;
    using BtStackServerStub;

    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project BTSTACKSERVERLib/example -- <device name> [<device name> ...]");
                return 1;
            }

            ConnectionPointContainer server = new ConnectionPointContainer();
            _IBTGAPEvents_Event gapEvents = server.GetEvents<_IBTGAPEvents_Event>();
            gapEvents.add_DeviceFound((objQual, objProperties, objServices, eventCode) => Console.WriteLine("Device found: {0}", objQual));
            gapEvents.add_InquiryComplete((resultCode, quantityFoundSoFar) => Console.WriteLine("Inquiry complete: {0} device(s) found", quantityFoundSoFar));

            foreach (string name in args)
            {
                server.Raise<_IBTGAPEvents>(sink => sink.DeviceFound(name, null, null, 0));
            }
            server.Raise<_IBTGAPEvents>(sink => sink.InquiryComplete(0, (short) args.Length));

            // Disposing unadvises the sinks; removing the last handler would release a real COM object.
            ((IDisposable) gapEvents).Dispose();
            return 0;
        }
    }
}
