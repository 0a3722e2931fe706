/*
 * Decides whether a plugin's license is currently valid. It reads a locally stored, encrypted
 * license record, and when the cached answer is stale or was not last accepted, it posts that
 * record to a remote licensing endpoint. CheckLicense is the entry point: it calls
 * ReadExistingLicense, may skip the network based on the day of the last check, and otherwise
 * calls AskServer and writes the updated record back through SaveLicense. AskServer maps the
 * server's QueryResult to a success flag, a license type code and a feedback message. Every
 * outcome is returned as a CheckResult.
 */
using Newtonsoft.Json;
using PluginUtils.ErrorLogging;
using SharedLicensing;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Utils;

namespace PluginUtils
{
    /// <summary>
    /// Each instance is bound to one app name and that app's license file path, and owns one
    /// HttpClient that is reused by every AskServer call it makes.
    /// </summary>
    public class Check
    {
        private readonly string licensePath;
        private readonly string appName;

        const string uri = "https://licensing.plugin-vendor.example/first_deployment_stage/myresource/";
        private readonly HttpClient client;
        /// <summary>
        /// Trial length in days, counted from the sign-up date stored in the license record; see
        /// TrialDaysLeft.
        /// </summary>
        private const int trialDays = 30;

        public Check(string appName)
        {
            this.appName = appName;
            licensePath = Utilities.GetLicensePath(appName);

            client = new HttpClient();
            // Bounds each license request to ten seconds; a timeout surfaces as an exception from
            // task.Wait in AskServer and is reported as a failed check.
            client.Timeout = TimeSpan.FromSeconds(10);
        }

        /// <summary>
        /// daysToNotCheck is how many days an accepted result is trusted without contacting the
        /// server: with the default 5, a record last checked on day 100 is reused through day 104
        /// and sent to the server again on day 105.
        /// </summary>
        public CheckResult CheckLicense(int daysToNotCheck = 5)
        {
            bool successful;
            bool justSignedUp;
            bool licenseExists;
            var input = ReadExistingLicense(out successful, out justSignedUp, out licenseExists);

            // Reached both when the file is missing and when its content fails to deserialize;
            // LicenseExists tells the caller which case it was, and nothing is written back.
            if (!successful)
            {
                return new CheckResult(false, "Could not read existing license", licenseExists, 0, -1);
            }

            // Checking if we should ask the server
            var curDay = Common.DayInt();
            var lastCheck = Common.DayInt(input.LastCheckTime);

            // All three must hold to skip the server: the last check is recent, no sign-up just
            // happened, and the last server answer was accepted.
            if (curDay - lastCheck < daysToNotCheck && !justSignedUp && input.LastTimeOk)
            {
                int trialDaysLeft = TrialDaysLeft(input);

                // A stored Pro flag overrides the cached license type.
                int licType = input.Pro ? (int)LicenseType.Pro : input.LicenseType;

                return new CheckResult(true, "", true, licType, trialDaysLeft);
            }

            // Otherwise ask server

            var result = AskServer(input);

            // The outcome is saved even when the server refuses, so a rejected license has
            // LastTimeOk false and is sent to the server again on the next call instead of being
            // served from cache.
            input.LastTimeOk = result.Ok;
            input.LastCheckTime = DateTime.Now;
            input.LicenseType = result.LicenseType;

            SaveLicense(licensePath, input);
            return result;
        }

        private CheckResult AskServer(Input input)
        {
            var serializedInput = IO.Serialize(input, true);

            HttpContent content = new StringContent(serializedInput, Encoding.UTF8, "application/json");

            // The post runs on a thread-pool task and is waited on synchronously, so CheckLicense
            // blocks its caller for up to the client timeout.
            var task = Task.Run(() => client.PostAsync(uri, content));

            try
            {
                task.Wait();
            }
            catch (Exception e)
            {
                Logger.LogError(e, appName);

                return new CheckResult(
                    ok: false,
                    feedBack: "Couldn't validate license, please try again.",
                    licenseExists: true,
                    0,
                    trialDaysLeft: -1);
            }

            // A response body that does not deserialize is treated as error 921; the HTTP status
            // code itself is not inspected.
            var result = IO.SafeDeserialize<QueryResult>(task.Result.Content.ReadAsStringAsync().Result, true, out bool succesfulDeserialization);

            if (!succesfulDeserialization)
                result = QueryResult.date_was_not_received_921;

            int licenseType = LicenseTypeByQueryResult(result);
            
            // Only these four results count as a valid license; every other result, including
            // query_successful, gives ok false.
            bool ok = result == QueryResult.yes_pro_version_valid
                || result == QueryResult.trial_already_active
                || result == QueryResult.trial_successfully_activated
                || result == QueryResult.proLicense;
            var feedback = FeedbackString(result, input.AppName);

            // Trial days come from the locally stored sign-up date, not from the server response.
            int trialDaysLeft = TrialDaysLeft(input);

            // A deserialization failure replaces the computed feedback, type and trial days with
            // the generic retry result.
            if (!succesfulDeserialization)
                return new CheckResult(
                    ok: false,
                    feedBack: "Couldn't validate license, please try again.",
                    licenseExists: true,
                    0,
                    trialDaysLeft: -1);

            return new CheckResult(ok, feedback, true, licenseType, trialDaysLeft);
        }

