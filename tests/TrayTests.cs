/*
 * Drives the tray program, referenced under the alias Tray, against the service hosted in this
 * process. The static constructor builds one TrayIcon and stores it in the tray program's private
 * trayIcon field, so UpdateTray, StartService and StopService act on it and the tests read its
 * NotifyIcon's text and menu. Dialog flows are scripted with the Run, On, Message, Click and Get
 * helpers of Tests.Dialogs, one step per dialog, listed in the order the flow opens them. The
 * settings file, Configuration statics and pipe are shared with ServiceTests.
 */
extern alias Tray;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using GalroNix;
using Xunit;
using static Tests.Dialogs;
using ContextMenus = Tray::SysaVex.ContextMenus;
using TrayProgram = Tray::SysaVex.Program;

namespace Tests
{
    /// <summary>The tray's jobs, run under Xvfb against the service hosted in this process.</summary>
    public class TrayTests
    {
        /// <summary>
        /// The TrayIcon's private NotifyIcon, whose Text and context menu show the status the tray
        /// last read.
        /// </summary>
        static readonly NotifyIcon Icon;

        static TrayTests()
        {
            var trayIcon = new Tray::SysaVex.TrayIcon();
            SetStatic(typeof(TrayProgram), "trayIcon", trayIcon);
            Icon = (NotifyIcon)Get(trayIcon, "notifyIcon");
        }

