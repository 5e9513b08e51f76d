/*
 * Checks how MsraConfig is read from console-parameter JSON and how MsraConfig and SetupData print
 * themselves. The tests expect a password to be masked and never printed in clear.
 */
using System.Text.Json.Nodes;
using TeldeDor.DataClasses;
using Xunit;

namespace TeldeDor.Tests
{
    public class DataClassesTests
    {
        [Fact]
        public void CreateFromConsoleParamsReadsTheMsraKeysAndIgnoresOthers()
        {
            // "Host" is not an msra key and must not affect the result.
            JsonObject consoleParams = JsonNode.Parse(
                "{\"Host\": \"example\", \"msra-username\": \"auth\", \"msra-password\": \"secret\", \"msra-askuser\": true}").AsObject();

            MsraConfig config = MsraConfig.CreateFromConsoleParams(consoleParams);

            Assert.Equal("auth", config.AuthString);
            Assert.Equal("secret", config.Password);
            Assert.True(config.AskUser);
        }

        [Fact]
        public void CreateFromConsoleParamsGivesTheDefaultOnAValueOfTheWrongType()
        {
            JsonObject consoleParams = JsonNode.Parse(
                "{\"msra-username\": \"auth\", \"msra-password\": \"secret\", \"msra-askuser\": \"yes\"}").AsObject();

            MsraConfig config = MsraConfig.CreateFromConsoleParams(consoleParams);

            // The username and password here are well-typed, yet the expected result is empty. So
            // one wrongly typed key, "yes" for the boolean, resets the whole config to its
            // defaults.
            Assert.Equal("", config.AuthString);
            Assert.Equal("", config.Password);
            Assert.False(config.AskUser);
        }

        [Fact]
        public void MsraConfigToStringMasksASetPasswordAndLeavesAnEmptyOneEmpty()
        {
            Assert.Equal("AuthString: auth, Password: ***, AskUser: True", new MsraConfig("auth", "secret", true).ToString());
            // Only a non-empty password is masked; an empty one prints as nothing, not as "***".
            Assert.Equal("AuthString: auth, Password: , AskUser: False", new MsraConfig("auth", "", false).ToString());
        }

        [Fact]
        public void SetupDataToStringCarriesTheTempUserConfigAndTheMaskedMsraConfig()
        {
            JsonObject tempUserConfig = new JsonObject { ["name"] = "temp" };
            // Constructor order is protocol, host, port, user, a flag, the temporary user JSON and
            // the MsraConfig.
            SetupData setup = new SetupData("rdp", "host", 3389, "user", true, tempUserConfig, new MsraConfig("auth", "secret", false));

            string text = setup.ToString();

            // JsonObject.ToString writes indented JSON, which is why the next check expects a
            // space after the colon.
            Assert.Contains("TempUserConfig:" + tempUserConfig.ToString() + ",", text);
            Assert.Contains("\"name\": \"temp\"", text);
            Assert.EndsWith("MsraConfig: AuthString: auth, Password: ***, AskUser: False", text);
            // The raw password must not appear anywhere in the text, not only in the MsraConfig
            // part.
            Assert.DoesNotContain("secret", text);
        }
    }
}
