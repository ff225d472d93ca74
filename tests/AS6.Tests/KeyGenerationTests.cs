/*
 * Generates serial numbers, additional keys and tamper detection keys for SampleProject with
 * KeyGeneration and reads them back with analyzeKeyForProject or analyzeKeyForId. Their results
 * are dictionaries from English labels to values, and errors come back under the key **ERROR**.
 * SampleProject prepares a new database and reloads the project list before each test.
 */
using System.Collections.Generic;
using SelvaLix.Impl;
using SelvaLix.service;
using Xunit;

namespace AS6.Tests
{
    // Keys generated for the shipped example project and analysed back to their values
    [Collection("ASConfiguration")]
    public class KeyGenerationTests
    {
        internal static WebProject SampleProject(string database)
        {
            // Makes the new database current and reloads the projects; the connection string is
            // read later through ASConfiguration.
            TestConfig.NewDatabase(database);
            ASConfiguration.RefreshProjects();
            return ASConfiguration.AllProjects.findProject("SampleProject");
        }

        [Fact]
        public void ASerialNumberIsAnalysedBackToItsModuleAndLicences()
        {
            WebProject project = SampleProject("as6_keys_serial");
            // Module USERS with 3 licences.
            string serial = KeyGeneration.GenerateSerialNumber(project, "USERS", 3, "10", "", false);

            Dictionary<string, string> info = KeyGeneration.analyzeKeyForProject("SampleProject", serial, "english");
            Assert.Equal(serial, info["Key"]);
            Assert.Equal("Serial number", info["Kind of key"]);
            Assert.Equal("USERS - Sample users", info["Module"]);
            Assert.Equal("3 (absolute)", info["Licences"]);
        }

        [Fact]
        public void AnAdditionalKeyOfAStoredActivationIsAnalysedBackById()
        {
            WebProject project = SampleProject("as6_keys_additional");
            string key = KeyGeneration.GenerateAdditionalKey(project, "USERS", 5, "30", "2030-12-31", false, 1, "1A2B3C4D", "yes", "done", false, false, false, false);
            // Stored as activation 7 so analyzeKeyForId can find the key by id.
            TestDb.Exec(ASConfiguration.ConnectionString, "INSERT INTO tblWASActivation (idWASActivation, Projectname, ModuleID, Entrykey) VALUES (7, 'SampleProject', 'USERS', '" + key + "')");

            Dictionary<string, string> info = KeyGeneration.analyzeKeyForId(7, "english");
            Assert.Equal("5", info["Licences"]);
            Assert.Equal("30", info["Days"]);
            Assert.Equal("2030-12-31", info["Expiry date"]);
            Assert.Equal("demo version", info["Version"]);
            Assert.Equal("done", info["Web activation"]);
            Assert.Equal("1A2B3C4D", info["Instcode"]);
            // No activation 8 exists.
            Assert.Equal("The activation does not exist.", KeyGeneration.analyzeKeyForId(8, "english")["**ERROR**"]);
        }

        [Fact]
        public void ATamperDetectionKeyIsAnalysedBackAndAChangedKeyIsRefused()
        {
            WebProject project = SampleProject("as6_keys_tamper");
            // The action reset local for instcode 1A2B3C4D.
            string key = KeyGeneration.GenerateTamperDetectionKey(project, "reset local", "1A2B3C4D", "7", true, false);

            Dictionary<string, string> info = KeyGeneration.analyzeKeyForProject("SampleProject", key, "english");
            Assert.Equal("Reset of the local run counter", info["Action"]);
            Assert.Equal("yes", info["Online check forced"]);
            Assert.Equal("1A2B3C4D", info["Instcode"]);

            // Swaps the first character for another letter, B if it was A and A otherwise, so the
            // key differs in exactly one character.
            string changed = (key[0] == 'A' ? "B" : "A") + key.Substring(1);
            Assert.Equal("The key is no valid activation key for project SampleProject.",
                KeyGeneration.analyzeKeyForProject("SampleProject", changed, "english")["**ERROR**"]);
            // An unknown action gives an empty key.
            Assert.Equal("", KeyGeneration.GenerateTamperDetectionKey(project, "sideways", "1A2B3C4D", "7", true, false));
        }
    }
}
