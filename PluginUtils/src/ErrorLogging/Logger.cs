/*
 * Reports errors to a remote logging endpoint and falls back to a local log file in the app's data
 * folder when sending fails. Both LogError overloads end in the string version, which prefixes the
 * text with the version number, wraps it in an ErrorPackage and posts it as JSON.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Utils;

namespace PluginUtils.ErrorLogging
{
    /// <summary>
    /// Wrapper whose single body property carries the full log text sent to the endpoint.
    /// </summary>
    public class ErrorPackage
    {
        public string body { get; set; }

        public ErrorPackage(string errorLog)
        {
            body = errorLog;
        }
    }

    public static class Logger
    {
        const string uri = "https://logging.plugin-vendor.example/prod/myresource/";

        public static void LogError(Exception e, string appName, int version = 0)
        {
            LogError(ExceptionString(e), appName, version);
        }

        public static void LogError(string message, string appName, int version = 0)
        {
			// version defaults to 0, so callers that omit it send text starting with "version 0 -
			// ".
			var msg = "version " + version + " - " + message;

			try
            {
                using var client = new HttpClient();
                client.Timeout = TimeSpan.FromSeconds(10);

                var errorLog = new ErrorPackage(msg);

                var serializedErrorLog = IO.Serialize(errorLog, true);

                HttpContent content = new StringContent(serializedErrorLog, Encoding.UTF8, "application/json"); 

                var task = Task.Run(() => client.PostAsync(uri, content));

                try
                {
                    task.Wait();
                }
                catch (Exception)
                {
                }

                // The inner catch hides a failed post, but reading task.Result afterwards throws
                // again, which is what sends a failed request to the local fallback.
                var postReq = task.Result;
            } 
            catch(Exception)
            {
                // The local log gets the message without the version prefix.
                LogErrorLocal(message, appName);
            }
        }

        private static void LogErrorLocal(string message, string appName)
        {
            try
            {
                var logPath = Path.Combine(Utilities.GetAppDataDirectoryApp(appName), "log.txt");

                // Create a timestamp
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // Log the message along with the timestamp
                string wholeMessage = $"{timestamp} - {message}";

                // Any failure here is swallowed, so the fallback raises nothing of its own.
                IO.WriteFile(logPath, wholeMessage);
            } catch(Exception) { }
        }

        private static string ExceptionString(Exception e)
        {
            return e.ToString();
        }
    }
}
