/*
 * Checks DataClass against a local stub service using fixed credentials, filling new ListViews and
 * reading their rows back as plain text. The update test loads the records before changing them
 * and reloads them afterwards to see what the stub now returns.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Cloudflare_Dynamic_IP;
using Xunit;

namespace Tests
{
    // Runs against stubs/cloudflare_stub.py on 127.0.0.1:8053, with the account of stubs/zone.json.
    public class DataClassTests
    {
        /// <summary>
        /// These must match the account held by the stub; the bad-token test swaps in an empty
        /// token.
        /// </summary>
        private const string Token = "stub-token", Email = "admin@example.com", Zone = "example.com";

        static DataClassTests()
        {
            // No message loop runs here, so awaits must not be posted back to a WinForms context.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        /// <summary>
        /// Flattens an item into its column texts, starting with the item's own text, in the order
        /// ID, Zone, Name, Type, Content, Service Mode.
        /// </summary>
        private static string[] Row(ListViewItem item)
        {
            return item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
        }

        [Fact]
        public async Task GetPublicIPReadsTheAddressFromTheCheckPage()
        {
            Assert.Equal("127.0.0.1", await DataClass.GetPublicIP());
        }

        [Fact]
        public async Task GetDomainRecordsFillsTheListInColumnOrder()
        {
            ListView list = new ListView();
            // This placeholder must be gone after loading, which shows the list is cleared before
            // it is filled.
            list.Items.Add("stale");

            Assert.Equal("Finished! Got Domain Records!", await DataClass.GetDomainRecords(Token, Email, Zone, list));

            Assert.Equal(new[] { "101", "102", "103", "104", "105" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal(new[] { "103", "example.com", "blog.example.com", "CNAME", "example.com", "0" }, Row(list.Items[2]));
            // The Service Mode column is index 5; the first record reads "1", while the CNAME row
            // above reads "0".
            Assert.Equal("1", list.Items[0].SubItems[5].Text);
        }

        [Fact]
        public async Task GetDomainRecordsWithABadTokenReportsAndKeepsTheList()
        {
            ListView list = new ListView();
            // After a failed load, this item is still the only entry, so an error leaves the
            // current list untouched.
            list.Items.Add("kept");

            string message = await DataClass.GetDomainRecords("", Email, Zone, list);

            Assert.StartsWith("Error! Getting Domain Records. Message : ", message);
            Assert.Equal("kept", list.Items.Cast<ListViewItem>().Single().Text);
        }

        [Fact]
        public async Task ChangeDomainRecordsUpdatesOnlyTheARecords()
        {
            ListView list = new ListView();
            await DataClass.GetDomainRecords(Token, Email, Zone, list);

            string[] messages = await DataClass.ChangeDomainRecords(Token, Email, Zone, list, "192.0.2.44");

            // Only records 101 and 102 produce a message; after the reload, records 103 to 105
            // still hold their old content.
            Assert.Equal(new[] { "Finished! Updated 101 Record!", "Finished! Updated 102 Record!" }, messages);
            await DataClass.GetDomainRecords(Token, Email, Zone, list);
            Assert.Equal(new[] { "192.0.2.44", "192.0.2.44", "example.com", "mail.example.com", "v=spf1 mx -all" },
                list.Items.Cast<ListViewItem>().Select(i => i.SubItems[4].Text));
        }
    }
}
