/*
 * Exercises the speak action, the phone box's caller-ID and hang-up events, and the recordings
 * list against a StandInServer that answers speech requests and keeps call records. Phone events
 * go in through BoxEvent, which marshals an event struct and passes it to the window's WndProc on
 * the UI thread. Recording folders under CCHelper.DirectorySound are deleted first, so each test
 * sees only its own files.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Client.QPY.CC301;
using Xunit;

namespace Tests
{
    public class SpeechAndPhoneTests
    {
        [Fact]
        public void SpeakPlaysTheServedSpeech()
        {
            string played = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            // The test reads the played sound from the file this variable names, and measures its
            // length against the served speech.
            Environment.SetEnvironmentVariable("JALNOVAN_WAVE_OUT", played);
            using (StandInServer server = new StandInServer())
            using (JalnoVanHost host = new JalnoVanHost())
            {
                // The datas of speak are the text and the server's address joined by "&_&".
                host.Client.Send("{\"action\":\"speak\",\"datas\":\"收款一百元&_&" + server.Url + "\"}");
                // A file of more than 44 bytes holds more than a bare canonical WAV header.
                Assert.True(Ui.WaitFor(() => File.Exists(played) && new FileInfo(played).Length > 44 && Seconds(File.ReadAllBytes(played)) > 0, 20000));
                double served = Seconds(new WebClient().DownloadData(server.Url + "/Ashx/SpeechHandler.ashx?text=" + Uri.EscapeDataString("收款一百元")));
                // WaveOutEvent fills its last 150 ms buffer up with silence.
                Assert.InRange(Seconds(File.ReadAllBytes(played)) - served, 0, 0.16);

                // Port 1 on loopback refuses the connection. The next request still getting
                // "success" shows the failed speech did not stop the service.
                host.Client.Send("{\"action\":\"speak\",\"datas\":\"收款&_&http://127.0.0.1:1\"}");
                Assert.Equal("success", host.Send("{\"action\":\"other\",\"datas\":\"1\"}"));
                Assert.Contains("Connection refused", host.Log);
            }
            File.Delete(played);
        }

        [Fact]
        public void CallerIdGoesToThePageWithAValidLogin()
        {
            using (StandInServer server = new StandInServer())
            using (JalnoVanHost host = new JalnoVanHost())
            {
                // The heartbeat logs in with user 7 and token "tok", which the server's users file
                // knows. The "other" request that follows is answered only after the heartbeat, so
                // the login is in place before the phone event.
                host.Client.Send("{\"action\":\"heartbeat\",\"datas\":\"1\",\"xid\":\"9\",\"rid\":\"NQ==\",\"cid\":\"Ng==\",\"uid\":\"7\",\"tt\":\"tok\"}");
                Assert.Equal("success", host.Send("{\"action\":\"other\",\"datas\":\"1\"}"));
                BoxEvent(host, BriSDKLib.TBriComm.BRI_EVENT_CALLERID, "013800138000");
                string reply;
                Assert.True(host.Replies.TryTake(out reply, 10000));
                // The leading 0 of the box's number is dropped in what the page receives.
                Assert.Equal("{'action':'phone','phone':'13800138000'}", reply);
            }
        }

        [Fact]
        public void CallerIdWithoutALoginShowsTheMessageAndSendsNothing()
        {
            using (StandInServer server = new StandInServer())
            using (JalnoVanHost host = new JalnoVanHost())
            {
                Assert.Contains("当前未登录", Ui.CloseMessageBox(() => BoxEvent(host, BriSDKLib.TBriComm.BRI_EVENT_CALLERID, "013800138000")));
                string reply;
                Assert.False(host.Replies.TryTake(out reply, 1000));
            }
        }

        [Fact]
        public void HangUpLeavesTheRecordingAndTheCallRecord()
        {
            string folder = CCHelper.DirectorySound + "13800138000";
            // Deleting the folder first makes Assert.Single count only this test's recording.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            using (StandInServer server = new StandInServer())
            using (JalnoVanHost host = new JalnoVanHost())
            {
                host.Form.CurrentPhone = "13800138000";
                // A pick-up followed by a hang-up leaves one recording in the folder named after
                // the current number, plus a call record whose path uses forward slashes.
                BoxEvent(host, BriSDKLib.TBriComm.BRI_EVENT_RING_HOOKOFF);
                BoxEvent(host, BriSDKLib.TBriComm.BRI_EVENT_HOOKDOWN);
                string file = Assert.Single(Directory.GetFiles(folder, "*.wav"));
                Assert.Matches(@"/\d{14}\.wav$", file);
                Assert.Equal("RIFF", Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));
                Assert.Contains("\t13800138000\t" + host.Form.CurrentFile.Replace('\\', '/') + "\t0\t0\t0\t0\t0\n", server.Calls);

                // The stop event appends a further record for the same number, with its path field
                // empty.
                BoxEvent(host, BriSDKLib.TBriComm.BRI_EVENT_STOPINGCALL);
                Assert.EndsWith("\t13800138000\t\t0\t0\t0\t0\t0\n", server.Calls);
            }
        }

        [Fact]
        public void HangUpWithNoNumberKeepsTheRecordingAsUnknown()
        {
            string folder = CCHelper.DirectorySound + "unknown";
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            using (StandInServer server = new StandInServer())
            using (JalnoVanHost host = new JalnoVanHost())
            {
                BoxEvent(host, BriSDKLib.TBriComm.BRI_EVENT_RING_HOOKOFF);
                BoxEvent(host, BriSDKLib.TBriComm.BRI_EVENT_HOOKDOWN);
                Assert.Single(Directory.GetFiles(folder, "*.wav"));
                Assert.Contains("\tunknown\t" + host.Form.CurrentFile.Replace('\\', '/') + "\t", server.Calls);
            }
        }

        [Fact]
        public void RecordingsListClosesOnItsCloseButton()
        {
            using (JalnoVanHost host = new JalnoVanHost())
            {
                // Modal clicks the menu item from another thread, closes the SoundList it shows
                // with its own close button, and fails if the click does not then return.
                Form list = Ui.Modal(() => host.Click("文件", "电话录音记录"), "SoundList",
                    form => ((ToolStrip)form.Controls["tsTools"]).Items["tsbClose"].PerformClick());
                Assert.NotNull(list);
            }
        }

        private static double Seconds(byte[] wav)
        {
            // In a canonical 44-byte WAV header, offset 40 holds the data size and offset 28 the
            // bytes per second. For example, 32000 bytes at 16000 per second give 2.0 seconds.
            return BitConverter.ToInt32(wav, 40) / (double)BitConverter.ToInt32(wav, 28);
        }

        /// <summary>
        /// Hands the window an event of the phone box through its message path, as the box sends it.
        /// </summary>
        private static void BoxEvent(JalnoVanHost host, int type, string data = "")
        {
            // szData is a fixed 128 bytes. The ASCII text is copied to its start and the remaining
            // bytes stay zero; text longer than 128 bytes would make CopyTo throw.
            BriSDKLib.TBriEvent_Data e = new BriSDKLib.TBriEvent_Data { lEventType = type, szData = new byte[128] };
            Encoding.ASCII.GetBytes(data).CopyTo(e.szData, 0);
            // The pointer travels as the message's lParam. Ui.Invoke waits for WndProc to return,
            // so the memory is freed only after the window has read it.
            IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(e));
            Marshal.StructureToPtr(e, pointer, false);
            Ui.Invoke(() =>
            {
                object[] message = { Message.Create(host.Form.Handle, BriSDKLib.TBriComm.BRI_EVENT_MESSAGE, IntPtr.Zero, pointer) };
                // WndProc is virtual, so this runs the window's own handler for the box's message.
                typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.Form, message);
            });
            Marshal.FreeHGlobal(pointer);
        }
    }
}
