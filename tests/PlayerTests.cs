using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AxShockwaveFlashObjects;
using CE;
using Xunit;

namespace SwfScrollPlayer.Tests
{
    // The one form of the tests built from a valid config, run on a thread of its own as Program runs it.
    // Each such form leaves a task waiting on "ReadMap", so the tests that need one share this one.
    public class PlayerFixture : IDisposable
    {
        public MainForm Form;

        public PlayerFixture()
        {
            string path = Path.Combine(Path.GetTempPath(), "SwfScrollPlayer.Tests.json");
            File.WriteAllText(path, "{ x: 30, y: 40, width: 320, height: 200, swfs: [ { path: 'a.swf', duration: 6 },"
                + " { path: 'b.swf', duration: 2 }, { path: 'c.swf', duration: 2 } ] }");
            ManualResetEventSlim shown = new ManualResetEventSlim();
            Thread ui = new Thread(() =>
            {
                Form = new MainForm(new[] { path });
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            ui.IsBackground = true;
            ui.Start();
            if (!shown.Wait(10000))
            {
                throw new TimeoutException("the player's window was not shown");
            }
        }

        public T OnForm<T>(Func<MainForm, T> read)
        {
            return (T)Form.Invoke(new Func<T>(() => read(Form)));
        }

        public string Movie()
        {
            return OnForm(f => ((AxShockwaveFlash)f.Controls["SwfContent"]).Movie);
        }

        // Waits at most the given seconds for another movie to start, and returns the one playing then.
        public string NextMovie(double seconds)
        {
            string movie = Movie();
            for (DateTime end = DateTime.Now.AddSeconds(seconds); Movie() == movie && DateTime.Now < end; )
            {
                Thread.Sleep(20);
            }
            return Movie();
        }

        // Waits, through at most three changes, until the given movie starts afresh.
        public void AwaitStartOf(string movie)
        {
            for (int i = 0; i < 3 && NextMovie(10) != movie; i++)
            {
            }
        }

        public void Dispose()
        {
            Form.Invoke(new Action(Form.Close));
        }
    }

    public class PlayerTests : IClassFixture<PlayerFixture>
    {
        readonly PlayerFixture player;

        public PlayerTests(PlayerFixture player)
        {
            this.player = player;
        }

        [Fact]
        public void WindowTakesTheConfigsPlaceAndSize()
        {
            Assert.Equal(new Rectangle(30, 40, 320, 200), player.OnForm(f => f.Bounds));
            Assert.True(player.OnForm(f => f.TopMost));
        }

        [Fact]
        public void MoviesPlayInOrderRoundAndRound()
        {
            string seen = player.Movie();
            for (int i = 0; i < 5; i++)
            {
                seen += player.NextMovie(10);
            }
            Assert.Contains("a.swfb.swfc.swfa.swf", seen);
        }

        // The test plays CE's part. a.swf plays 5 s, so a movie within 3 s of its start comes from a command.
        [Fact]
        public void CeStepsForwardAndBackRoundTheList()
        {
            player.AwaitStartOf("a.swf");
            Assert.True(Ce.Send(2));
            Assert.Equal("b.swf", player.NextMovie(3));
            player.AwaitStartOf("a.swf");
            Assert.True(Ce.Send(1));
            Assert.Equal("c.swf", player.NextMovie(3));
        }
    }
}