        /// <summary>
        /// Only two results map to a specific type; every other result, including the other two
        /// that AskServer counts as ok, maps to Missing.
        /// </summary>
        private static int LicenseTypeByQueryResult(QueryResult queryResult)
        {
            switch (queryResult)
            {
                case QueryResult.yes_pro_version_valid: return (int)LicenseType.Pro;
                case QueryResult.trial_already_active: return (int)LicenseType.Trial;
                default: return (int)LicenseType.Missing;
            }
        }

        /// <summary>
        /// Computes sign-up day plus trialDays minus today, clamped at zero: signed up on day 200
        /// and checked on day 215 gives 200 - 215 + 30 = 15; checked on day 240 gives -10, returned
        /// as 0.
        /// </summary>
        private static int TrialDaysLeft(Input input)
        {
            var curDay = Common.DayInt();

            int daysSinceSignUp = Common.DayInt(input.SignUpDate) - curDay + trialDays;

            return Math.Max(daysSinceSignUp, 0);
        }

        /// <summary>
        /// Results with no case here, such as yes_pro_version_valid or trial_already_active, give
        /// an empty message.
        /// </summary>
        private string FeedbackString(QueryResult result, string appName)
        {
            switch (result)
            {
                case QueryResult.email_does_not_exiist:
                    return $"{appName} Trial sign up failed. Please sign up with a valid email address";
                case QueryResult.could_not_make_connection:
                    return $"{appName} could not make a connection to the internet. Please make sure you are connected to the internet.";
                case QueryResult.query_successful:
                    return "";
                case QueryResult.pro_version_already_bought:
                    // One app name gets its own upgrade page in the message.
                    if (appName == "Chonk")
                        return $"The {appName} license is not valid anymore. Please upgrade to Pro on www.plugin-vendor.example/chonk";
                    else
                        return $"The {appName} license is not valid anymore. Please upgrade to Pro on www.plugin-vendor.example";
                case QueryResult.trial_successfully_activated:
                    return $"{appName} Trial successfully activated.";
                case QueryResult.trial_not_successfully_activated:
                    return $"{appName} Trial not activated yet. Please try again.";
                case QueryResult.date_was_not_received_921:
                    return $"{appName} Error code 921. Please make sure you are connected to the internet.";
                case QueryResult.date_was_not_received_932:
                    return $"{appName} Error code 932. Please make sure you are connected to the internet.";
                case QueryResult.error_setting_date_942:
                    return $"{appName} Error code 942. Please try to sign up again.";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns null with successful false when the file is absent, otherwise the deserialized
        /// record and whether deserialization succeeded; justSignedUp is set to false on both
        /// paths.
        /// </summary>
        private Input ReadExistingLicense(out bool successful, out bool justSignedUp, out bool licenseExists)
        {
            Input input = null;

            justSignedUp = false;

            licenseExists = true;

            if (!File.Exists(licensePath))
            {
                licenseExists = false;

                successful = false;
                return input;
            }

            // The file holds encrypted text, so it is decrypted before JSON deserialization;
            // SaveLicense writes the matching format.
            input = IO.SafeDeserialize<Input>(Encryption.Decrypt(IO.ReadFile(licensePath)), false, out var succesfulDeserialization);

            successful = succesfulDeserialization;

            return input;
        }

        /// <summary>
        /// Static and public so other code can write a record in the same encrypted JSON form that
        /// ReadExistingLicense reads back.
        /// </summary>
        public static void SaveLicense(string licensePath, Input input)
        {
            var content = Encryption.Encrypt(JsonConvert.SerializeObject(input));

            IO.WriteFile(licensePath, content);
        }
    }

    /// <summary>
    /// One license check outcome; LicenseType holds a LicenseType enum value as an int, and
    /// TrialDaysLeft is -1 when the check failed before trial days were computed.
    /// </summary>
    public class CheckResult
    {
        public bool Ok { get; set; }

        public string FeedBack { get; set; }

        public bool LicenseExists { get; set; }

        public int LicenseType { get; set; }

        public int TrialDaysLeft { get; set; }

        public CheckResult(bool ok, string feedBack, bool licenseExists, int licenseType, int trialDaysLeft)
        {
            Ok = ok;
            FeedBack = feedBack;
            LicenseExists = licenseExists;
            LicenseType = licenseType;
            TrialDaysLeft = trialDaysLeft;
        }
    }
}
