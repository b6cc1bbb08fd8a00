/*
 * Checks parts of the Android library against fixed expectations. Packets and response elements
 * are written or read in the daemon's XML form and compared as text or field by field. A transfer
 * item whose work throws, and an IQ request cancelled after sending, are each checked for how they
 * complete. The shipped settings file is read from a temporary copy and written back. adb is
 * replaced by a shell script whose device listing is parsed. The adb test swaps the program-wide
 * configuration and puts it back in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Serialization;

namespace MobileTrans.Tests
{
    // The daemon's wire form, as the packets are written to and read from the phone.
    public class WireFormTests
    {
        /// <summary>
        /// Each element comes from its own new document, so a packet saved into it is the element's
        /// only content and OuterXml can be compared whole.
        /// </summary>
        static XmlElement Element(string name)
        {
            return new XmlDocument().CreateElement(name);
        }

        [Fact]
        public void QueriesAreWrittenInTheDaemonsForm()
        {
            var sms = new SmsResponse.SmsNode { id = 7, state = DataUpdateState.Add, number = "5551234", content = "Hi", time = 1500000000000, type = PacketSmsSendState.Sent };
            var iq = Element("iq");
            var packet = new IQPacket(IQPacketType.set, new SmsUpdateQuery(MediaAction.add, sms)) { Id = "PC1" };
            packet.Save(iq);
            // contactid is written as 0 although the test never sets it, and the child order is
            // fixed, so any change to member order or to default values breaks this comparison.
            Assert.Equal("<iq id=\"PC1\" type=\"set\"><query ns=\"sms\"><action>add</action><sms id=\"7\" state=\"Add\">"
                + "<number>5551234</number><contactid>0</contactid><time>1500000000000</time><content>Hi</content><type>Sent</type></sms></query></iq>", iq.OuterXml);

            var msg = Element("msg");
            new MsgPacket(MsgPacketType.chat, new SmsMsgBody("5551234", "Hello")) { Id = "PC2" }.Save(msg);
            Assert.Equal("<msg id=\"PC2\" type=\"chat\"><body ns=\"sms\" to=\"5551234\"><sms><content>Hello</content></sms></body></msg>", msg.OuterXml);

            // The change form: changed members and the keys only.
            var old = new ContactResponse.ContactNode { id = 3, nameid = 9, name = "Ann", givenname = "Ann" };
            var now = new ContactResponse.ContactNode { id = 3, nameid = 9, name = "Ann B", givenname = "Ann",
                numbers = new[] { new ContactResponse.TextItem { id = 0, state = DataUpdateState.Add, name = "Mobile", value = "555" } } };
            var query = Element("query");
            new SimpleXmlSerializer().SerializeToNewChild(query, typeof(ContactResponse.ContactNode), now, old);
            // givenname is equal in both records and is left out, nameid is written as a key
            // though unchanged, and the new number item gets primary="0" without it being set.
            Assert.Equal("<query><contact id=\"3\"><nameid>9</nameid><name>Ann B</name>"
                + "<number><item id=\"0\" state=\"Add\" name=\"Mobile\" primary=\"0\">555</item></number></contact></query>", query.OuterXml);
        }

        [Fact]
        public void PagedResponseIsRead()
        {
            var doc = new XmlDocument();
            // The param attribute must give a total of 200 and two pages, this one the first; c8
            // is 200 in hexadecimal.
            doc.LoadXml("<iq id=\"PC4\" type=\"response\"><response ns=\"contact\" param=\"c8|0|2|64\">"
                + "<contact id=\"12\" sourceid=\"s1\"><name>Bob Stone</name><stared>1</stared>"
                + "<number><item id=\"40\" name=\"Mobile\" primary=\"1\">+1 650 555 0100</item><item id=\"41\" name=\"Work\">6505550199</item></number>"
                + "<groups><item id=\"50\">3</item></groups></contact>"
                + "<contact id=\"13\"><name>Eve</name></contact></response></iq>");
            var args = new IQResponseEventArgs(doc.DocumentElement, null);
            Assert.Equal(IQResponseType.response, args.State);
            var response = args.GetResponse<ContactResponse>();
            Assert.Equal(200, response.Total);
            Assert.Equal(2, response.PageCount);
            Assert.True(args.IsFirstPage);
            Assert.False(args.IsLastPage);
            Assert.Equal(2, response.items.Length);
            var bob = response.items[0];
            Assert.Equal(12, bob.id);
            Assert.Equal("s1", bob.sourceid);
            Assert.Equal(1, bob.stared);
            Assert.Equal(new[] { "+1 650 555 0100", "6505550199" }, bob.numbers.Select(n => n.value));
            // The second number has no primary attribute and reads as 0.
            Assert.Equal(new[] { 1, 0 }, bob.numbers.Select(n => n.primary));
            Assert.Equal(41, bob.numbers[1].id);
            // The text of a groups item, 3, is read as the group id.
            Assert.Equal(3, bob.groups.Single().groupid);
            // A contact with no number element keeps numbers as null, not an empty array.
            Assert.Null(response.items[1].numbers);

            doc.LoadXml("<iq id=\"PC5\" type=\"response\"><response ns=\"sms\"><sms id=\"8\"><number>5551234</number>"
                + "<threadid>2</threadid><time>1500000000</time><content>See you &amp; bye</content><type>InBox</type><read>1</read></sms></response></iq>");
            var sms = new IQResponseEventArgs(doc.DocumentElement, null).GetResponse<SmsResponse>().items.Single();
            Assert.Equal("5551234", sms.number);
            Assert.Equal(2, sms.threadid);
            Assert.Equal("See you & bye", sms.content);
            Assert.Equal(PacketSmsSendState.InBox, sms.type);
            Assert.Equal(1, sms.read);
            // locked is absent from the element and reads as 0.
            Assert.Equal(0, sms.locked);
        }
    }

    // The program's settings file, as shipped.
    // The requests and file items that every transfer waits on.
    public class RequestTests
    {
        /// <summary>
        /// Its work always throws, so the test sees how the channel handles a failing item.
        /// </summary>
        class ThrowingItem : ZALRELIN.Device.Android.Protocols.TransferItem
        {
            protected override void OnWork(object args) { throw new IOException("the file went away"); }
        }

        [Fact]
        public void AnItemWhoseWorkThrowsEndsFailedAndWakesItsWaiter()
        {
            var item = new ThrowingItem();
            // The handle is taken before the item starts, so the test already holds it when the
            // work fails.
            var waiter = item.AsyncWaitHandle;
            new TransferCoordinator.TransferChannel(null, "test").StartTransferItem(item);
            // A five-second bound makes a handle that is never set fail the test instead of
            // hanging it.
            Assert.True(waiter.WaitOne(5000));
            Assert.True(item.IsFailed);
        }

        [Fact]
        public void ACancelledRequestCompletesOnce()
        {
            StandInPhone.UseProgramConfig();
            int calls = 0;
            var item = new Session.SendIQPacketItem(new IQPacket(IQPacketType.set, new SmsUpdateQuery(MediaAction.add, new SmsResponse.SmsNode { id = 1 })), (s, e) => calls++, null, null);
            item.Send(new Session(), new StreamWriter(new MemoryStream()));
            item.Cancel();
            // The callback counts completions: after Send the request is pending, and Cancel must
            // complete it exactly once, neither zero times nor twice.
            Assert.Equal(1, calls);
        }
    }

    public class ConfigTests
    {
        [Fact]
        public void ShippedSettingsAreRead()
        {
            // A uniquely named copy keeps the shipped file unchanged when IsDaemonDownloadOK is
            // written, and lets tests run side by side.
            string file = Path.Combine(Path.GetTempPath(), "IniConfig-" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IniConfig.xml"), file);
            try
            {
                var config = new ZalrelinConfig(file, SwitchNames.MasterSwitch, 1125, "moblieTransferMac");
                Assert.Equal("/usr/bin/adb", config.Drivers.ADBPath);
                // A relative daemon path in the settings is resolved against the folder of the
                // settings file.
                Assert.Equal(Path.Combine(Path.GetDirectoryName(file), "daemon/MobileGo.apk"), config.Drivers.LocalDaemonPath);
                Assert.Equal(string.Empty, config.Drivers.DaemonVersionNameURL);
                Assert.False(config.Logger.AdbLog);
                Assert.False(string.IsNullOrEmpty(config.Converter.OutputDir));
                Assert.False(config.Drivers.IsDaemonDownloadOK);
                config.Drivers.IsDaemonDownloadOK = true;
                // A second config read from the same file sees true, so setting the property
                // writes it to the file.
                Assert.True(new ZalrelinConfig(file, SwitchNames.MasterSwitch, 1125, "moblieTransferMac").Drivers.IsDaemonDownloadOK);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }

    // adb is run as a program and its listing read; here a script prints the listing.
    public class AdbTests
    {
        [Fact]
        public void DevicesListingIsRead()
        {
            string dir = Path.Combine(Path.GetTempPath(), "adbtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string adb = Path.Combine(dir, "fakeadb");
            // The script prints a header, three devices in the states device, offline and
            // unauthorized, and a blank line.
            File.WriteAllText(adb, "#!/bin/sh\nprintf 'List of devices attached\\nemulator-5554\\tdevice\\n0123456789ABCDEF\\toffline\\nR58M12345\\tunauthorized\\n\\n'\n");
            // ADBPath is relative, so the script is found next to this settings file.
            File.WriteAllText(Path.Combine(dir, "IniConfig.xml"), "<IniConfig><Drivers><ADBPath>fakeadb</ADBPath></Drivers></IniConfig>");
            // The script must be executable for adb to be run as a program; chmod needs a
            // Unix-like system.
            System.Diagnostics.Process.Start("chmod", "+x " + adb).WaitForExit();
            // AppConfig is program-wide, so it is kept here and put back in the finally block.
            var saved = ZalrelinConfig.AppConfig;
            try
            {
                ZalrelinConfig.AppConfig = new ZalrelinConfig(Path.Combine(dir, "IniConfig.xml"), SwitchNames.MasterSwitch, 1125, "moblieTransferMac");
                // The header and the blank line are skipped, and every serial is listed whatever
                // its state.
                Assert.Equal(new[] { "emulator-5554", "0123456789ABCDEF", "R58M12345" }, AdbHelper.GetAdbUsbDevices());
                // The serial is given in lower case and still matches R58M12345.
                Assert.Equal("unauthorized", AdbHelper.GetDeviceState(null, "r58m12345"));
                Assert.Equal("offline", AdbHelper.GetDeviceState(null, "0123456789ABCDEF"));
                // A serial not in the listing gives an empty string, not null.
                Assert.Equal(string.Empty, AdbHelper.GetDeviceState(null, "nothere"));
            }
            finally
            {
                ZalrelinConfig.AppConfig = saved;
                Directory.Delete(dir, true);
            }
        }
    }
}
