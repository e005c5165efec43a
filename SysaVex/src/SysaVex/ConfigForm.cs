using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using GalroNix;
using SysaVex.Resources;

namespace SysaVex
{
    /// <summary>
    /// Edits the service's mail settings and both filter lists over the pipe. The service itself
    /// trims what exceeds its limits, and sets the subject.
    /// </summary>
    public class ConfigForm : Form
    {
        private IContainer components;

        private MailSettings mailConfig;
        private FilterSettings filterConfig;
        private List<Filter> inclusiveFilters;
        private List<Filter> exclusiveFilters;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            mailGroupBox = new GroupBox();
            toLabel = new Label();
            toTextBox = new TextBox();
            fromLabel = new Label();
            fromTextBox = new TextBox();
            nameLabel = new Label();
            nameTextBox = new TextBox();
            smtpLabel = new Label();
            smtpTextBox = new TextBox();
            portLabel = new Label();
            portUpDown = new NumericUpDown();
            sslCheckBox = new CheckBox();
            userLabel = new Label();
            userTextBox = new TextBox();
            passwordLabel = new Label();
            passwordTextBox = new TextBox();
            scheduleGroupBox = new GroupBox();
            minutesLabel = new Label();
            minutesUpDown = new NumericUpDown();
            minutesUnitLabel = new Label();
            initLabel = new Label();
            initDateTimePicker = new DateTimePicker();
            missedCheckBox = new CheckBox();
            groupsLabel = new Label();
            groupsUpDown = new NumericUpDown();
            licenseGroupBox = new GroupBox();
            licenseEmailLabel = new Label();
            licenseEmailTextBox = new TextBox();
            licenseLabel = new Label();
            licenseTextBox = new TextBox();
            inclusiveGroupBox = new GroupBox();
            inclusiveListBox = new ListBox();
            inclusiveNewButton = new Button();
            inclusiveEditButton = new Button();
            inclusiveDeleteButton = new Button();
            exclusiveGroupBox = new GroupBox();
            exclusiveListBox = new ListBox();
            exclusiveNewButton = new Button();
            exclusiveEditButton = new Button();
            exclusiveDeleteButton = new Button();
            testMailButton = new Button();
            saveButton = new Button();
            mailGroupBox.SuspendLayout();
            scheduleGroupBox.SuspendLayout();
            licenseGroupBox.SuspendLayout();
            inclusiveGroupBox.SuspendLayout();
            exclusiveGroupBox.SuspendLayout();
            SuspendLayout();
            // 
            // mailGroupBox
            // 
            mailGroupBox.Controls.Add(toLabel);
            mailGroupBox.Controls.Add(toTextBox);
            mailGroupBox.Controls.Add(fromLabel);
            mailGroupBox.Controls.Add(fromTextBox);
            mailGroupBox.Controls.Add(nameLabel);
            mailGroupBox.Controls.Add(nameTextBox);
            mailGroupBox.Controls.Add(smtpLabel);
            mailGroupBox.Controls.Add(smtpTextBox);
            mailGroupBox.Controls.Add(portLabel);
            mailGroupBox.Controls.Add(portUpDown);
            mailGroupBox.Controls.Add(sslCheckBox);
            mailGroupBox.Controls.Add(userLabel);
            mailGroupBox.Controls.Add(userTextBox);
            mailGroupBox.Controls.Add(passwordLabel);
            mailGroupBox.Controls.Add(passwordTextBox);
            mailGroupBox.Location = new System.Drawing.Point(12, 12);
            mailGroupBox.Name = "mailGroupBox";
            mailGroupBox.Size = new System.Drawing.Size(360, 205);
            mailGroupBox.TabIndex = 1;
            mailGroupBox.TabStop = false;
            mailGroupBox.Text = "E-mail";
            // 
            // toLabel
            // 
            toLabel.AutoSize = true;
            toLabel.Location = new System.Drawing.Point(6, 22);
            toLabel.Name = "toLabel";
            toLabel.TabIndex = 2;
            toLabel.Text = "Destination";
            // 
            // toTextBox
            // 
            toTextBox.Location = new System.Drawing.Point(110, 19);
            toTextBox.Name = "toTextBox";
            toTextBox.Size = new System.Drawing.Size(240, 20);
            toTextBox.TabIndex = 3;
            // 
            // fromLabel
            // 
            fromLabel.AutoSize = true;
            fromLabel.Location = new System.Drawing.Point(6, 48);
            fromLabel.Name = "fromLabel";
            fromLabel.TabIndex = 4;
            fromLabel.Text = "Source";
            // 
            // fromTextBox
            // 
            fromTextBox.Location = new System.Drawing.Point(110, 45);
            fromTextBox.Name = "fromTextBox";
            fromTextBox.Size = new System.Drawing.Size(240, 20);
            fromTextBox.TabIndex = 5;
            // 
            // nameLabel
            // 
            nameLabel.AutoSize = true;
            nameLabel.Location = new System.Drawing.Point(6, 74);
            nameLabel.Name = "nameLabel";
            nameLabel.TabIndex = 6;
            nameLabel.Text = "Name";
            // 
            // nameTextBox
            // 
            nameTextBox.Location = new System.Drawing.Point(110, 71);
            nameTextBox.Name = "nameTextBox";
            nameTextBox.Size = new System.Drawing.Size(240, 20);
            nameTextBox.TabIndex = 7;
            // 
            // smtpLabel
            // 
            smtpLabel.AutoSize = true;
            smtpLabel.Location = new System.Drawing.Point(6, 100);
            smtpLabel.Name = "smtpLabel";
            smtpLabel.TabIndex = 8;
            smtpLabel.Text = "SMTP Server";
            // 
            // smtpTextBox
            // 
            smtpTextBox.Location = new System.Drawing.Point(110, 97);
            smtpTextBox.Name = "smtpTextBox";
            smtpTextBox.Size = new System.Drawing.Size(240, 20);
            smtpTextBox.TabIndex = 9;
            // 
            // portLabel
            // 
            portLabel.AutoSize = true;
            portLabel.Location = new System.Drawing.Point(6, 126);
            portLabel.Name = "portLabel";
            portLabel.TabIndex = 10;
            portLabel.Text = "Port";
            // 
            // portUpDown
            // 
            portUpDown.Location = new System.Drawing.Point(110, 124);
            portUpDown.Maximum = new decimal(65535);
            portUpDown.Name = "portUpDown";
            portUpDown.Size = new System.Drawing.Size(70, 20);
            portUpDown.TabIndex = 11;
            // 
            // sslCheckBox
            // 
            sslCheckBox.AutoSize = true;
            sslCheckBox.Location = new System.Drawing.Point(200, 125);
            sslCheckBox.Name = "sslCheckBox";
            sslCheckBox.TabIndex = 12;
            sslCheckBox.Text = "SSL";
            sslCheckBox.UseVisualStyleBackColor = true;
            // 
            // userLabel
            // 
            userLabel.AutoSize = true;
            userLabel.Location = new System.Drawing.Point(6, 152);
            userLabel.Name = "userLabel";
            userLabel.TabIndex = 13;
            userLabel.Text = "User";
            // 
            // userTextBox
            // 
            userTextBox.Location = new System.Drawing.Point(110, 149);
            userTextBox.Name = "userTextBox";
            userTextBox.Size = new System.Drawing.Size(240, 20);
            userTextBox.TabIndex = 14;
            // 
            // passwordLabel
            // 
            passwordLabel.AutoSize = true;
            passwordLabel.Location = new System.Drawing.Point(6, 178);
            passwordLabel.Name = "passwordLabel";
            passwordLabel.TabIndex = 15;
            passwordLabel.Text = "Password";
            // 
            // passwordTextBox
            // 
            passwordTextBox.Location = new System.Drawing.Point(110, 175);
            passwordTextBox.Name = "passwordTextBox";
            passwordTextBox.Size = new System.Drawing.Size(240, 20);
            passwordTextBox.TabIndex = 16;
            passwordTextBox.PasswordChar = '*';
            // 
            // scheduleGroupBox
            // 
            scheduleGroupBox.Controls.Add(minutesLabel);
            scheduleGroupBox.Controls.Add(minutesUpDown);
            scheduleGroupBox.Controls.Add(minutesUnitLabel);
            scheduleGroupBox.Controls.Add(initLabel);
            scheduleGroupBox.Controls.Add(initDateTimePicker);
            scheduleGroupBox.Controls.Add(missedCheckBox);
            scheduleGroupBox.Controls.Add(groupsLabel);
            scheduleGroupBox.Controls.Add(groupsUpDown);
            scheduleGroupBox.Location = new System.Drawing.Point(12, 223);
            scheduleGroupBox.Name = "scheduleGroupBox";
            scheduleGroupBox.Size = new System.Drawing.Size(360, 130);
            scheduleGroupBox.TabIndex = 17;
            scheduleGroupBox.TabStop = false;
            scheduleGroupBox.Text = "Schedule";
            // 
            // minutesLabel
            // 
            minutesLabel.AutoSize = true;
            minutesLabel.Location = new System.Drawing.Point(6, 22);
            minutesLabel.Name = "minutesLabel";
            minutesLabel.TabIndex = 18;
            minutesLabel.Text = "Every:";
            // 
            // minutesUpDown
            // 
            minutesUpDown.Location = new System.Drawing.Point(110, 20);
            minutesUpDown.Maximum = new decimal(int.MaxValue);
            minutesUpDown.Name = "minutesUpDown";
            minutesUpDown.Size = new System.Drawing.Size(70, 20);
            minutesUpDown.TabIndex = 19;
            // 
            // minutesUnitLabel
            // 
            minutesUnitLabel.AutoSize = true;
            minutesUnitLabel.Location = new System.Drawing.Point(186, 22);
            minutesUnitLabel.Name = "minutesUnitLabel";
            minutesUnitLabel.TabIndex = 20;
            minutesUnitLabel.Text = "Minutes";
            // 
            // initLabel
            // 
            initLabel.AutoSize = true;
            initLabel.Location = new System.Drawing.Point(6, 48);
            initLabel.Name = "initLabel";
            initLabel.TabIndex = 21;
            initLabel.Text = "Start from";
            // 
            // initDateTimePicker
            // 
            initDateTimePicker.CustomFormat = "yyyy-MM-dd HH:mm";
            initDateTimePicker.Format = DateTimePickerFormat.Custom;
            initDateTimePicker.Location = new System.Drawing.Point(110, 45);
            initDateTimePicker.Name = "initDateTimePicker";
            initDateTimePicker.Size = new System.Drawing.Size(150, 20);
            initDateTimePicker.TabIndex = 22;
            // 
            // missedCheckBox
            // 
            missedCheckBox.AutoSize = true;
            missedCheckBox.Location = new System.Drawing.Point(9, 73);
            missedCheckBox.Name = "missedCheckBox";
            missedCheckBox.TabIndex = 23;
            missedCheckBox.Text = "Include missed events";
            missedCheckBox.UseVisualStyleBackColor = true;
            // 
            // groupsLabel
            // 
            groupsLabel.AutoSize = true;
            groupsLabel.Location = new System.Drawing.Point(6, 100);
            groupsLabel.Name = "groupsLabel";
            groupsLabel.TabIndex = 24;
            groupsLabel.Text = "Max e-mail groups";
            // 
            // groupsUpDown
            // 
            groupsUpDown.Location = new System.Drawing.Point(110, 98);
            groupsUpDown.Maximum = new decimal(int.MaxValue);
            groupsUpDown.Name = "groupsUpDown";
            groupsUpDown.Size = new System.Drawing.Size(70, 20);
            groupsUpDown.TabIndex = 25;
            // 
            // licenseGroupBox
            // 
            licenseGroupBox.Controls.Add(licenseEmailLabel);
            licenseGroupBox.Controls.Add(licenseEmailTextBox);
            licenseGroupBox.Controls.Add(licenseLabel);
            licenseGroupBox.Controls.Add(licenseTextBox);
            licenseGroupBox.Location = new System.Drawing.Point(12, 359);
            licenseGroupBox.Name = "licenseGroupBox";
            licenseGroupBox.Size = new System.Drawing.Size(360, 80);
            licenseGroupBox.TabIndex = 26;
            licenseGroupBox.TabStop = false;
            licenseGroupBox.Text = "License";
            // 
            // licenseEmailLabel
            // 
            licenseEmailLabel.AutoSize = true;
            licenseEmailLabel.Location = new System.Drawing.Point(6, 22);
            licenseEmailLabel.Name = "licenseEmailLabel";
            licenseEmailLabel.TabIndex = 27;
            licenseEmailLabel.Text = "E-mail";
            // 
            // licenseEmailTextBox
            // 
            licenseEmailTextBox.Location = new System.Drawing.Point(110, 19);
            licenseEmailTextBox.Name = "licenseEmailTextBox";
            licenseEmailTextBox.Size = new System.Drawing.Size(240, 20);
            licenseEmailTextBox.TabIndex = 28;
            // 
            // licenseLabel
            // 
            licenseLabel.AutoSize = true;
            licenseLabel.Location = new System.Drawing.Point(6, 48);
            licenseLabel.Name = "licenseLabel";
            licenseLabel.TabIndex = 29;
            licenseLabel.Text = "License";
            // 
            // licenseTextBox
            // 
            licenseTextBox.Location = new System.Drawing.Point(110, 45);
            licenseTextBox.Name = "licenseTextBox";
            licenseTextBox.Size = new System.Drawing.Size(240, 20);
            licenseTextBox.TabIndex = 30;
            // 
            // inclusiveGroupBox
            // 
            inclusiveGroupBox.Controls.Add(inclusiveListBox);
            inclusiveGroupBox.Controls.Add(inclusiveNewButton);
            inclusiveGroupBox.Controls.Add(inclusiveEditButton);
            inclusiveGroupBox.Controls.Add(inclusiveDeleteButton);
            inclusiveGroupBox.Location = new System.Drawing.Point(378, 12);
            inclusiveGroupBox.Name = "inclusiveGroupBox";
            inclusiveGroupBox.Size = new System.Drawing.Size(300, 210);
            inclusiveGroupBox.TabIndex = 31;
            inclusiveGroupBox.TabStop = false;
            inclusiveGroupBox.Text = "Inclusive filters";
            // 
            // inclusiveListBox
            // 
            inclusiveListBox.FormattingEnabled = true;
            inclusiveListBox.Location = new System.Drawing.Point(6, 19);
            inclusiveListBox.Name = "inclusiveListBox";
            inclusiveListBox.Size = new System.Drawing.Size(288, 147);
            inclusiveListBox.TabIndex = 32;
            // 
            // inclusiveNewButton
            // 
            inclusiveNewButton.Location = new System.Drawing.Point(6, 176);
            inclusiveNewButton.Name = "inclusiveNewButton";
            inclusiveNewButton.Size = new System.Drawing.Size(75, 23);
            inclusiveNewButton.TabIndex = 33;
            inclusiveNewButton.Text = "New";
            inclusiveNewButton.UseVisualStyleBackColor = true;
            inclusiveNewButton.Click += new System.EventHandler(inclusiveNewButton_Click);
            // 
            // inclusiveEditButton
            // 
            inclusiveEditButton.Location = new System.Drawing.Point(112, 176);
            inclusiveEditButton.Name = "inclusiveEditButton";
            inclusiveEditButton.Size = new System.Drawing.Size(75, 23);
            inclusiveEditButton.TabIndex = 34;
            inclusiveEditButton.Text = "Edit";
            inclusiveEditButton.UseVisualStyleBackColor = true;
            inclusiveEditButton.Click += new System.EventHandler(inclusiveEditButton_Click);
            // 
            // inclusiveDeleteButton
            // 
            inclusiveDeleteButton.Location = new System.Drawing.Point(219, 176);
            inclusiveDeleteButton.Name = "inclusiveDeleteButton";
            inclusiveDeleteButton.Size = new System.Drawing.Size(75, 23);
            inclusiveDeleteButton.TabIndex = 35;
            inclusiveDeleteButton.Text = "Delete";
            inclusiveDeleteButton.UseVisualStyleBackColor = true;
            inclusiveDeleteButton.Click += new System.EventHandler(inclusiveDeleteButton_Click);
            // 
            // exclusiveGroupBox
            // 
            exclusiveGroupBox.Controls.Add(exclusiveListBox);
            exclusiveGroupBox.Controls.Add(exclusiveNewButton);
            exclusiveGroupBox.Controls.Add(exclusiveEditButton);
            exclusiveGroupBox.Controls.Add(exclusiveDeleteButton);
            exclusiveGroupBox.Location = new System.Drawing.Point(378, 229);
            exclusiveGroupBox.Name = "exclusiveGroupBox";
            exclusiveGroupBox.Size = new System.Drawing.Size(300, 210);
            exclusiveGroupBox.TabIndex = 36;
            exclusiveGroupBox.TabStop = false;
            exclusiveGroupBox.Text = "Exclusive filters";
            // 
            // exclusiveListBox
            // 
            exclusiveListBox.FormattingEnabled = true;
            exclusiveListBox.Location = new System.Drawing.Point(6, 19);
            exclusiveListBox.Name = "exclusiveListBox";
            exclusiveListBox.Size = new System.Drawing.Size(288, 147);
            exclusiveListBox.TabIndex = 37;
            // 
            // exclusiveNewButton
            // 
            exclusiveNewButton.Location = new System.Drawing.Point(6, 176);
            exclusiveNewButton.Name = "exclusiveNewButton";
            exclusiveNewButton.Size = new System.Drawing.Size(75, 23);
            exclusiveNewButton.TabIndex = 38;
            exclusiveNewButton.Text = "New";
            exclusiveNewButton.UseVisualStyleBackColor = true;
            exclusiveNewButton.Click += new System.EventHandler(exclusiveNewButton_Click);
            // 
            // exclusiveEditButton
            // 
            exclusiveEditButton.Location = new System.Drawing.Point(112, 176);
            exclusiveEditButton.Name = "exclusiveEditButton";
            exclusiveEditButton.Size = new System.Drawing.Size(75, 23);
            exclusiveEditButton.TabIndex = 39;
            exclusiveEditButton.Text = "Edit";
            exclusiveEditButton.UseVisualStyleBackColor = true;
            exclusiveEditButton.Click += new System.EventHandler(exclusiveEditButton_Click);
            // 
            // exclusiveDeleteButton
            // 
            exclusiveDeleteButton.Location = new System.Drawing.Point(219, 176);
            exclusiveDeleteButton.Name = "exclusiveDeleteButton";
            exclusiveDeleteButton.Size = new System.Drawing.Size(75, 23);
            exclusiveDeleteButton.TabIndex = 40;
            exclusiveDeleteButton.Text = "Delete";
            exclusiveDeleteButton.UseVisualStyleBackColor = true;
            exclusiveDeleteButton.Click += new System.EventHandler(exclusiveDeleteButton_Click);
            // 
            // testMailButton
            // 
            testMailButton.Location = new System.Drawing.Point(12, 450);
            testMailButton.Name = "testMailButton";
            testMailButton.Size = new System.Drawing.Size(150, 23);
            testMailButton.TabIndex = 41;
            testMailButton.Text = "Send test mail";
            testMailButton.UseVisualStyleBackColor = true;
            testMailButton.Click += new System.EventHandler(testMailButton_Click);
            // 
            // saveButton
            // 
            saveButton.Location = new System.Drawing.Point(603, 450);
            saveButton.Name = "saveButton";
            saveButton.Size = new System.Drawing.Size(75, 23);
            saveButton.TabIndex = 42;
            saveButton.Text = "Save";
            saveButton.UseVisualStyleBackColor = true;
            saveButton.Click += new System.EventHandler(saveButton_Click);
            // 
            // ConfigForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(690, 485);
            Controls.Add(mailGroupBox);
            Controls.Add(scheduleGroupBox);
            Controls.Add(licenseGroupBox);
            Controls.Add(inclusiveGroupBox);
            Controls.Add(exclusiveGroupBox);
            Controls.Add(testMailButton);
            Controls.Add(saveButton);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ConfigForm";
            Text = "Configuration";
            mailGroupBox.ResumeLayout(false);
            mailGroupBox.PerformLayout();
            scheduleGroupBox.ResumeLayout(false);
            scheduleGroupBox.PerformLayout();
            licenseGroupBox.ResumeLayout(false);
            licenseGroupBox.PerformLayout();
            inclusiveGroupBox.ResumeLayout(false);
            inclusiveGroupBox.PerformLayout();
            exclusiveGroupBox.ResumeLayout(false);
            exclusiveGroupBox.PerformLayout();
            ResumeLayout(false);
        }

