/*
 * Gathers the settings for one connection: type, host, port, user name, a temporary-user flag with
 * its JSON config, and the nested MsraConfig. Reference properties start as empty strings or empty
 * objects, so a default-constructed instance has no null members until a setter or the full
 * constructor assigns one.
 */
using TeldeDor.DataClasses;
using System;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TeldeDor.DataClasses
{
    public class SetupData
    {
        public string Type { get; set; } = string.Empty;
        public string Host { get; set; } = string.Empty;
        public int Port { get; set; }
        public string ConnectionUsername { get; set; } = string.Empty;
        public bool TempUser { get; set; }
        public JsonObject TempUserConfig { get; set; } = new JsonObject();
        public MsraConfig MsraConfig { get; set; } = new MsraConfig();

        public SetupData() { }

        public SetupData(string type, string host, int port, string connectionUsername, bool tempUser, JsonObject tempUserConfig, MsraConfig msraConfig)
        {
            Type = type;
            Host = host;
            Port = port;
            ConnectionUsername = connectionUsername;
            TempUser = tempUser;
            TempUserConfig = tempUserConfig;
            MsraConfig = msraConfig;
        }

        public override string ToString()
        {
            // TempUserConfig is written through JsonObject's own ToString, and MsraConfig through
            // its override, which masks the password.
            return $"Type: {Type}, Host: {Host}, Port: {Port}, ConnectionUsername: {ConnectionUsername}, TempUser:{TempUser}, TempUserConfig:{TempUserConfig}, MsraConfig: {MsraConfig}";
        }

    }
}
