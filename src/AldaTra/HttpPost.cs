using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace AldaTra
{
    class HttpPost
    {
        /// <summary>
        /// One HttpClient is shared by every post, not created per call, so all requests go through
        /// the same instance.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient();

        public static async Task PostWebRequestAsync(string command)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "command", command },
                    { "terminalId", Convert.ToString(Settings.terminalId) },
                    { "apiKey", Settings.apiKey }
                });
                HttpResponseMessage response = await httpClient.PostAsync("http://" + Settings.primaryServerAddress + ":" + Settings.primaryServerPortNumber + "/", content);
                response.EnsureSuccessStatusCode();
                string reply = await response.Content.ReadAsStringAsync();
                // An empty reply means there is nothing to do; any other text is passed to the
                // command processor as it is.
                if (reply != "")
                {
                    Commands.ProcessCommand(reply);
                }
            }
            catch (Exception e)
            {
                // Any failure, including a non-success status from EnsureSuccessStatusCode, is
                // logged here and never reaches the caller.
                Logging.WriteLog(1, "ERROR: Unable to post request to server due to the following error:", "error");
                Logging.WriteLog(1, e.Message, "error");
            }
        }
    }
}
