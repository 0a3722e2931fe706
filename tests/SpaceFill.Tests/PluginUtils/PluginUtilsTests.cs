/*
 * Tests license checking, error logging, fingerprinting, safe deserialisation and encryption
 * helpers inside a temporary home folder. The constructor points HOME at a fresh temp directory,
 * clears XDG_CONFIG_HOME and creates .config there, so every app-data path resolves under it;
 * Dispose restores both variables and deletes the folder. xUnit creates a new instance for each
 * fact, so every fact gets its own folder. The collection turns off parallel runs because the
 * variables are shared by the whole process.
 */
using Xunit;

namespace SpaceFill.Tests.PluginUtils
{
    using global::PluginUtils;
    using global::PluginUtils.ErrorLogging;
    using global::PluginUtils.Licensing;
    using global::SharedLicensing;
    using global::Utils;

    // HOME and XDG_CONFIG_HOME are process-wide, so these tests run alone, each with its own app-data folder.
    [CollectionDefinition(nameof(AppDataCollection), DisableParallelization = true)]
    public class AppDataCollection
    {
    }

    [Collection(nameof(AppDataCollection))]
    public class PluginUtilsTests : IDisposable
    {
        /// <summary>
        /// The original values are captured at construction so that Dispose can put them back,
        /// including null when they were unset.
        /// </summary>
        private readonly string? home = Environment.GetEnvironmentVariable("HOME");
        private readonly string? xdgConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        /// <summary>
        /// Created once per instance, so one fact's license or log file never reaches another.
        /// </summary>
        private readonly string temp = Directory.CreateTempSubdirectory("pluginutils-").FullName;

        public PluginUtilsTests()
        {
            Environment.SetEnvironmentVariable("HOME", temp);
            // With XDG_CONFIG_HOME cleared, .NET on Unix derives ApplicationData from
            // HOME/.config.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            // The app-data folder (ApplicationData) is found only where it exists.
            Directory.CreateDirectory(Path.Combine(temp, ".config"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdgConfig);
            Directory.Delete(temp, true);
        }

        [Fact]
        public void CheckLicense_RefusesWithoutFile_AsksServerForSignedUpLicence_RefusesGarbage()
        {
            // The StartsWith check guards against touching the real user profile if the
            // redirection failed.
            var licensePath = Utilities.GetLicensePath(AppNames.SpaceFill);
            Assert.StartsWith(temp, licensePath);

            // With no file, the check fails with LicenseExists false.
            var missing = new Check(AppNames.SpaceFill).CheckLicense(5);
            Assert.False(missing.Ok);
            Assert.Equal("Could not read existing license", missing.FeedBack);
            Assert.False(missing.LicenseExists);

            // Saved as the pane's trial sign-up saves it: never checked yet, so the server is asked.
            var mail = "someone@example.com";
            // The expiration date equals the creation date, and seats is 0.
            var signUp = new Input(mail: mail, finger: FingerPrintCreator.Create(mail), creationDate: DateTime.Now,
                expirationDate: DateTime.Now, fullName: "Some One", fromSupport: false, legacy: false,
                _toolName: AppNames.SpaceFill, seats: 0);
            Check.SaveLicense(licensePath, signUp);
            var before = DateTime.Now;

            var refused = new Check(AppNames.SpaceFill).CheckLicense(5);
            Assert.False(refused.Ok);
            Assert.Equal("Couldn't validate license, please try again.", refused.FeedBack);
            Assert.True(refused.LicenseExists);
            Assert.Equal((int)LicenseType.Missing, refused.LicenseType);

            // The file is decrypted and then deserialised; the result shows a failed check still
            // rewrites the record, stamping LastCheckTime, setting LastTimeOk to false and keeping
            // mail, app name and sign-up date.
            var written = IO.SafeDeserialize<Input>(Encryption.Decrypt(IO.ReadFile(licensePath)), false, out var ok);
            Assert.True(ok);
            Assert.InRange(written.LastCheckTime, before, DateTime.Now);
            Assert.False(written.LastTimeOk);
            Assert.Equal(mail, written.Mail);
            Assert.Equal(AppNames.SpaceFill, written.AppName);
            Assert.Equal(signUp.SignUpDate, written.SignUpDate);

            // Unreadable content keeps LicenseExists true but gives the same message as a missing
            // file.
            IO.WriteFile(licensePath, "garbage, not a licence");
            var garbage = new Check(AppNames.SpaceFill).CheckLicense(5);
            Assert.False(garbage.Ok);
            Assert.Equal("Could not read existing license", garbage.FeedBack);
            Assert.True(garbage.LicenseExists);
        }

        [Fact]
        public void LogError_FallsBackToLocalLogFileWithTimestamp()
        {
            var logPath = Path.Combine(Utilities.GetAppDataDirectoryApp(AppNames.SpaceFill), "log.txt");
            Assert.StartsWith(temp, logPath);

            Logger.LogError("the message", AppNames.SpaceFill);
            // The pattern anchors both ends, so the file holds exactly one "yyyy-MM-dd HH:mm:ss -
            // message" line, which shows the log started empty in this folder.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d - the message$", File.ReadAllText(logPath));

            Logger.LogError(new InvalidOperationException("the exception"), AppNames.SpaceFill);
            // Contains rather than equality, since this entry is appended after the first one and
            // includes the exception's type name.
            Assert.Contains("System.InvalidOperationException: the exception", File.ReadAllText(logPath));
        }

        [Fact]
        public void FingerPrintCreator_WithoutHardwareIds_ReturnsEmail()
        {
            Assert.Equal("someone@example.com", FingerPrintCreator.Create("someone@example.com"));
        }

        [Fact]
        public void UnreadableText_GivesNotOkOrEmpty_NeverThrows()
        {
            // Null, empty, JSON null, broken JSON, an array and a bare string all give null and ok
            // = false, with no exception.
            foreach (var text in new[] { null, "", "null", "{", "[1]", "\"text\"" })
            {
                Assert.Null(IO.SafeDeserialize<Input>(text!, false, out var ok));
                Assert.False(ok);
            }

            // With true as the second argument, a known enum name parses and sets the flag; an
            // unknown name clears it.
            Assert.Equal(QueryResult.trial_already_active, IO.SafeDeserialize<QueryResult>("\"trial_already_active\"", true, out var known));
            Assert.True(known);
            IO.SafeDeserialize<QueryResult>("\"no_such_answer\"", true, out var unknown);
            Assert.False(unknown);

            Assert.Equal("the text", Encryption.Decrypt(Encryption.Encrypt("the text")));
            // Empty text, text that is not base64, and base64 that does not decrypt all yield an
            // empty string.
            foreach (var text in new[] { "", "not base64!", "AAAA", Convert.ToBase64String(new byte[40]) })
                Assert.Equal("", Encryption.Decrypt(text));
        }
    }
}
