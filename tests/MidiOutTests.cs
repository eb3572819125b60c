using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace PianoTouch
{
    public class MidiOutTests
    {
        [Fact]
        public void SendsWindow1sMessagesToTheOpenedHandle()
        {
            // The test expects each winmm call to be logged as a line in winmm.log, so deleting
            // the file first means only this run's calls are read back.
            File.Delete("winmm.log");
            using (MidiOut midiout = new MidiOut())
            {
                midiout.Open(0);
                midiout.SetInstrument(0, 5);
                midiout.Play(0, 60, 100);
                midiout.Stop(0, 60);
                Assert.Equal(0, midiout.Reset());
            }

            string[] lines = File.ReadAllLines("winmm.log");
            // The handle is the second space-separated field of the open line; every later call
            // must log the same value.
            string handle = lines[0].Split(' ')[1];
            Assert.NotEqual("0", handle);
            // Short messages pack status | data1<<8 | data2<<16: note 60 (0x3C) at velocity 100
            // (0x64) on channel 0 gives 0x643C90. Close comes from disposing the MidiOut after
            // Reset.
            Assert.Equal(new[]
            {
                "midiOutOpen " + handle + " 0x0",
                "midiOutShortMsg " + handle + " 0x5C0",
                "midiOutShortMsg " + handle + " 0x643C90",
                "midiOutShortMsg " + handle + " 0x3C80",
                "midiOutReset " + handle + " 0x0",
                "midiOutClose " + handle + " 0x0",
            }, lines);
        }

        [Fact]
        public void EveryKeyFromB0ToE3SoundsByMouseTouchAndGlide()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            var keys = XDocument.Load("Window1.xaml").Descendants()
                .Where(e => e.Name.LocalName == "Rectangle" && e.Attribute("Tag") != null)
                .ToList();

            // The first Tag field is an offset from 60, so a Tag of "-1" maps to 59; matching the
            // sorted list to 59..88 requires each note exactly once.
            Assert.Equal(Enumerable.Range(59, 30),
                keys.Select(k => 60 + int.Parse(k.Attribute("Tag").Value.Split(',')[0])).OrderBy(n => n));
            foreach (var key in keys)
            {
                foreach (string handler in new[] { "MouseDown", "MouseUp", "TouchDown", "TouchUp", "TouchEnter", "TouchLeave" })
                {
                    // With `?.`, a missing handler attribute fails the assertion, and the message
                    // names the key by its x:Name, instead of throwing.
                    Assert.True(key.Attribute(handler)?.Value == "key_" + handler,
                        key.Attribute(x + "Name").Value + " lacks " + handler);
                }
            }
        }
    }
}
