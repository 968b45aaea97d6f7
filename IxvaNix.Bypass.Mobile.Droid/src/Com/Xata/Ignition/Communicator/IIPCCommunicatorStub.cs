/*
 * Implements both sides of one binder call, SendCommandToServer, which sends one string to another
 * process and gets one string back. A service subclasses the stub and implements
 * SendCommandToServer, and OnTransact unpacks incoming parcels and calls it. A client turns the
 * IBinder it receives into an IIPCCommunicator with AsInterface. In the same process that gives
 * the local object; otherwise it gives a Proxy that writes the parcels. Both sides must write and
 * read the descriptor token, the argument and the reply in the same order.
 */
using Android.OS;
using Java.Interop;

namespace Com.Xata.Ignition.Communicator
{
    public abstract class IIPCCommunicatorStub : Android.OS.Binder, Android.OS.IInterface, Android.Runtime.IJavaObject, System.IDisposable, IIPCCommunicator
    {
        /// <summary>
        /// Interface token that Proxy writes first and OnTransact checks; both sides must use the
        /// identical string or EnforceInterface rejects the call.
        /// </summary>
        const string descriptor = "com.xata.ignition.communicator.IIPCCommunicator";
        /// <summary>
        /// Transaction code shared by Proxy and OnTransact to select SendCommandToServer.
        /// </summary>
        internal const int TransactionSendCommandToServer = 1;

        // abstract method
        public abstract string SendCommandToServer(string paramString);

        // constructor to be called by the inheritance from client side
        public IIPCCommunicatorStub()
        {
            // Registering this object under the descriptor lets QueryLocalInterface in AsInterface
            // return it directly to callers in the same process.
            this.AttachInterface(this, descriptor);
        }

        // exposes method to cast IBinder to local class
        public static IIPCCommunicator AsInterface(IBinder obj)
        {
            if (obj == null)
            {
                return null;
            }
            var i = obj.QueryLocalInterface(descriptor);
            if (i != null && (i is Com.Xata.Ignition.Communicator.IIPCCommunicator))
            {
                return (Com.Xata.Ignition.Communicator.IIPCCommunicator) i;
            }
            // Any binder without a matching local interface, such as one from another process, is
            // wrapped so that calls go through Transact.
            return new IIPCCommunicatorStub.Proxy(obj);
        }

        public IBinder AsBinder()
        {
            return this;
        }

        // handles cross process calls
        protected override bool OnTransact(int code, Parcel data, Parcel reply, int flags)
        {
            switch (code)
            {
                case TransactionSendCommandToServer:
                {
                    // Checks the token written by WriteInterfaceToken before any argument is read.
                    data.EnforceInterface(descriptor);
                    string paramString = null;
                    paramString = data.ReadString();
                    string _result = this.SendCommandToServer(paramString);
                    // The no-exception header must come before the result because Proxy calls
                    // ReadException before ReadString.
                    reply.WriteNoException();
                    reply.WriteString(_result);
                    return true;
                }
                case Android.OS.BinderConsts.InterfaceTransaction:
                {
                    reply.WriteString(descriptor);
                    return true;
                }
            }
            return base.OnTransact(code, data, reply, flags);
        }

        // wrapper that encapsulates processing required during client calls
        public class Proxy : Java.Lang.Object, Com.Xata.Ignition.Communicator.IIPCCommunicator
        {
            Android.OS.IBinder remote;

            public Proxy(Android.OS.IBinder remote)
            {
                this.remote = remote;
            }

            public Android.OS.IBinder AsBinder()
            {
                return this.remote;
            }

            public string GetInterfaceDescriptor()
            {
                return Com.Xata.Ignition.Communicator.IIPCCommunicatorStub.descriptor;
            }

            public string SendCommandToServer(string paramString)
            {
                Android.OS.Parcel _data = Android.OS.Parcel.Obtain();
                Android.OS.Parcel _reply = Android.OS.Parcel.Obtain();
                string _result;
                try
                {
                    _data.WriteInterfaceToken(Com.Xata.Ignition.Communicator.IIPCCommunicatorStub.descriptor);
                    _data.WriteString(paramString);
                    // Flags 0 makes this a two-way call that blocks until the other side has
                    // filled the reply.
                    this.remote.Transact(Com.Xata.Ignition.Communicator.IIPCCommunicatorStub.TransactionSendCommandToServer, _data, _reply, 0);
                    _reply.ReadException();
                    _result = _reply.ReadString();
                }
                finally
                {
                    // Both parcels come from the pool via Obtain and are returned here even when
                    // Transact or ReadException throws.
                    _reply.Recycle();
                    _data.Recycle();
                }
                return _result;
            }

        }

    }
}