        static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>
        /// Calls a private static click handler with a null sender and EventArgs.Empty.
        /// </summary>
        static object CallStatic(Type type, string method)
        {
            return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, EventArgs.Empty });
        }

        [Fact]
        public void TrayTextAndMenuFollowTheServiceStatus()
        {
            // No service is hosted yet, so the status is STOPPED and the first menu item offers to
            // start it.
            TrayProgram.UpdateTray();
            Assert.Equal("QUAROLIX Event Watcher (Status: STOPPED)", Icon.Text);
            Assert.Equal("Start service", Icon.ContextMenuStrip.Items[0].Text);

            // Without settings the hosted service starts idle, and the first item switches to
            // stopping it.
            File.Delete(ServiceTests.SettingsFile);
            GalroNixService service = ServiceTests.Start();
            try
            {
                TrayProgram.UpdateTray();
                Assert.Equal("QUAROLIX Event Watcher (Status: IDLE)", Icon.Text);
                Assert.Equal("Stop service", Icon.ContextMenuStrip.Items[0].Text);
            }
            finally
            {
                ServiceTests.Invoke(service, "OnStop");
            }
        }

        [Fact]
        public void ServiceManagerStartsAndStopsTheServiceProcess()
        {
            // Points the tray at the service by name; the count of Starting lines before and after
            // proves that exactly one start went through it.
            SetStatic(typeof(TrayProgram), "watcherService", new Tray::SysaVex.ServiceController("GalroNixService"));
            File.Delete(ServiceTests.SettingsFile);
            int starts = ServiceTests.LogText().Split('\n').Count(l => l.EndsWith("Starting v.0.4.11.55"));

            TrayProgram.StartService();
            Assert.Equal(ServiceControllerStatus.Running, TrayProgram.ServiceStatus());
            Assert.Equal("QUAROLIX Event Watcher (Status: IDLE)", Icon.Text);

            TrayProgram.StopService();
            Assert.Equal(ServiceControllerStatus.Stopped, TrayProgram.ServiceStatus());
            Assert.Equal("QUAROLIX Event Watcher (Status: STOPPED)", Icon.Text);
            string log = ServiceTests.LogText();
            Assert.Equal(starts + 1, log.Split('\n').Count(l => l.EndsWith("Starting v.0.4.11.55")));
            Assert.EndsWith("Stopped", log.TrimEnd());
        }

        [Fact]
        public void ConfigurationLoadsEditsAndSavesOverThePipe()
        {
            // Seeds the file with incomplete mail settings and one inclusive filter whose id,
            // 3221225477, is above int.MaxValue and so needs the long ids list.
            Configuration.mailConfig = new MailSettings { EventGroups = 3 };
            Configuration.filterConfig = new FilterSettings
            {
                inclusive_filters = new List<Filter> { new Filter { logName = ServiceTests.TestLog, levels = new List<int> { 2 }, ids = new List<long> { 3221225477 } } },
                exclusive_filters = new List<Filter>()
            };
            Configuration.lastMailConfig = new LastMailSettings();
            Configuration.SaveConfiguration();
            MailSettings mail = ServiceTests.CompleteMail();
            var messages = new List<string>();
            string editedIds = null;

            GalroNixService service = ServiceTests.Start();
            try
            {
                // Steps follow the dialogs in order: Edit with nothing selected brings the Select
                // filter message; a new exclusive filter with sources "Noisy, " is saved as just
                // Noisy; a new inclusive filter is added; the seeded filter is edited, which shows
                // its ids as "3221225477," and checks level item 0; the new inclusive filter is
                // deleted and Save brings Configuration saved; Test mail brings Mail sended.
                Assert.Equal(0, Run(ContextMenus.configItemClick,
                    On("ConfigForm", form =>
                    {
                        foreach (var field in new[] { "to:ToEmailAddress", "from:FromEmailAddress", "name:FromName", "smtp:SmtpServer", "user:User", "password:Password", "licenseEmail:LicenseEmail", "license:License" })
                        {
                            string[] pair = field.Split(':');
                            ((TextBox)Get(form, pair[0] + "TextBox")).Text = (string)typeof(MailSettings).GetField(pair[1]).GetValue(mail);
                        }
                        ((NumericUpDown)Get(form, "portUpDown")).Value = mail.SmtpPort;
                        ((NumericUpDown)Get(form, "minutesUpDown")).Value = mail.MinutesToSend;
                        ((NumericUpDown)Get(form, "groupsUpDown")).Value = 2;
                        ((DateTimePicker)Get(form, "initDateTimePicker")).Value = mail.InitDateTime;
                        ((CheckBox)Get(form, "missedCheckBox")).Checked = true;
                        Click(form, "inclusiveEditButton");
                    }),
                    Message(messages),
                    On("ConfigForm", form => Click(form, "exclusiveNewButton")),
                    On("NewFilterForm", form =>
                    {
                        ((ComboBox)Get(form, "logCombo")).SelectedItem = ServiceTests.TestLog;
                        ((CheckedListBox)Get(form, "levelsCheckedListBox")).SetItemChecked(2, true);
                        ((TextBox)Get(form, "sourcesTextBox")).Text = "Noisy, ";
                        Click(form, "createButton");
                    }),
                    On("ConfigForm", form => Click(form, "inclusiveNewButton")),
                    On("NewFilterForm", form =>
                    {
                        ((ComboBox)Get(form, "logCombo")).SelectedItem = ServiceTests.TestLog;
                        ((CheckedListBox)Get(form, "levelsCheckedListBox")).SetItemChecked(3, true);
                        Click(form, "createButton");
                    }),
                    On("ConfigForm", form =>
                    {
                        ((ListBox)Get(form, "inclusiveListBox")).SelectedIndex = 0;
                        Click(form, "inclusiveEditButton");
                    }),
                    On("NewFilterForm", form =>
                    {
                        editedIds = ((TextBox)Get(form, "idsTextBox")).Text;
                        ((CheckedListBox)Get(form, "levelsCheckedListBox")).SetItemChecked(0, true);
                        Click(form, "createButton");
                    }),
                    On("ConfigForm", form =>
                    {
                        ((ListBox)Get(form, "inclusiveListBox")).SelectedIndex = 1;
                        Click(form, "inclusiveDeleteButton");
                        Click(form, "saveButton");
                    }),
                    Message(messages),
                    On("ConfigForm", form => Click(form, "testMailButton")),
                    Message(messages),
                    On("ConfigForm", form => form.Close())));

                Assert.Equal(new[] { "Select filter", "Configuration saved", "Mail sended." }, messages);
                // Saved complete, the settings meet the licence check, and the stand-in refuses the licence.
                Assert.Equal("QUAROLIX Event Watcher (Status: LICENSE CODE NOT VALID FOR THE ", Icon.Text);
                Assert.Equal("3221225477,", editedIds);
                var saved = TrayProgram.GetMailConfig();
                // InitDateTime is compared in the g format, to the minute, without seconds.
                Assert.Equal(new object[] { "admin@example.org", "watcher@example.org", "Watcher", "127.0.0.1", 2525, "user", "secret", 60, mail.InitDateTime.ToString("g"), true, 2, "owner@example.org", "CODE-1" },
                    new object[] { saved.ToEmailAddress, saved.FromEmailAddress, saved.FromName, saved.SmtpServer, saved.SmtpPort, saved.User, saved.Password, saved.MinutesToSend, saved.InitDateTime.ToString("g"), saved.MissedEvents, saved.EventGroups, saved.LicenseEmail, saved.License });
                var filters = TrayProgram.GetFilterConfig();
                var inclusive = filters.inclusive_filters.Single();
                // The seeded filter had level 2; checking item 0 while editing added level 1, so
                // item i stands for level i + 1.
                Assert.Equal(new[] { 1, 2 }, inclusive.levels.OrderBy(l => l));
                Assert.Equal(new[] { 3221225477L }, inclusive.ids);
                Assert.Equal(new[] { "Noisy" }, filters.exclusive_filters.Single().sources);
            }
            finally
            {
                ServiceTests.Invoke(service, "OnStop");
            }
        }

        [Fact]
        public void ConfigurationShowsNoDialogWithoutTheService()
        {
            // No service is hosted here; the expected result is 1, where the runs above that used
            // every step expect 0.
            Assert.Equal(1, Run(ContextMenus.configItemClick, On("ConfigForm", form => form.Close())));
        }

        [Fact]
        public void AboutShowsTheVersionAndQuitAsksFirst()
        {
            string about = null;
            Assert.Equal(0, Run(() => CallStatic(typeof(ContextMenus), "aboutItem_Click"),
                On("AboutForm", form => { about = ((Label)Get(form, "productLabel")).Text + " " + ((Label)Get(form, "versionLabel")).Text; Click(form, "okButton"); })));
            Assert.Equal("QUAROLIX Event Watcher v.0.4.11.55", about);

            // As in Main: the tray runs until Quit ends its message loop; Cancel leaves it running.
            int asked = 0;
            // A Windows Forms timer ticks only inside a message loop, so its clicks on Quit start
            // once Run enters Application.Run; Cancel keeps the loop going for a second tick, and
            // Quit's Application.Exit ends it, giving two asks.
            var menu = new Timer { Interval = 100 };
            menu.Tick += delegate { asked++; CallStatic(typeof(ContextMenus), "quitItem_Click"); };
            menu.Start();
            Assert.Equal(0, Run(Application.Run,
                On("QuitForm", form => Click(form, "cancelButton")),
                On("QuitForm", form => Click(form, "quitButton"))));
            // Disposed so it can't tick in a later test's message loop.
            menu.Dispose();
            Assert.Equal(2, asked);
        }
    }
}
