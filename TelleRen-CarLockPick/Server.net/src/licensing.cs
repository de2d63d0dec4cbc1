/*
 * Checks a product licence key over HTTP and reports the outcome on the server console. Validate
 * awaits ValidateLicense, which sends a GET request through the runtime's internal HTTP native. It
 * then polls responseDictionary until Response, wired by the main script to the runtime's
 * HTTP-response event, stores the reply under the request token. Response also parses the JSON
 * body and sets valid, which Validate returns. ValidateLicense sends its request at most once per
 * instance.
 */
using System;
using System.Threading.Tasks;

using CitizenFX.Core;
using CitizenFX.Core.Native;
using static CitizenFX.Core.Native.API;

using Newtonsoft.Json;
using Config.Reader;
using System.Collections.Generic;

namespace TelleRen
{
    public class licensing : BaseScript
    {
        #region class level variables
        public static string ResourceName = GetCurrentResourceName();
        public bool isValidated = false;
        public string errorMsg = "";
        public string currentVersion = "";
        public Dictionary<int, Dictionary<string, object>> responseDictionary = new Dictionary<int, Dictionary<string, object>>();
        /// <summary>
        /// The key is read from settings.ini of the resource that is currently running.
        /// </summary>
        iniconfig config = new iniconfig(ResourceName, "settings.ini");
        public bool valid = false;
        #endregion

        public async Task<bool> Validate(int ProductId)
        {

            dynamic x = await ValidateLicense(ProductId);
            // A null result comes from a timeout, an exception or a repeated call. A repeated call
            // prints nothing and returns whatever valid already holds.
            if (x == null && errorMsg != "redundance") { Debug.WriteLine("^3" + ResourceName + "^0license validation ^1failed: " + errorMsg + "^0"); valid = false; };

            return valid;
        }

        public void Response(int token, int status, string text, dynamic header)
        {
            try
            {

                Dictionary<string, dynamic> resp = new Dictionary<string, dynamic>();
                resp["headers"] = header;
                resp["status"] = status;
                resp["content"] = text;
                // The reply is stored before parsing, so the waiting poll loop still ends even
                // when the body is not valid JSON.
                responseDictionary[token] = resp;
                // The manifest's first "version" entry is compared below with the version the
                // server reports.
                currentVersion = GetResourceMetadata(GetCurrentResourceName(), "version", 0);

                ValidationData validationData = JsonConvert.DeserializeObject<ValidationData>(text);

                //Invalid Script/No script Valid
                if (((validationData.Success == "false" && validationData != null) || validationData.Success == null))
                {
                    // Success is a string, so only the literal "false" or a missing field counts
                    // as failure.
                    Debug.WriteLine("^3" + ResourceName + " ^0license validation ^1failed: " + validationData.Error + "^0");
                    valid = false;
                }
                //Valid Script
                else if (validationData.Success != "false")
                {
                    Debug.WriteLine("^3" + ResourceName + " ^0license validated ^2successfully^0. Thank you.");
                    valid = true;

                    // Only an exact string match counts as up to date, so any differing version is
                    // reported as outdated. A missing CurrentVersion prints neither message.
                    if (validationData.CurrentVersion != null && validationData.CurrentVersion == currentVersion)
                    {
                        Debug.WriteLine("^3" + ResourceName + " v" + currentVersion + " ^2is up to date.^0");
                    }
                    else if (validationData.CurrentVersion != null)
                    {
                        Debug.WriteLine("^3" + ResourceName + " ^1is out dated. Update to the latest version FREE at RenleNia.com.^0");
                    }
                }
            }
            catch (Exception)
            {
                // This catch handles malformed JSON and a null deserialisation result, whose field
                // access throws.
                Debug.WriteLine("^3" + ResourceName + " ^0license validation ^1failed: Data Response Error (probably a malformed key)^0");
                valid = false;

            }
        }

        /// <summary>
        /// Shape of the JSON reply; Newtonsoft matches property names without regard to case by
        /// default.
        /// </summary>
        public class ValidationData
        {
            public string Success { get; set; }
            public string Error { get; set; }
            public string CurrentVersion { get; set; }
        }



        private async Task<Dictionary<string, dynamic>> ValidateLicense(int ProductId)
        {
            if (!isValidated)
            {
                // The flag is set before the request, so any later call returns "redundance" even
                // if this attempt fails.
                isValidated = true;

                try
                {

                    //Reading the License Key
                    string key = config.GetStringValue("licensing", "key1", "xx");
                    Request<string, string, string, Dictionary<string, string>> requestData = new Request<string, string, string, Dictionary<string, string>>($"https://renlenia.com/Licensing/Validate?productId=" + ProductId + "&key=" + key.Trim(), "GET", "", new Dictionary<string, string>() { { "Content-Type", "application/json" } });
                    // 100 polls of 100 ms give a wait of about ten seconds before "Timed Out".
                    int timeout = 100;
                    string json = JsonConvert.SerializeObject(requestData);

                    // The returned token identifies this request, and Response stores the matching
                    // reply under the same token.
                    int token = API.PerformHttpRequestInternal(json, json.Length);
                    while (!responseDictionary.ContainsKey(token) && timeout > 0)
                    {
                        timeout--;

                        //Framework Delay for async svFunction
                        await Delay(100);
                    }
                    if (timeout == 0)
                    {
                        errorMsg = "Timed Out";
                        return null;
                    }
                    var res = responseDictionary[token];
                    // The reply is removed once read, so the dictionary does not keep it.
                    responseDictionary.Remove(token);
                    return res;
                }
                catch (Exception err)
                {
                    errorMsg = err.Message;
                    return null;
                }
            }
            else
            {
                errorMsg = "redundance";
                return null;
            }
            
        }
    }
}
