using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.DeviceManagement;

namespace MobileTrans.Tests
{
	public class ConnectTests
	{
		/// <summary>
		/// Fails the test unless loading finishes successfully. It then returns the list's Count,
		/// or -1 when the list is not an ICollection. Callers that only need the load to finish
		/// ignore the result.
		/// </summary>
		static int Load(IMobileReadSync list)
		{
			Assert.True(list.Load(null, null).WaitDone(), "loading failed");
			var collection = list as System.Collections.ICollection;
			return collection == null ? -1 : collection.Count;
		}

		[Fact]
		public void PluggedPhoneConnectsAndItsInfoAndCountsComeBack()
		{
			using (var phone = new StandInPhone("alice"))
			{
				IMobileDevice device = phone.Connect();
				Assert.True(device.IsOnline);
				Assert.Equal(A.DevicePlatform.Android, device.DeviceInfo.OSPlatform);
				Assert.True(device.DeviceInfo.Load(null, null).WaitDone());
				Assert.EndsWith("A1", device.DeviceInfo.DisplayName);
				// The expected numbers are the contacts, SMS threads and photos the alice phone is
				// meant to hold.
				Assert.Equal(7, Load(device.ContactManager.Contacts));
				Assert.Equal(2, Load(device.SmsManager.Threads));
				Load(device.PhotoManager);
				Assert.Equal(3, device.PhotoManager.PhotoCount);
			}
		}

		[Fact]
		public void ConnectCancelledAsItBeginsLeavesThePhoneFreeToConnectAgain()
		{
			using (var phone = new StandInPhone("bob"))
			{
				// Plug, unlike Connect, leaves the device unconnected, so the test calls Connect
				// itself with the cancelling handler attached.
				IMobileDevice device = phone.Plug();
				EventHandler cancel = (s, e) => device.CancelConnect();
				device.BeginConnected += cancel;
				Assert.False(device.Connect());
				// The handler must be removed before the second Connect, otherwise it would cancel
				// that attempt too.
				device.BeginConnected -= cancel;
				Assert.Equal(DeviceConnectionStatus.Offline, device.Status);
				Assert.True(device.Connect(), "the phone did not connect on the next try");
			}
		}

		[Fact]
		public void ClearAllEmptiesTheListsOfWhatWasCleared()
		{
			using (var phone = new StandInPhone("alice"))
			{
				IMobileDevice device = phone.Connect();
				// Loading first proves there is something to clear, so the zero count afterwards
				// shows that ClearAll did the work.
				Assert.True(Load(device.SmsManager.AllSms) > 0);
				Assert.True(device.SmsManager.ClearAll(null, null).WaitDone());
				Assert.Equal(0, device.SmsManager.SMSCount);
				Load(device.VideoManager);
				Assert.True(device.VideoManager.Folders.Count > 0);
				Assert.True(device.VideoManager.ClearAll(null, null).WaitDone());
				Assert.Equal(0, device.VideoManager.Folders.Count);
			}
		}

		[Fact]
		public void FoldersAreRenamedAndRemovedOnThePhone()
		{
			using (var phone = new StandInPhone("bob"))
			{
				IMobileDevice device = phone.Connect();
				Load(device.PhotoManager);
				// Single fails the test unless exactly one folder is titled Holiday.
				var holiday = device.PhotoManager.Folders.Cast<ZALRELIN.Device.Android.PhotoFolder>().Single(f => f.Title == "Holiday");
				holiday.BeginEdit();
				holiday.Title = "Trip";
				holiday.EndEdit();
				Assert.True(holiday.Save(null, null).WaitDone());
				Assert.True(File.Exists(Path.Combine(phone.Folder, "sdcard", "Pictures", "Trip", "beach.png")));
				Assert.False(Directory.Exists(Path.Combine(phone.Folder, "sdcard", "Pictures", "Holiday")));
				Load(device.VideoManager);
				var movies = device.VideoManager.Folders.Cast<ZALRELIN.Device.Android.VideoFolder>().Single(f => f.Title == "Movies");
				movies.Delete();
				// The directory's absence is checked only after the Save that follows Delete has
				// completed.
				Assert.True(movies.Save(null, null).WaitDone());
				Assert.False(Directory.Exists(Path.Combine(phone.Folder, "sdcard", "Movies")));
			}
		}

		[Fact]
		public void DefaultSmsAppIsRestoredWhenTurnedOff()
		{
			using (var phone = new StandInPhone("bob"))
			{
				var apps = (ZALRELIN.Device.Android.IDefaultSMSAppManager)phone.Connect().SmsManager;
				Assert.Equal("com.android.mms", apps.DefaultSmsApp);
				apps.IsDefaultSmsApp = true;
				Assert.True(apps.IsDefaultSmsApp);
				apps.IsDefaultSmsApp = false;
				// Taking the default SMS role and turning it off again must hand the role back to
				// the app that held it before.
				Assert.Equal("com.android.mms", apps.DefaultSmsApp);
			}
		}

		[Fact]
		public void UnpluggedPhoneIsReportedRemoved()
		{
			using (var phone = new StandInPhone("bob"))
			{
				IMobileDevice device = phone.Connect();
				var disconnected = new ManualResetEvent(false);
				device.DisConnected += (s, e) => disconnected.Set();
				phone.Unplug();
				// The disconnect is reported asynchronously, so the test waits up to 30 seconds
				// for it.
				Assert.True(disconnected.WaitOne(30000), "the device did not see the phone go");
				IMobileDevice removed = null;
				MobileDeviceEventHandler handler = d => removed = d;
				DeviceManager.DeviceRemoved += handler;
				// A new arrival report for the same serial, with the vendor and product ids
				// USBNotifier reports, is expected to raise DeviceRemoved for the old disconnected
				// object and drop it from Devices.
				DeviceManager.OnDeviceArrival(phone.Serial, "null", 0x18d1, 0x4ee7, phone.Serial, false);
				DeviceManager.DeviceRemoved -= handler;
				Assert.Same(device, removed);
				Assert.DoesNotContain(device, DeviceManager.Devices);
			}
		}
	}
}