        private GroupBox mailGroupBox;
        private Label toLabel;
        private TextBox toTextBox;
        private Label fromLabel;
        private TextBox fromTextBox;
        private Label nameLabel;
        private TextBox nameTextBox;
        private Label smtpLabel;
        private TextBox smtpTextBox;
        private Label portLabel;
        private NumericUpDown portUpDown;
        private CheckBox sslCheckBox;
        private Label userLabel;
        private TextBox userTextBox;
        private Label passwordLabel;
        private TextBox passwordTextBox;
        private GroupBox scheduleGroupBox;
        private Label minutesLabel;
        private NumericUpDown minutesUpDown;
        private Label minutesUnitLabel;
        private Label initLabel;
        private DateTimePicker initDateTimePicker;
        private CheckBox missedCheckBox;
        private Label groupsLabel;
        private NumericUpDown groupsUpDown;
        private GroupBox licenseGroupBox;
        private Label licenseEmailLabel;
        private TextBox licenseEmailTextBox;
        private Label licenseLabel;
        private TextBox licenseTextBox;
        private GroupBox inclusiveGroupBox;
        private ListBox inclusiveListBox;
        private Button inclusiveNewButton;
        private Button inclusiveEditButton;
        private Button inclusiveDeleteButton;
        private GroupBox exclusiveGroupBox;
        private ListBox exclusiveListBox;
        private Button exclusiveNewButton;
        private Button exclusiveEditButton;
        private Button exclusiveDeleteButton;
        private Button testMailButton;
        private Button saveButton;

