/*
 * Drives ALGWorker_obsolete.doALGCall end to end against the AutoLicGenerator build, which is
 * copied into the example project's GeneratorPath with the workflow and the project XML. The tests
 * decode what the call leaves in ALGCallKey (the key XML) and in ALGCallLicFileString (the
 * licence, Base64 of UTF-8 XML), and check the keys with KeyGeneration.analyzeKeyForProject. The
 * error cases pin the return codes: 3051 and 3052 for an order or a config that is not well-formed
 * XML, and the generator's exit codes 4 and 5 passed through with both results left empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using SelvaLix.Impl;
using SelvaLix.service;
using Xunit;

namespace AS6.Tests
{
    // ALGWorker_obsolete.doALGCall runs the outside key generator (stand-in stubs/AutoLicGenerator)
    // found in the example project's GeneratorPath (<basedir>/alg) under its GeneratorApp
    [Collection("ASConfiguration")]
    public class ALGWorkerTests
    {
        private const string Order = "<Order><Projectname>SampleProject</Projectname><Customername>Jane Doe Ltd.</Customername>"
                                   + "<Instcode type=\"1\">1A2B3C4D</Instcode><ProductID>SAMPLE</ProductID></Order>";

        /// <summary>the example project, its alg folder holding the generator, the workflow and the project XML</summary>
        private static WebProject SampleProjectWithGenerator(string database)
        {
            // Each test passes its own database name, so the tests do not share data.
            WebProject project = KeyGenerationTests.SampleProject(database);

            Directory.CreateDirectory(project.GeneratorPath);
            // Every file in the built generator's folder is copied, not only the exe, so the
            // assemblies it loads sit beside it when doALGCall starts it in GeneratorPath.
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(MssqlStandInProcess.FindExe(Path.Combine("stubs", "AutoLicGenerator"), "AutoLicGenerator.exe"))))
            {
                File.Copy(file, Path.Combine(project.GeneratorPath, Path.GetFileName(file)), true);
            }
            // GeneratorConfig is later set to a bare file name. That name only resolves because
            // the generator runs with GeneratorPath as its working folder and turns -c into a full
            // path there.
            foreach (string file in new[] { "config-workflow-SampleProject.xml", "SampleProject.xml" })
            {
                File.Copy(Path.Combine(TestConfig.BaseDir, file), Path.Combine(project.GeneratorPath, file), true);
            }
            return project;
        }

        private static List<XmlNode> ActKeys(string keyXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(keyXml);
            // Cast turns the XmlNodeList into XmlNode items, so the keys can be indexed in file
            // order.
            return new List<XmlNode>(System.Linq.Enumerable.Cast<XmlNode>(doc.GetElementsByTagName("ActKey")));
        }

        [Fact]
        public void TheGeneratorGivesTheKeysAndLicenceFileOfTheOrderedProduct()
        {
            WebProject project = SampleProjectWithGenerator("as6_ic_alg_keys");
            Assert.Equal(Path.Combine(TestConfig.BaseDir, "alg"), project.GeneratorPath);
            project.GeneratorConfig = "config-workflow-SampleProject.xml";
            // This leftover temporary key file stands for an earlier call. The last assertion
            // expects doALGCall to have removed it.
            File.WriteAllText(Path.Combine(project.GeneratorPath, "temp_algc_K_earlier.xml"), "<ActKeys/>");

            ALGWorker_obsolete worker = new ALGWorker_obsolete();
            Assert.Equal(0, worker.doALGCall(project, Order, ""));

            List<XmlNode> keys = ActKeys(worker.ALGCallKey);
            // One ordered product with a type 1 instcode gives two keys: first the copy protection
            // key (KeyType 1), then the module key of SAMPLE.
            Assert.Equal(2, keys.Count);
            Assert.Equal("1", keys[0]["KeyType"].InnerText);
            // a copy protection key of the instcode type (shown as "licences")
            Assert.Equal("1A2B3C4D", KeyGeneration.analyzeKeyForProject("SampleProject", keys[0]["TheKey"].InnerText, "english")["Copy protection key for 1 licences"]);
            Assert.Equal("SAMPLE", keys[1]["ModuleID"].InnerText);
            Assert.Equal("Sample application", keys[1]["Modulename"].InnerText);
            Dictionary<string, string> info = KeyGeneration.analyzeKeyForProject("SampleProject", keys[1]["TheKey"].InnerText, "english");
            Assert.Equal("SAMPLE - Sample application", info["Module"]);
            Assert.Equal("1A2B3C4D", info["Instcode"]);

            XmlDocument licence = new XmlDocument();
            // Decoding the Base64 as UTF-8 gives the project XML, with the order's Customername
            // written into LicenceProtector/Default/CustomerName.
            licence.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(worker.ALGCallLicFileString)));
            Assert.Equal("Jane Doe Ltd.", licence.SelectSingleNode("LicenceProtector/Default/CustomerName").InnerText);
            Assert.Empty(Directory.GetFiles(project.GeneratorPath, "temp_algc_K_earlier.xml"));
        }

        [Fact]
        public void AConfigGivenWithTheCallIsUsedInsteadOfTheProjectsWorkflow()
        {
            WebProject project = SampleProjectWithGenerator("as6_ic_alg_config");
            // The workflow text is edited in memory so that the module becomes USERS and a yes
            // value becomes 7. Passing this text as the third argument makes doALGCall use it,
            // even though this project never sets GeneratorConfig; the last test shows that
            // without a config the result is exit code 4.
            string config = File.ReadAllText(Path.Combine(project.GeneratorPath, "config-workflow-SampleProject.xml"))
                .Replace("SAMPLE</", "USERS</").Replace("<Value>yes</Value>", "<Value>7</Value>");

            ALGWorker_obsolete worker = new ALGWorker_obsolete();
            Assert.Equal(0, worker.doALGCall(project, Order.Replace("SAMPLE", "USERS"), config));

            // Index 1 is the module key; the copy protection key comes first, at index 0.
            Dictionary<string, string> info = KeyGeneration.analyzeKeyForProject("SampleProject", ActKeys(worker.ALGCallKey)[1]["TheKey"].InnerText, "english");
            Assert.Equal("USERS - Sample users", info["Module"]);
            Assert.Equal("7 (absolute)", info["Licences"]);
        }

        [Fact]
        public void ABadOrderOrConfigOrAFailedGeneratorGivesItsCodeAndNoKeys()
        {
            WebProject project = SampleProjectWithGenerator("as6_ic_alg_errors");
            ALGWorker_obsolete worker = new ALGWorker_obsolete();

            // An order that is not well-formed XML gives 3051, and a config that is not
            // well-formed gives 3052.
            Assert.Equal(3051, worker.doALGCall(project, "<Order>", ""));
            Assert.Equal(3052, worker.doALGCall(project, Order, "<Connector>"));
            // the project names no GeneratorConfig: the generator finds no workflow (its exit code 4)
            Assert.Equal(4, worker.doALGCall(project, Order, ""));
            // a product the workflow does not know: no keys (exit code 5)
            project.GeneratorConfig = "config-workflow-SampleProject.xml";
            Assert.Equal(5, worker.doALGCall(project, Order.Replace("SAMPLE", "NOSUCH"), ""));
            // After a failed call, neither key XML nor a licence is left in the worker.
            Assert.Equal("", worker.ALGCallKey);
            Assert.Equal("", worker.ALGCallLicFileString);
        }
    }
}
