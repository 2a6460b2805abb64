/*
 * Keeps one running instance. The first process takes a named mutex and serves RemoteCall over an
 * IPC channel; any later process hands its arguments to that instance and shuts down.
 */
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;

namespace PictureSetViewLite
{
	public partial class App : Application
	{
		public const string APPL_NAME = "PictureSetViewLite";
		static public MainWindow mainView = null;
		public static string[] args = new string[] { };
		private Mutex mutex = new Mutex(false, APPL_NAME);

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// The zero timeout makes a second launch fail at once instead of waiting, and only the
			// process that holds the mutex keeps e.Args.
			if (mutex.WaitOne(0, false))
			{
				IpcServerChannel isc = new IpcServerChannel(APPL_NAME);
				ChannelServices.RegisterChannel(isc, true);
				RemotingConfiguration.RegisterWellKnownServiceType(
					typeof(RemoteCall), "RemoteCall", WellKnownObjectMode.Singleton);
				args = e.Args;
			}
			else
			{
				ChannelServices.RegisterChannel(new IpcClientChannel(), true);
				RemotingConfiguration.RegisterWellKnownClientType(
					typeof(RemoteCall), "ipc://" + APPL_NAME + "/RemoteCall");
				// After the client type is registered, new RemoteCall() yields a proxy to the
				// first instance's singleton, so Apply runs there.
				RemoteCall rc = new RemoteCall();
				rc.Apply(e.Args);
				Shutdown();
			}
		}
	}
}