        #endregion

        public ConfigForm()
        {
            InitializeComponent();

            Text = Localization.Configuration;
            mailGroupBox.Text = Localization.Email;
            toLabel.Text = Localization.Destination + ":";
            fromLabel.Text = Localization.Source + ":";
            nameLabel.Text = Localization.NameToShow + ":";
            smtpLabel.Text = Localization.SMTPServer + ":";
            portLabel.Text = Localization.SMTPPort + ":";
            sslCheckBox.Text = Localization.SSL;
            userLabel.Text = Localization.User + ":";
            passwordLabel.Text = Localization.Password + ":";
            scheduleGroupBox.Text = Localization.Schedule;
            minutesLabel.Text = Localization.SendMailEveryMinutes;
            minutesUnitLabel.Text = Localization.Minutes;
            initLabel.Text = Localization.StartingDate + ":";
            missedCheckBox.Text = Localization.IncludeMissedEvents;
            groupsLabel.Text = Localization.MaxGroups + ":";
            licenseGroupBox.Text = Localization.License;
            licenseEmailLabel.Text = Localization.Email;
            licenseLabel.Text = Localization.License + ":";
            inclusiveGroupBox.Text = Localization.InclusiveFilters;
            exclusiveGroupBox.Text = Localization.ExclusiveFilters;
            inclusiveNewButton.Text = exclusiveNewButton.Text = Localization.New;
            inclusiveEditButton.Text = exclusiveEditButton.Text = Localization.Edit;
            inclusiveDeleteButton.Text = exclusiveDeleteButton.Text = Localization.Delete;
            testMailButton.Text = Localization.SendTestMail;
            saveButton.Text = Localization.Save;
        }

