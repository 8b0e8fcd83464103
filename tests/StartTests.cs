using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwfScrollPlayer.Tests
{
    // Starts that return before HandleCommunicate, so no form of these tests waits on "ReadMap".
    public class StartTests
    {
        // Mono's MessageBox.Show is modal: a timer on the same thread closes each box and keeps its text.
        static string MessageShownBy(Action action)
        {
            string text = null;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    FieldInfo field = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (field != null)
                    {
                        text = (string)field.GetValue(f);
                        f.Close();
                        return;
                    }
                }
            };
            timer.Start();
            action();
            timer.Dispose();
            return text;
        }

        [Fact]
        public void NoArgumentAsksForTheConfigPath()
        {
            MainForm form = null;
            Assert.Equal("需要提供配置文件路径", MessageShownBy(() => form = new MainForm(new string[0])));
            form.Dispose();
        }

        [Fact]
        public void MissingConfigIsLoggedAndShown()
        {
            File.Delete("log.txt");
            string message = MessageShownBy(() => new MainForm(new[] { "missing.json" }).Dispose());
            Assert.Contains("missing.json", message);
            Assert.Contains("FileNotFoundException", File.ReadAllText("log.txt"));
        }

        [Fact]
        public void CtrlQClosesTheWindow()
        {
            MainForm form = null;
            MessageShownBy(() => form = new MainForm(new string[0]));
            form.Show();
            // Mono's SendKeys reaches no window here, so the key press (17 is Ctrl+Q) is raised directly.
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(form, new object[] { new KeyPressEventArgs((char)17) });
            Assert.True(form.IsDisposed);
        }
    }
}
