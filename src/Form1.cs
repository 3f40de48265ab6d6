/*
 * Builds the window in code with four text fields, three buttons, a record list and a log box, and
 * wires each button to a DataClass call whose result text goes into the log. Get Records fills
 * recordList. Update Records first fetches the public IP, then passes it to ChangeDomainRecords
 * together with the list Get Records filled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cloudflare_Dynamic_IP
{
    public partial class Form1 : Form
    {
        private TextBox tokenBox, emailBox, zoneBox, ipBox;
        private ListView recordList;
        private ListBox logList;

        public Form1()
        {
            InitializeComponent();
        }

        #region Layout

        /// <summary>
        /// Puts the caption label in the left column, 3 pixels lower so it lines up with the box's
        /// text, and returns the box so the caller can keep a reference to it.
        /// </summary>
        private TextBox AddField(string caption, int top)
        {
            Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), AutoSize = true });
            TextBox box = new TextBox { Location = new Point(100, top), Width = 320 };
            Controls.Add(box);
            return box;
        }

        /// <summary>
        /// All buttons share the row at y=136, just below the four fields, which start at y=12 and
        /// are spaced 30 pixels apart.
        /// </summary>
        private void AddButton(string caption, int left, EventHandler click)
        {
            Button button = new Button { Text = caption, Location = new Point(left, 136), Width = 120 };
            button.Click += click;
            Controls.Add(button);
        }

        private void InitializeComponent()
        {
            Text = "Dynamic IP";
            ClientSize = new Size(760, 500);
            tokenBox = AddField("API Token", 12);
            emailBox = AddField("E-mail", 42);
            zoneBox = AddField("Zone", 72);
            ipBox = AddField("Public IP", 102);
            ipBox.ReadOnly = true;
            AddButton("Get IP", 12, GetIpButton_Click);
            AddButton("Get Records", 140, GetRecordsButton_Click);
            AddButton("Update Records", 268, UpdateRecordsButton_Click);
            recordList = new ListView { View = View.Details, FullRowSelect = true, Location = new Point(12, 170), Size = new Size(736, 200) };
            foreach (string column in new string[] { "ID", "Zone", "Name", "Type", "Content", "Service Mode" })
            {
                recordList.Columns.Add(column, 120);
            }
            logList = new ListBox { Location = new Point(12, 380), Size = new Size(736, 108), HorizontalScrollbar = true };
            Controls.Add(recordList);
            Controls.Add(logList);
        }

        #endregion Layout

        #region Events

        private async void GetIpButton_Click(object sender, EventArgs e)
        {
            ipBox.Text = await DataClass.GetPublicIP();
            logList.Items.Add(ipBox.Text);
        }

        private async void GetRecordsButton_Click(object sender, EventArgs e)
        {
            logList.Items.Add(await DataClass.GetDomainRecords(tokenBox.Text, emailBox.Text, zoneBox.Text, recordList));
        }

        private async void UpdateRecordsButton_Click(object sender, EventArgs e)
        {
            ipBox.Text = await DataClass.GetPublicIP();
            // GetPublicIP reports failure as text beginning with "Error" instead of throwing, so
            // this check stops that message from being sent on as the new record content.
            if (ipBox.Text.StartsWith("Error"))
            {
                logList.Items.Add(ipBox.Text);
                return;
            }
            logList.Items.AddRange(await DataClass.ChangeDomainRecords(tokenBox.Text, emailBox.Text, zoneBox.Text, recordList, ipBox.Text));
        }

        #endregion Events
    }
}
