using System;
using System.IO;
using CaltaLia.NET;
using SelvaLix.Impl;
using SelvaLix.service;
using Xunit;

namespace AS6.Tests
{
    // Licprotectorws.config, pconfig/, workflow and project XML -> tblProject/tblPLicence/tblPModule/tblPConfig -> ASConfiguration.Projects
    [Collection("ASConfiguration")]
    public class ProjectImportTests
    {
        private static string Text(string cs, string sql)
        {
            return SWUtilMySql.getStringByQuery(cs, sql, "t", "-");
        }

        [Fact]
        public void RefreshProjectsImportsTheShippedProject()
        {
            // Each test gets its own database. ASConfiguration is static, which is why the class
            // is in the ASConfiguration collection, whose tests xUnit runs one after another.
            string cs = TestConfig.NewDatabase("as6_import");
            ASConfiguration.RefreshProjects();

            WebProject project = ASConfiguration.Projects.findProject("SampleProject");
            Assert.NotNull(project);
            Assert.Equal("SampleProjectSecureKey", project.MainProjectXML.ProjectSecureKey);
            Assert.Equal("Sample users", project.MainProjectXML.findModule("USERS").ModuleName);
            Assert.Equal("SAMPLE", Text(cs, "select group_concat(ModuleID) as t from tblPKeyGenConf"));
            Assert.Equal("SAMPLE,USERS", Text(cs, "select group_concat(ModuleID order by ModuleID) as t from tblPModule"));
            Assert.Equal("Standard", Text(cs, "select Configvalue as t from tblPConfig where Configname = 'Edition'"));
            Assert.Equal("1", Text(cs, "select count(*) as t from tblPLicence where FileContent is not null and IsMain = 1"));
        }

        [Fact]
        public void AChangedProjectXmlIsImportedAgain()
        {
            string cs = TestConfig.NewDatabase("as6_import_changed");
            ASConfiguration.RefreshProjects();

            string xml = Path.Combine(TestConfig.BaseDir, "SampleProject.xml");
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("Sample users", "Named users"));
            // The write time is moved a minute ahead, so the second refresh sees the file as newer
            // than at the first import.
            File.SetLastWriteTimeUtc(xml, DateTime.UtcNow.AddMinutes(1));
            ASConfiguration.RefreshProjects();

            Assert.Equal("Named users", ASConfiguration.Projects.findProject("SampleProject").MainProjectXML.findModule("USERS").ModuleName);
            Assert.Equal("Named users", Text(cs, "select group_concat(ModuleName) as t from tblPModule where ModuleID = 'USERS'"));
        }

        [Fact]
        public void AProjectInPconfigWithoutWorkflowIsStoredInactiveWithAMessage()
        {
            string cs = TestConfig.NewDatabase("as6_import_noworkflow");
            string pconfig = Path.Combine(TestConfig.BaseDir, "pconfig");
            Directory.CreateDirectory(pconfig);
            File.WriteAllText(Path.Combine(pconfig, "noworkflow.config"),
                "<Configuration><Project><ProjectID>NoWorkflow</ProjectID><InstCodeType1>1</InstCodeType1></Project></Configuration>");
            try
            {
                ASConfiguration.RefreshProjects();

                Assert.NotNull(ASConfiguration.Projects.findProject("SampleProject"));
                // Without a workflow the project is left out of Projects but stays in AllProjects.
                // It is stored with Active = 0 and reported with code 3103.
                Assert.Null(ASConfiguration.Projects.findProject("NoWorkflow"));
                Assert.NotNull(ASConfiguration.AllProjects.findProject("NoWorkflow"));
                Assert.Equal("1", Text(cs, "select count(*) as t from tblProject where Projectname = 'NoWorkflow' and Active = 0"));
                Assert.Contains(ASConfiguration.ProjectInfoMessages, m => m.Code == 3103 && m.Msg == "The workflow file can not be found.");
            }
            finally
            {
                // The pconfig folder is removed so that later tests see only the shipped project.
                Directory.Delete(pconfig, true);
            }
        }
    }
}
