using Microsoft.Win32;
using Newtonsoft.Json;
using RemoteSupportCommon;
using RemoteSupportCommon.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The library keeps its settings, language and service state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RemoteSupport.Tests
{
    public class MessageTests
    {
        private static readonly Dictionary<string, GenericMessage[]> Groups = new Dictionary<string, GenericMessage[]>
        {
            ["connection"] = new GenericMessage[]
            {
                new ViewerConnectionMessage("room-42", "Zoé", 7, "machine-1", "DESKTOP-1", Guid.NewGuid().ToString(), "pässword", 2),
                new SharerConnectionMessage("room-42", "bob", true),
                new UnattendedIncomingSessionMessage(),
            },
            ["input"] = new GenericMessage[]
            {
                new MouseInputMessage(3, 0.25f, 0.75f),
                new SharerMouseMessage((CursorType)2, 0.5f, 0.125f),
                new SendCommandMessage((CommandName)4),
                new SendCommandMessage((CommandName)5, Keys.Control | Keys.C),
                new ChangeMonitorMessage(),
            },
            ["clipboard and sharer info"] = new GenericMessage[]
            {
                new ClipboardMessage("copied text, ünïcode"),
                new ClipboardMessage(new string('é', 40000)),
                new SharerInfoMessage((SharerInfoMessageType)1, Guid.NewGuid(), "OS=Linux"),
            },
            ["status"] = new GenericMessage[]
            {
                new CannotConnectMessage(CannotConnectReason.InvalidPassword),
                new SharerSessionSwitchMessage((int)SessionSwitchReason.SessionLock),
                new CannotCaptureSessionMessage(),
                new SharerHasLeftMessage(),
                new NoViewerLeftRelayMessage(),
            },
            ["unattended"] = new GenericMessage[]
            {
                new UnattendedInitializationMessage(Guid.NewGuid().ToString(), "SERVER-2"),
                new UnattendedKeepAliveMessage(),
                new UnattendedCommandEventMessage(Guid.NewGuid().ToString(), "client-9", ComputerEventMessage.TextType.ErrorOutput, "dir", "C:\\temp", 12),
            },
            ["password"] = new GenericMessage[] { new ValidatePasswordMessage(true, false, Guid.NewGuid(), "guess") },
            ["video quality"] = new GenericMessage[] { new VideoQualityMessage(VideoQualityMessage.VideoQuality.High) },
            ["trial"] = new GenericMessage[] { new LicenseIsTrialMessage(12) },
            ["memory dump"] = new GenericMessage[] { new MemoryDumpMessage("api-key"), new MemoryDumpResponseMessage("dump contents"), new MemoryDumpResponseMessage(new string('x', 70000)) },
        };

        public static IEnumerable<object[]> GroupNames => Groups.Keys.Select(name => new object[] { name });

        [Theory]
        [MemberData(nameof(GroupNames))]
        public void EachMessageIsReadBackFromItsRawBytes(string group)
        {
            foreach (GenericMessage message in Groups[group])
            {
                byte[] raw = message.GetRawMessage();
                Assert.Equal((byte)message.Type, raw[1]);
                Assert.Equal(raw.Length, BitConverter.ToInt32(raw, 2));
                var read = (GenericMessage)message.GetType().GetMethod("GetMessage").Invoke(null, new object[] { raw });
                Assert.IsType(message.GetType(), read);
                Assert.Equal(JsonConvert.SerializeObject(message), JsonConvert.SerializeObject(read));
            }
        }

        [Fact]
        public void EveryMessageClassHasItsOwnType()
        {
            var types = Groups.Values.SelectMany(g => g).GroupBy(m => m.GetType()).Select(g => g.First().Type).ToList();
            Assert.Equal(types.Count, types.Distinct().Count());
        }

        [Fact]
        public void StatusTextsAreEnglishSentences()
        {
            Lang.Current = "en";
            Assert.Equal("No active sharing session detected.", new CannotConnectMessage(CannotConnectReason.SharerIsNotConnected).GetTextReason());
            Assert.Equal("Trial license has expired. Please buy a permanent license to continue using " + Product.Name + ".",
                new CannotConnectMessage(CannotConnectReason.TrialExpired).GetTextReason());
            Assert.Equal("The last sharer has locked his session." + Environment.NewLine + "Please wait until the sharer unlocks his session.",
                new SharerSessionSwitchMessage((int)SessionSwitchReason.SessionLock).GetTextReason());
            Assert.Equal("The last sharer has left the room." + Environment.NewLine + "Please wait until a screen is shared.", new SharerHasLeftMessage().GetText());
            Assert.StartsWith("The sharer's current desktop cannot be captured at the moment.", new CannotCaptureSessionMessage().GetText());

            // Every reason that the messages name has its text in lang.en.ini: none falls back to a key in capitals.
            var texts = Enum.GetValues(typeof(CannotConnectReason)).Cast<CannotConnectReason>().Select(r => new CannotConnectMessage(r).GetTextReason())
                .Concat(Enumerable.Range((int)SessionSwitchReason.ConsoleConnect, 8).Select(r => new SharerSessionSwitchMessage(r).GetTextReason()));
            Assert.All(texts, text => Assert.NotEqual(text.ToUpperInvariant(), text));
        }
    }
}
