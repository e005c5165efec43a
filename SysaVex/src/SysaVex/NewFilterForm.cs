/*
 * A dialog for creating or editing an event log filter. The constructor swaps the designer's
 * English captions for localized ones and fills the log list from the local event log session. For
 * editing, the caller sets the filter field and then calls SetEditFilter, which copies the filter
 * into the controls as comma-joined text. On Save, createButton_Click checks the input, parses
 * each text box into a list on a fresh filter object, stores it back in the filter field and ends
 * the dialog with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Forms;
using SysaVex.Resources;

namespace SysaVex
{
    public class NewFilterForm : Form
    {
        private IContainer components;

        /// <summary>
        /// Holds the filter to edit on the way in and the built filter on the way out. A list left
        /// null means no value was entered for that field, which the dialog's own caption describes
        /// as filtering by all.
        /// </summary>
        public GalroNix.Filter filter;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Every caption and item list set here is overwritten in the constructor, so changing
        /// texts here has no effect at run time. Only layout, sizes and tab order matter.
        /// </summary>
        private void InitializeComponent()
        {
            logCombo = new ComboBox();
            label1 = new Label();
            label2 = new Label();
            levelsCheckedListBox = new CheckedListBox();
            label3 = new Label();
            categoriesTextBox = new TextBox();
            label4 = new Label();
            idsTextBox = new TextBox();
            label5 = new Label();
            sourcesTextBox = new TextBox();
            label6 = new Label();
            usersTextBox = new TextBox();
            label7 = new Label();
            computersTextBox = new TextBox();
            createButton = new Button();
            label8 = new Label();
            groupBox1 = new GroupBox();
            label9 = new Label();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // logCombo
            // 
            logCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            logCombo.FormattingEnabled = true;
            logCombo.Items.AddRange(new object[] {
            "Application",
            "Security",
            "Setup",
            "System",
            "Custom"});
            logCombo.Location = new System.Drawing.Point(70, 12);
            logCombo.Name = "logCombo";
            logCombo.Size = new System.Drawing.Size(391, 21);
            logCombo.TabIndex = 0;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(12, 15);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(28, 13);
            label1.TabIndex = 1;
            label1.Text = "Log:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(6, 41);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(41, 13);
            label2.TabIndex = 2;
            label2.Text = "Levels:";
            // 
            // levelsCheckedListBox
            // 
            levelsCheckedListBox.BackColor = System.Drawing.SystemColors.Control;
            levelsCheckedListBox.BorderStyle = BorderStyle.None;
            levelsCheckedListBox.FormattingEnabled = true;
            levelsCheckedListBox.Items.AddRange(new object[] {
            "Critical",
            "Error",
            "Warning",
            "Information"});
            levelsCheckedListBox.Location = new System.Drawing.Point(72, 19);
            levelsCheckedListBox.Name = "levelsCheckedListBox";
            levelsCheckedListBox.Size = new System.Drawing.Size(179, 60);
            levelsCheckedListBox.TabIndex = 2;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(6, 131);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(60, 13);
            label3.TabIndex = 4;
            label3.Text = "Categories:";
            // 
            // categoriesTextBox
            // 
            categoriesTextBox.Location = new System.Drawing.Point(72, 128);
            categoriesTextBox.Name = "categoriesTextBox";
            categoriesTextBox.Size = new System.Drawing.Size(368, 20);
            categoriesTextBox.TabIndex = 3;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(6, 157);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(26, 13);
            label4.TabIndex = 6;
            label4.Text = "Id\'s:";
            // 
            // idsTextBox
            // 
            idsTextBox.Location = new System.Drawing.Point(72, 154);
            idsTextBox.Name = "idsTextBox";
            idsTextBox.Size = new System.Drawing.Size(368, 20);
            idsTextBox.TabIndex = 4;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(6, 183);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(49, 13);
            label5.TabIndex = 8;
            label5.Text = "Sources:";
            // 
            // sourcesTextBox
            // 
            sourcesTextBox.Location = new System.Drawing.Point(72, 180);
            sourcesTextBox.Name = "sourcesTextBox";
            sourcesTextBox.Size = new System.Drawing.Size(368, 20);
            sourcesTextBox.TabIndex = 5;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(6, 209);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(37, 13);
            label6.TabIndex = 10;
            label6.Text = "Users:";
            // 
            // usersTextBox
            // 
            usersTextBox.Location = new System.Drawing.Point(72, 206);
            usersTextBox.Name = "usersTextBox";
            usersTextBox.Size = new System.Drawing.Size(368, 20);
            usersTextBox.TabIndex = 6;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(6, 235);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(60, 13);
            label7.TabIndex = 12;
            label7.Text = "Computers:";
            // 
            // computersTextBox
            // 
            computersTextBox.Location = new System.Drawing.Point(72, 232);
            computersTextBox.Name = "computersTextBox";
            computersTextBox.Size = new System.Drawing.Size(368, 20);
            computersTextBox.TabIndex = 7;
            // 
            // createButton
            // 
            createButton.Location = new System.Drawing.Point(199, 312);
            createButton.Name = "createButton";
            createButton.Size = new System.Drawing.Size(75, 23);
            createButton.TabIndex = 14;
            createButton.Text = "Save";
            createButton.UseVisualStyleBackColor = true;
            createButton.Click += new System.EventHandler(createButton_Click);
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(6, 93);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(154, 13);
            label8.TabIndex = 15;
            label8.Text = "Leave fields blank to filter by all";
            // 
            // groupBox1
            // 
            groupBox1.BackColor = System.Drawing.SystemColors.Control;
            groupBox1.Controls.Add(label9);
            groupBox1.Controls.Add(label8);
            groupBox1.Controls.Add(levelsCheckedListBox);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(categoriesTextBox);
            groupBox1.Controls.Add(computersTextBox);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(label7);
            groupBox1.Controls.Add(idsTextBox);
            groupBox1.Controls.Add(usersTextBox);
            groupBox1.Controls.Add(label5);
            groupBox1.Controls.Add(label6);
            groupBox1.Controls.Add(sourcesTextBox);
            groupBox1.Location = new System.Drawing.Point(15, 39);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(446, 267);
            groupBox1.TabIndex = 16;
            groupBox1.TabStop = false;
            groupBox1.Text = "Filters";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new System.Drawing.Point(6, 106);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(160, 13);
            label9.TabIndex = 16;
            label9.Text = "Separate values by semicolon (,)";
            // 
            // NewFilterForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(473, 343);
            Controls.Add(groupBox1);
            Controls.Add(createButton);
            Controls.Add(label1);
            Controls.Add(logCombo);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "NewFilterForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "New Filter";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        private ComboBox logCombo;
        private Label label1;
        private Label label2;
        private CheckedListBox levelsCheckedListBox;
        private Label label3;
        private TextBox categoriesTextBox;
        private Label label4;
        private TextBox idsTextBox;
        private Label label5;
        private TextBox sourcesTextBox;
        private Label label6;
        private TextBox usersTextBox;
        private Label label7;
        private TextBox computersTextBox;
        private Button createButton;
        private Label label8;
        private GroupBox groupBox1;
        private Label label9;

        #endregion

        public NewFilterForm()
        {
            InitializeComponent();

            // These assignments must follow InitializeComponent, because that method sets fixed
            // English text that would otherwise overwrite them.
            Text = Localization.NewFilter;
            label1.Text = Localization.Log + ":";
            groupBox1.Text = Localization.Filters + ":";
            label2.Text = Localization.Levels + ":";
            label8.Text = Localization.LeaveBlank;
            label9.Text = Localization.SeparateValues;
            label3.Text = Localization.Categories + ":";
            label4.Text = Localization.Ids + ":";
            label5.Text = Localization.Sources + ":";
            label6.Text = Localization.Users + ":";
            label7.Text = Localization.Computers + ":";
            createButton.Text = Localization.Save;

            // The designer's English level names are replaced with the localized ones. Their order
            // must stay Critical, Error, Warning, Information to match the numbers 1 to 4.
            levelsCheckedListBox.Items.Clear();
            levelsCheckedListBox.Items.AddRange(new object[]
                                                    {
                                                        Localization.Critical,
                                                        Localization.Error,
                                                        Localization.Warning,
                                                        Localization.Information
                                                    });

            // Names are gathered into a list first so the combo is filled with a single AddRange
            // after the session is disposed.
            var logs = new List<string>();
            // The design-time log list is replaced by the log names found on this machine. If the
            // session cannot be opened, the constructor throws before the form is shown.
            using (var session = new EventLogSession())
            {
                // GetLogNames returns every log and channel registered on the local machine, not
                // only the four classic logs, so the combo can hold many entries.
                foreach (var log in session.GetLogNames())
                {
                    logs.Add(log);
                }
            }

            logCombo.Items.Clear();
            logCombo.Items.AddRange(logs.ToArray());
        }

        /// <summary>
        /// Call this after setting filter and before showing the form. When filter is null the form
        /// closes at once.
        /// </summary>
        public void SetEditFilter()
        {
            if (filter == null)
            {
                Close();
                return;
            }

            // Only the edit path changes the title. A new filter keeps the NewFilter caption set
            // in the constructor.
            Text = Localization.EditFilter;

            // If the saved log name is not in the current list, nothing is selected and Save is
            // refused until a log is picked.
            logCombo.SelectedItem = filter.logName;

            // A null list leaves its control unchecked or blank, so a field that was never set
            // stays unset when the filter is saved again.
            if (filter.levels != null)
            {
                foreach (int level in filter.levels)
                {
                    // Level values run 1 to 4 (Critical, Error, Warning, Information), so value
                    // minus one is the list index. For example, Warning is 3 and maps to row 2.
                    // Any other stored value makes SetItemChecked throw.
                    levelsCheckedListBox.SetItemChecked(level - 1, true);
                }
            }
            if (filter.categories != null)
            {
                foreach (int category in filter.categories)
                {
                    // Every value gets a trailing comma, for example "4,7,". On save the empty
                    // piece after the last comma fails Convert.ToInt32 and is dropped by the empty
                    // catch.
                    categoriesTextBox.Text += category + ",";
                }
            }
            if (filter.ids != null)
            {
                foreach (long id in filter.ids)
                {
                    idsTextBox.Text += id + ",";
                }
            }
            if (filter.sources != null)
            {
                foreach (string source in filter.sources)
                {
                    // Values are rejoined with commas and split on commas again at save time, so a
                    // stored source that contains a comma comes back as two sources. For string
                    // fields, the empty piece after the trailing comma is dropped by the length
                    // check.
                    sourcesTextBox.Text += source + ",";
                }
            }
            if (filter.users != null)
            {
                foreach (string user in filter.users)
                {
                    usersTextBox.Text += user + ",";
                }
            }
            if (filter.computers != null)
            {
                foreach (string computer in filter.computers)
                {
                    computersTextBox.Text += computer + ",";
                }
            }
        }

        /// <summary>
        /// Returns early without closing when no log is selected or no level is checked. In those
        /// cases an error box is shown and the dialog stays open.
        /// </summary>
        private void createButton_Click(object sender, EventArgs e)
        {
            // The combo uses DropDownList style, so SelectedItem is either null or one of the log
            // names returned by the session.
            if (logCombo.SelectedItem == null || logCombo.SelectedItem.Equals(""))
            {
                MessageBox.Show(Localization.SelectLog, Localization.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // At least one level is required, so a saved filter never has an empty levels list,
            // unlike the text fields, which may be null.
            if (levelsCheckedListBox.CheckedItems == null || levelsCheckedListBox.CheckedItems.Count == 0)
            {
                MessageBox.Show(Localization.CheckLevel, Localization.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A new filter object is built on every save, so the one passed in for editing is
            // replaced rather than changed. The caller must read the filter field after
            // DialogResult.OK.
            filter = new GalroNix.Filter
                         {
                             logName = logCombo.SelectedItem.ToString(),
                             levels = new List<int>()
                         };
            // Checked items are matched back to numbers by their localized text, so these strings
            // must be the same ones the constructor put in the list.
            foreach (string level in levelsCheckedListBox.CheckedItems)
            {
                // CheckedItems is enumerated in list order, so checking Information and then
                // Critical still yields levels [1, 4]. A checked string that matches none of the
                // four localized names adds nothing.
                if (level.Equals(Localization.Critical))
                {
                    filter.levels.Add(1);
                }
                else
                {
                    if (level.Equals(Localization.Error))
                    {
                        filter.levels.Add(2);
                    }
                    else
                    {
                        if (level.Equals(Localization.Warning))
                        {
                            filter.levels.Add(3);
                        }
                        else
                        {
                            if (level.Equals(Localization.Information))
                            {
                                filter.levels.Add(4);
                            }
                        }
                    }
                }
            }
            // Tokens that fail to parse are skipped without a message. A field holding only bad
            // tokens still produces an empty list rather than null.
            if (categoriesTextBox.Text.Length > 0)
            {
                // The list is created whenever the box has any text, including spaces only. For
                // example, "3, x ,5" gives [3, 5], and "  " gives an empty list.
                filter.categories = new List<int>();
                foreach (string category in categoriesTextBox.Text.Split(','))
                {
                    try
                    {
                        // Convert.ToInt32 throws on non-numeric text and on values outside the int
                        // range. For example, 99999999999 is dropped here but would be kept in the
                        // ids field, which is parsed as long.
                        filter.categories.Add(Convert.ToInt32(category.Trim()));
                    }
                    catch
                    {
                    }
                }
            }
            // Ids are parsed as long, as the edit view shows them.
            if (idsTextBox.Text.Length > 0)
            {
                filter.ids = new List<long>();
                foreach (string id in idsTextBox.Text.Split(','))
                {
                    try
                    {
                        filter.ids.Add(Convert.ToInt64(id.Trim()));
                    }
                    catch
                    {
                    }
                }
            }
            // Empty and whitespace-only pieces are left out, so "a,,b, " yields two sources. Users
            // and computers below follow the same rule.
            if (sourcesTextBox.Text.Length > 0)
            {
                // The string fields are trimmed, so " app , svc" is saved as ["app", "svc"]. Case
                // is kept exactly as typed.
                filter.sources = new List<string>();
                foreach (string source in sourcesTextBox.Text.Split(','))
                {
                    try
                    {
                        string s = source.Trim();
                        if (s.Length > 0)
                        {
                            filter.sources.Add(s);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            if (usersTextBox.Text.Length > 0)
            {
                filter.users = new List<string>();
                foreach (string user in usersTextBox.Text.Split(','))
                {
                    try
                    {
                        string u = user.Trim();
                        if (u.Length > 0)
                        {
                            filter.users.Add(u);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            if (computersTextBox.Text.Length > 0)
            {
                filter.computers = new List<string>();
                foreach (string computer in computersTextBox.Text.Split(','))
                {
                    try
                    {
                        string c = computer.Trim();
                        if (c.Length > 0)
                        {
                            filter.computers.Add(c);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // DialogResult stays unset on every validation failure, so the caller sees OK only
            // when a filter was built.
            DialogResult = DialogResult.OK;
            // Setting DialogResult on a form shown with ShowDialog already ends the modal loop.
            // Close also ends the form when it was shown without ShowDialog, and in both cases the
            // caller reads the filter field afterwards.
            Close();
        }
    }
}
