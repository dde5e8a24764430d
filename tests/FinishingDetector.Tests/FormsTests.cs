/*
 * Tests the info window and the version-info window as real forms. WhenShown polls with a Forms
 * timer until a visible form of the given type exists, runs the test's action on it inside the
 * message loop, and keeps any exception for the test to check after the blocking call returns.
 * Click raises a link click with a chosen mouse button. Opener puts a shell script first on PATH
 * that records the name it was started as, and WaitForFile waits for that record to appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Cyrarix.FinishingDetector;
using Xunit;

namespace FinishingDetector.Tests
{
    /// <summary>
    /// Opens real windows; run under Xvfb where there is no display.
    /// </summary>
    public class FormsTests
    {
        /// <summary>
        /// The expected title is the fixed product text followed by the program assembly's version.
        /// </summary>
        static readonly string mProgramTitle = "DalroTo Finishing Detector " + typeof(InfoForm).Assembly.GetName().Version;

        static Control Find(Form form, string name)
        {
            // The search includes nested controls, and Single fails when there is no match or more
            // than one.
            return form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Runs act on the first open form of type T from inside the running message loop.
        /// </summary>
        static Func<Exception> WhenShown<T>(Action<T> act) where T : Form
        {
            Exception error = null;
            // A Forms timer ticks only inside a running message loop, so the polling starts once
            // Main or Show begins its loop.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (form == null || !form.Visible)
                {
                    return;
                }
                // The timer is stopped before the action runs, so a later tick cannot start the
                // action a second time.
                timer.Stop();
                try
                {
                    act(form);
                }
                catch (Exception ex)
                {
                    error = ex;
                    // Closing the form on failure lets the blocking call that showed it return, so
                    // the test reports the error instead of waiting forever.
                    form.Close();
                }
            };
            timer.Start();
            // The test reads the error only after the blocking call has returned, which is why a
            // function is returned rather than the value.
            return () => error;
        }

        static void Click(LinkLabel link, MouseButtons button)
        {
            // OnLinkClicked is not public, so it is called through reflection; the arguments carry
            // the mouse button being tested.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0], button) });
        }

        /// <summary>
        /// An executable named after what is opened, first on PATH: the platform runs it for
        /// Process.Start, and it writes what it was started as.
        /// </summary>
        static string Opener(string name)
        {
            // A fresh folder for each call keeps one test's scripts and records apart from
            // another's.
            string bin = Path.Combine(Path.GetTempPath(), "opener-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            string script = Path.Combine(bin, name);
            // The script writes $0, the path it was started by, to opened.txt in its own folder.
            File.WriteAllText(script, "#!/bin/sh\necho \"$0\" > \"" + bin + "/opened.txt\"\n");
            // chmod must finish before anything tries to run the script.
            System.Diagnostics.Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            // The folder goes first on PATH so its script wins over any other of that name; the
            // change stays in place for the rest of the process.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            return Path.Combine(bin, "opened.txt");
        }

        static string WaitForFile(string path)
        {
            // Up to 50 waits of 100 ms, about five seconds in total; if the file is still missing
            // after that, ReadAllText throws.
            for (int i = 0; i < 50 && !File.Exists(path); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            return File.ReadAllText(path).Trim();
        }

        [Fact]
        public void ProgramOpensTheInfoWindowWithTitleAndVersion()
        {
            string title = null, version = null;
            var error = WhenShown<InfoForm>(form =>
            {
                title = form.Text;
                version = Find(form, "lPVersion").Text;
                ((Button)Find(form, "btnOk")).PerformClick();
            });
            // Calls the program's Main, which blocks in the message loop until the OK click in the
            // action closes the window.
            typeof(InfoForm).Assembly.EntryPoint.Invoke(null, null);
            Assert.Null(error());
            Assert.Equal(mProgramTitle, title);
            Assert.Equal("Version " + typeof(InfoForm).Assembly.GetName().Version, version);
        }

        [Fact]
        public void InfoFormKeepsItsTitleMailsAndCopiesTheAddress()
        {
            using (InfoForm form = new InfoForm())
            {
                form.Show();
                Application.DoEvents();
                Assert.NotNull(((PictureBox)Find(form, "pbIcon")).Image);
                form.Text = "Something else";
                // Assigning Text does not change the window's title.
                Assert.Equal(mProgramTitle, form.Text);

                LinkLabel email = (LinkLabel)Find(form, "llEmail");
                // The script is named "mailto:" plus the shown address, so opening the mail link
                // finds it on PATH.
                string opened = Opener("mailto:" + email.Text);
                Click(email, MouseButtons.Right);
                // After a right click, 300 ms are allowed to pass to show that nothing was
                // started.
                System.Threading.Thread.Sleep(300);
                Assert.False(File.Exists(opened));
                Click(email, MouseButtons.Left);
                // $0 is the full path found on PATH, so only its ending is compared.
                Assert.EndsWith("/mailto:" + email.Text, WaitForFile(opened));

                // The link's context menu has exactly one item, and clicking it copies the address
                // to the clipboard.
                email.ContextMenuStrip.Items.Cast<ToolStripItem>().Single().PerformClick();
                Assert.Equal(email.Text, Clipboard.GetText());
            }
        }

        [Fact]
        public void VersionInfoFormShowsItsTextsAndOpensTheLink()
        {
            string opened = Opener("release-notes");
            // The link is the script's full path, so opening it runs the script directly and $0
            // equals the link exactly.
            string link = Path.Combine(Path.GetDirectoryName(opened), "release-notes");
            string caption = null, message = null, shownLink = null;
            bool icon = false;
            var error = WhenShown<VersionInfoForm>(form =>
            {
                caption = form.Text;
                message = Find(form, "lText").Text;
                LinkLabel linkLabel = (LinkLabel)Find(form, "llLink");
                shownLink = linkLabel.Text;
                icon = ((PictureBox)Find(form, "pbIcon")).Image != null;
                Click(linkLabel, MouseButtons.Left);
                ((Button)Find(form, "btnOk")).PerformClick();
            });
            // Show blocks until the action clicks OK.
            VersionInfoForm.Show("New version", "Version 2.0 is available.", link);
            Assert.Null(error());
            Assert.Equal(new[] { "New version", "Version 2.0 is available.", link }, new[] { caption, message, shownLink });
            Assert.True(icon);
            Assert.Equal(link, WaitForFile(opened));
        }
    }
}
