/*
 * Holds credentials and a prompt flag that are read from JSON under hyphenated keys, and builds
 * them from a console-parameter object. CreateFromConsoleParams deserializes with
 * System.Text.Json. If deserialization throws or yields null, it returns an instance with empty
 * strings and AskUser false, so callers get a non-null object.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using log4net;


namespace TeldeDor.DataClasses
{
    public class MsraConfig
    {
        private static readonly ILog log = LogManager.GetLogger("MsraConfig");

        [JsonPropertyName("msra-username")]
        public string AuthString { get; set; } = "";

        [JsonPropertyName("msra-password")]
        public string Password { get; set; } = "";

        [JsonPropertyName("msra-askuser")]
        public bool AskUser { get; set; } = false;

        public MsraConfig() { }

        public MsraConfig(string authString, string password, bool askUser)
        {
            AuthString = authString;
            Password = password;
            AskUser = askUser;
        }

        public override string ToString()
        {
            // A non-empty Password is shown as three asterisks, and a null or empty one is left
            // blank, so logging the object does not print it.
            return $"AuthString: {AuthString}, Password: {(string.IsNullOrEmpty(Password) ? "" : "***")}, AskUser: {AskUser}";
        }

        public static MsraConfig CreateFromConsoleParams(JsonObject consoleParams)
        {
            try
            {
                log.Debug("Trying to parse consoleParams into MsraConfig");
                MsraConfig config = JsonSerializer.Deserialize<MsraConfig>(consoleParams);
                if (config != null)
                {
                    return config;
                }
            }
            catch (Exception ex)
            {
                // Only the exception type and message are logged; the parameter values are not.
                log.Error(ex.GetType().Name + " while trying to parse consoleParams. Message: " + ex.Message);
            }

            log.Warn("Could not create MsraConfig from consoleParams, returning default values.");
            return new MsraConfig();
        }
    }
}
