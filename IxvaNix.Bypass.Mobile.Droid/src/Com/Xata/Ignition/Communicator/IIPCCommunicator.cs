/*
 * Binder interface with one call that sends a string command and returns a string reply.
 */
using Android.OS;

namespace Com.Xata.Ignition.Communicator
{
    public interface IIPCCommunicator : IInterface
    {
        string SendCommandToServer(string paramString);
    }
}