        /// <summary>
        /// Reads the settings over the pipe and fills the dialog. False, and nothing to show, when
        /// either call fails.
        /// </summary>
        public bool loadConfig()
        {
            mailConfig = Program.GetMailConfig();
            filterConfig = Program.GetFilterConfig();
            if (mailConfig == null || filterConfig == null)
            {
                return false;
            }

            toTextBox.Text = mailConfig.ToEmailAddress;
            fromTextBox.Text = mailConfig.FromEmailAddress;
            nameTextBox.Text = mailConfig.FromName;
            smtpTextBox.Text = mailConfig.SmtpServer;
            portUpDown.Value = mailConfig.SmtpPort;
            sslCheckBox.Checked = mailConfig.SSL;
            userTextBox.Text = mailConfig.User;
            passwordTextBox.Text = mailConfig.Password;
            minutesUpDown.Value = mailConfig.MinutesToSend;
            // The service's default start, DateTime.MinValue, is before the first date the picker holds.
            initDateTimePicker.Value = mailConfig.InitDateTime < DateTimePicker.MinimumDateTime ? DateTime.Now : mailConfig.InitDateTime;
            missedCheckBox.Checked = mailConfig.MissedEvents;
            groupsUpDown.Value = mailConfig.EventGroups;
            licenseEmailTextBox.Text = mailConfig.LicenseEmail;
            licenseTextBox.Text = mailConfig.License;

            // A list missing from the message arrives as null.
            inclusiveFilters = filterConfig.inclusive_filters ?? new List<Filter>();
            exclusiveFilters = filterConfig.exclusive_filters ?? new List<Filter>();
            ShowFilters(inclusiveListBox, inclusiveFilters);
            ShowFilters(exclusiveListBox, exclusiveFilters);
            return true;
        }

