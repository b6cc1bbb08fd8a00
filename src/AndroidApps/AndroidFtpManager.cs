/*
 * Starts, stops and queries an FTP service on an Android device through session requests. Start
 * sends the command and data ports. When the reply succeeds and the device is on USB,
 * OnStartResponse forwards both ports through AdbHelper, reading them from the FTPQuery passed as
 * user state. IsStarted blocks on a get query each time it is read.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace AndroidApps
{
	internal class AndroidFtpManager : IFtpManager
	{
		private AndroidDevice device;

		public bool IsStarted
		{
			get
			{
				// Stays false unless a successful response arrives within the 5000 wait with a
				// non-zero enabled value. The wait result itself is not used.
				bool enabled = false;
				IQResponseEventHandler iqHandler = delegate(object sender, IQResponseEventArgs arg)
				{
					if (arg.State == IQResponseType.response)
					{
						FTPResponse response = arg.GetResponse<FTPResponse>();
						enabled = (response.ftp.enabled != 0);
					}
				};
				IAsyncTask asyncTask = this.device.Session.SendIQPacket(new IQPacket(IQPacketType.@get, new IQQuery("ftp")), iqHandler, null);
				bool b = asyncTask.WaitDone(5000);
				return enabled;
			}
		}

		public AndroidFtpManager(AndroidDevice device)
		{
			this.device = device;
		}

		public IAsyncTask Start(int cmdPort, int dataPort, SyncCompletedHandler completed)
		{
			FTPQuery fTPQuery = new FTPQuery(cmdPort, dataPort);
			// The query is passed as user state so that OnStartResponse reads back the same ports.
			return this.device.Session.SendIQPacket(new IQPacket(IQPacketType.set, fTPQuery), new IQResponseEventHandler(this.OnStartResponse), completed, fTPQuery);
		}

		private void OnStartResponse(object sender, IQResponseEventArgs args)
		{
			if (args.State == IQResponseType.response)
			{
				FTPQuery fTPQuery = (FTPQuery)args.UserState;
				// Ports are forwarded only for USB connections, and the results of Forward are not
				// used.
				if (this.device.ConnectionMode == DeviceConnectionMode.USB)
				{
					bool b = AdbHelper.Forward(this.device, fTPQuery.item.cmdport, this.device.DeviceInfo.PSN);
					bool b2 = AdbHelper.Forward(this.device, fTPQuery.item.dataport, this.device.DeviceInfo.PSN);
				}
			}
		}

		public IAsyncTask Stop(SyncCompletedHandler completed)
		{
			FTPStopQuery fTPStopQuery = new FTPStopQuery();
			return this.device.Session.SendIQPacket(new IQPacket(IQPacketType.set, fTPStopQuery), completed, null);
		}
	}
}
