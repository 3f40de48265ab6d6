/*
 * Looks up the machine's public IP address from a web page and loads and edits DNS records through
 * an HTTP API, reporting each outcome as a string. GetPageContentInString fetches a URL and turns
 * any exception into a string beginning with "Error", which every caller checks for before
 * parsing. GetDomainRecords fills a ListView with one row per record. ChangeDomainRecords reads
 * those rows back by column position, so it only makes sense after a successful load. Both API
 * base URLs come from the CheckIpUrl and ApiUrl app settings.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Configuration;

namespace Cloudflare_Dynamic_IP
{
    class DataClass
    {
        #region Functions

        /// <summary>
        /// Each call creates and disposes its own HttpClient. A non-success status code throws from
        /// EnsureSuccessStatusCode and lands in the catch, so the caller gets "Error : " plus the
        /// exception message instead of the response body.
        /// </summary>
        private static async Task<string> GetPageContentInString(string url)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    response.EnsureSuccessStatusCode();

                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                return string.Format("Error : {0}", e.Message);
            }
        }

        #endregion Functions

        #region Callbacks&Delegates

        private delegate void AddItemCallback(ListView lv, ListViewItem item);
        /// <summary>
        /// When called off the UI thread, Invoke runs this same method on the ListView's owning
        /// thread, where InvokeRequired is false and the else branch adds the item.
        /// </summary>
        private static void AddItem(ListView lv, ListViewItem item)
        {
            if (lv.InvokeRequired)
            {
                AddItemCallback d = new AddItemCallback(AddItem);
                lv.Invoke(d, new object[] { lv, item });
            }
            else
            {
                lv.Items.Add(item);
            }
        }

        #endregion Callbacks&Delegates

        #region Functions

        public static async Task<string> GetPublicIP()
        {
            string result = await GetPageContentInString(ConfigurationManager.AppSettings["CheckIpUrl"]);
            if (!result.StartsWith("Error"))
            {
                int first = result.IndexOf("Address: ");
                int last = result.LastIndexOf("</body>");

                IPAddress address;
                // Requiring last > first + 9 keeps the Substring length positive. TryParse rejects
                // any text between the markers that is not an IP address.
                if (first >= 0 && last > first + 9
                    && IPAddress.TryParse(result.Substring(first + 9, last - first - 9).Trim(), out address))
                {
                    return address.ToString();
                }

                return "Error : Could not read a valid IP address from the response.";
            }
            else
            {
                return result;
            }
        }

        public static async Task<string> GetDomainRecords(string tkn, string email, string z, ListView list)
        {
            var contentString = await GetPageContentInString(String.Format("{3}?a=rec_load_all&tkn={0}&email={1}&z={2}", tkn, email, z, ConfigurationManager.AppSettings["ApiUrl"]));
            // A body whose first five characters are "Error" is the failure string from
            // GetPageContentInString and is returned unchanged.
            if (String.Compare(contentString.Substring(0, 5), "Error") != 0)
            {
                var content = JObject.Parse(contentString);
                if (String.Compare((string)content["result"], "success") == 0)
                {
                    // Clearing first means the list shows only the records from this load.
                    list.Items.Clear();
                    for (int i = 0; i < ((JArray)content["response"]["recs"]["objs"]).Count; i++)
                    {
                        var newItem = new ListViewItem();
                        // The column order set here is relied on by ChangeDomainRecords. Text
                        // holds the record id, SubItems[2] the name, [3] the type and [5] the
                        // service mode.
                        newItem.Text = (string)content["response"]["recs"]["objs"][i]["rec_id"];
                        newItem.SubItems.Add((string)content["response"]["recs"]["objs"][i]["zone_name"]);
                        newItem.SubItems.Add((string)content["response"]["recs"]["objs"][i]["name"]);
                        newItem.SubItems.Add((string)content["response"]["recs"]["objs"][i]["type"]);
                        newItem.SubItems.Add((string)content["response"]["recs"]["objs"][i]["content"]);
                        newItem.SubItems.Add((string)content["response"]["recs"]["objs"][i]["service_mode"]);

                        AddItem(list, newItem);
                    }
                    return "Finished! Got Domain Records!";
                }
                else if (String.Compare((string)content["result"], "error") == 0)
                {
                    return String.Format("Error! Getting Domain Records. Message : {0}", (string)content["msg"]);
                }
                else
                {
                    return "Unknown Error!";
                }
            }
            else
            {
                return contentString;
            }
        }

        /// <summary>
        /// Sends one rec_edit request per A row, awaiting each before the next. With no A rows it
        /// returns an empty array.
        /// </summary>
        public static async Task<string[]> ChangeDomainRecords(string tkn, string email, string z, ListView list, string Ip)
        {
            List<string> items = new List<string>();
            foreach (ListViewItem item in list.Items)
            {
                // Only A records get the address as their content; other types are left as they are.
                // ttl=1 is sent for all of them.
                if (String.Compare(item.SubItems[3].Text, "A") != 0)
                {
                    continue;
                }
                // Placeholder {8} is the API base URL and {7} is the record id. The record's old
                // content is replaced by Ip, while name, type and service mode are sent back as
                // they were loaded.
                var url = String.Format("{8}?a=rec_edit&tkn={0}&email={1}&z={2}&ttl=1&service_mode={3}&type={4}&name={5}&content={6}&id={7}", tkn, email, z, item.SubItems[5].Text, item.SubItems[3].Text, item.SubItems[2].Text, Ip, item.Text, ConfigurationManager.AppSettings["ApiUrl"]);
                var contentstring = await GetPageContentInString(url);

                // One failed record adds a message and the loop continues, so the result holds one
                // message per A record.
                if (String.Compare(contentstring.Substring(0, 5), "Error") != 0)
                {
                    var content = JObject.Parse(contentstring);
                    if (String.Compare((string)content["result"], "success") == 0)
                    {
                        items.Add(String.Format("Finished! Updated {0} Record!", item.Text));
                    }
                    else if (String.Compare((string)content["result"], "error") == 0)
                    {
                        items.Add(String.Format("Error! Updating {0} Record. Message : {1}", item.Text, (string)content["msg"]));
                    }
                    else
                    {
                        items.Add("Unknown Error!");
                    }
                }
                else
                {
                    items.Add(contentstring);
                }
            }

            // Messages appear in ListView order, one per A record processed.
            return items.ToArray();
        }
        #endregion Functions
    }
}