        private static void ShowFilters(ListBox listBox, List<Filter> filters)
        {
            string[] levelNames = { Localization.Critical, Localization.Error, Localization.Warning, Localization.Information };
            listBox.Items.Clear();
            foreach (Filter filter in filters)
            {
                var levels = new List<string>();
                if (filter.levels != null)
                {
                    foreach (int level in filter.levels)
                    {
                        levels.Add(levelNames[level - 1]);
                    }
                }
                listBox.Items.Add(filter.logName + " (" + String.Join(", ", levels.ToArray()) + ")");
            }
        }

        private static void NewFilter(ListBox listBox, List<Filter> filters)
        {
            using (var form = new NewFilterForm())
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    filters.Add(form.filter);
                    ShowFilters(listBox, filters);
                }
            }
        }

        /// <summary>
        /// NewFilterForm builds a new filter on Save, which takes the edited one's place.
        /// </summary>
        private static void EditFilter(ListBox listBox, List<Filter> filters)
        {
            int index = listBox.SelectedIndex;
            if (index < 0)
            {
                MessageBox.Show(Localization.SelectFilter, Localization.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            using (var form = new NewFilterForm())
            {
                form.filter = filters[index];
                form.SetEditFilter();
                if (form.ShowDialog() == DialogResult.OK)
                {
                    filters[index] = form.filter;
                    ShowFilters(listBox, filters);
                }
            }
        }

        private static void DeleteFilter(ListBox listBox, List<Filter> filters)
        {
            int index = listBox.SelectedIndex;
            if (index < 0)
            {
                MessageBox.Show(Localization.SelectFilter, Localization.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            filters.RemoveAt(index);
            ShowFilters(listBox, filters);
        }

        private void inclusiveNewButton_Click(object sender, EventArgs e)
        {
            NewFilter(inclusiveListBox, inclusiveFilters);
        }

        private void inclusiveEditButton_Click(object sender, EventArgs e)
        {
            EditFilter(inclusiveListBox, inclusiveFilters);
        }

        private void inclusiveDeleteButton_Click(object sender, EventArgs e)
        {
            DeleteFilter(inclusiveListBox, inclusiveFilters);
        }

        private void exclusiveNewButton_Click(object sender, EventArgs e)
        {
            NewFilter(exclusiveListBox, exclusiveFilters);
        }

        private void exclusiveEditButton_Click(object sender, EventArgs e)
        {
            EditFilter(exclusiveListBox, exclusiveFilters);
        }

        private void exclusiveDeleteButton_Click(object sender, EventArgs e)
        {
            DeleteFilter(exclusiveListBox, exclusiveFilters);
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            mailConfig.ToEmailAddress = toTextBox.Text;
            mailConfig.FromEmailAddress = fromTextBox.Text;
            mailConfig.FromName = nameTextBox.Text;
            mailConfig.SmtpServer = smtpTextBox.Text;
            mailConfig.SmtpPort = (int)portUpDown.Value;
            mailConfig.SSL = sslCheckBox.Checked;
            mailConfig.User = userTextBox.Text;
            mailConfig.Password = passwordTextBox.Text;
            mailConfig.MinutesToSend = (int)minutesUpDown.Value;
            mailConfig.InitDateTime = initDateTimePicker.Value;
            mailConfig.MissedEvents = missedCheckBox.Checked;
            mailConfig.EventGroups = (int)groupsUpDown.Value;
            mailConfig.LicenseEmail = licenseEmailTextBox.Text;
            mailConfig.License = licenseTextBox.Text;
            filterConfig.inclusive_filters = inclusiveFilters;
            filterConfig.exclusive_filters = exclusiveFilters;

            bool mailSaved = Program.SetMailConfig(mailConfig);
            bool filtersSaved = Program.SetFilterConfig(filterConfig);
            if (mailSaved && filtersSaved)
            {
                MessageBox.Show(Localization.ConfigurationSaved, Localization.Configuration, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(Localization.ConfigurationSaveError, Localization.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Program.UpdateTray();
        }

        /// <summary>
        /// The service sends with its saved settings; the message names the ones shown here.
        /// </summary>
        private void testMailButton_Click(object sender, EventArgs e)
        {
            if (Program.SendTestMail())
            {
                MessageBox.Show(Localization.MailSended, Localization.SendTestMail, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(String.Format(Localization.MailError, smtpTextBox.Text, portUpDown.Value, userTextBox.Text, passwordTextBox.Text), Localization.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
