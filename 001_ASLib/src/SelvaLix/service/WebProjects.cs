using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using log4net;
using SelvaLix.Impl;

namespace SelvaLix.service
{
    /// <summary>
    /// The projects (WebProject) of the service.
    /// The project definitions come from the licprotectorws.config and the files in its sibling directory pconfig
    /// (&lt;Configuration&gt;&lt;Project&gt;...). New or changed files are imported into the database.
    /// </summary>
    public class WebProjects : ArrayList
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Per database: the imported config files with the files their projects were read from (workflow and project XML)
        /// and the time those had when they were imported. Kept for all instances: the projects are refreshed by new instances.
        /// </summary>
        private static Dictionary<string, Dictionary<string, Dictionary<string, DateTime>>> importedFiles = new Dictionary<string, Dictionary<string, Dictionary<string, DateTime>>>();

        /// <summary>
        /// Finds the project with the given name (ProjectID)
        /// </summary>
        /// <returns>the project or null</returns>
        public WebProject findProject(string projectname)
        {
            foreach (WebProject project in this)
            {
                if (project.Projectname == projectname)
                {
                    return project;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the project with the given name (ProjectID) or description
        /// </summary>
        /// <returns>the project or null</returns>
        public WebProject getProjectByIdOrDesc(string idOrDesc)
        {
            WebProject found = findProject(idOrDesc);
            if (found == null)
            {
                foreach (WebProject project in this)
                {
                    if (project.ProjectDescription == idOrDesc)
                    {
                        found = project;
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Reads the project definitions of the licprotectorws.config and of the files in its sibling directory pconfig.
        /// The projects of new or changed files (or of files whose workflow or project XML has changed) are stored in the database.
        /// </summary>
        /// <param name="licprotectorwsConfigFile">path to the licprotectorws.config</param>
        /// <returns>0 or the code of the first error</returns>
        public int readFromXMLtoImport(string licprotectorwsConfigFile)
        {
            int ret = 0;

            try
            {
                this.Clear();
                string connString = ASConfiguration.ConnectionString;

                List<string> configFiles = new List<string>();
                if (File.Exists(licprotectorwsConfigFile))
                {
                    configFiles.Add(Path.GetFullPath(licprotectorwsConfigFile));
                }
                string pconfigDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(licprotectorwsConfigFile)), "pconfig");
                if (Directory.Exists(pconfigDir))
                {
                    string[] pconfigFiles = Directory.GetFiles(pconfigDir);
                    Array.Sort(pconfigFiles, StringComparer.Ordinal);
                    configFiles.AddRange(pconfigFiles);
                }
                log.Debug(string.Format("Reading project definitions from {0} and {1}: {2} files", licprotectorwsConfigFile, pconfigDir, configFiles.Count));

                if (configFiles.Count == 0)
                {
                    log.Error(string.Format("Neither {0} nor files in {1} can be found.", licprotectorwsConfigFile, pconfigDir));
                    ret = 3005;
                }

                foreach (string configFile in configFiles)
                {
                    if (!isNewOrChanged(connString, configFile))
                    {
                        log.Debug(string.Format("Project definitions in {0} are unchanged.", configFile));
                        continue;
                    }

                    XmlDocument doc = new XmlDocument();
                    try
                    {
                        doc.Load(configFile);
                    }
                    catch (Exception ex)
                    {
                        log.Warn(string.Format("{0} is no XML file with project definitions: {1}", configFile, ex.Message));
                        continue;
                    }

                    XmlNodeList projectnodes = doc.SelectNodes("/Configuration/Project");
                    if (projectnodes.Count == 0)
                    {
                        log.Debug(string.Format("{0} holds no project definitions.", configFile));
                        continue;
                    }

                    bool allRead = true;
                    Dictionary<string, DateTime> usedFiles = new Dictionary<string, DateTime>();
                    usedFiles[configFile] = File.GetLastWriteTimeUtc(configFile);
                    foreach (XmlNode projectnode in projectnodes)
                    {
                        WebProject project = new WebProject();
                        project.projectConfigFile = configFile;
                        int res = project.readFromXMLNode(projectnode);
                        if (res != 0)
                        {
                            log.Error(string.Format("Reading project {0} of {1} failed with {2}", project.Projectname, configFile, res));
                            allRead = false;
                            if (ret == 0)
                            {
                                ret = res;
                            }
                        }

                        foreach (string usedFile in getFilesOf(project))
                        {
                            usedFiles[usedFile] = File.GetLastWriteTimeUtc(usedFile);
                        }

                        if (string.IsNullOrEmpty(project.Projectname))
                        {
                            log.Error(string.Format("A project without ProjectID in {0} is ignored.", configFile));
                        }
                        else
                        {
                            log.Debug(string.Format("Project {0} of {1} is new or changed and will be imported.", project.Projectname, configFile));
                            this.Add(project);
                        }
                    }
                    if (allRead)   // a file with errors is read again next time (e.g. its workflow file may have been added)
                    {
                        lock (importedFiles)
                        {
                            getImportedFiles(connString)[configFile] = usedFiles;
                        }
                    }
                }

                if (this.Count > 0)
                {
                    int res = LPXMLImport.storeWebProjectsAfterImport(connString, this);
                    if (res != 0 && ret == 0)
                    {
                        ret = res;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Importing the project definitions of {0} failed", licprotectorwsConfigFile), ex);
                ret = 3002;
            }

            return ret;
        }

        /// <summary>
        /// Forgets an imported config file: next time it is treated as new.
        /// </summary>
        public void removeFileToRemove(string configFile)
        {
            lock (importedFiles)
            {
                if (!string.IsNullOrEmpty(configFile) && getImportedFiles(ASConfiguration.ConnectionString).Remove(configFile))
                {
                    log.Debug(string.Format("{0} will be imported again next time.", configFile));
                }
            }
        }

        /// <summary>
        /// Lists all projects in the log.
        /// </summary>
        /// <param name="fmtWithCount">headline, {0} is the number of projects</param>
        public void logAll(string fmtWithCount)
        {
            log.Debug(string.Format(fmtWithCount, this.Count));
            for (int i = 0; i < this.Count; i++)
            {
                ((WebProject)this[i]).logMe(i + 1);
            }
        }

        private static Dictionary<string, Dictionary<string, DateTime>> getImportedFiles(string connString)
        {
            Dictionary<string, Dictionary<string, DateTime>> files;
            if (!importedFiles.TryGetValue(connString, out files))
            {
                files = new Dictionary<string, Dictionary<string, DateTime>>();
                importedFiles[connString] = files;
            }
            return files;
        }

        private static bool isNewOrChanged(string connString, string configFile)
        {
            lock (importedFiles)
            {
                Dictionary<string, DateTime> usedFiles;
                if (!getImportedFiles(connString).TryGetValue(configFile, out usedFiles))
                {
                    return true;
                }
                foreach (KeyValuePair<string, DateTime> usedFile in usedFiles)
                {
                    if (!File.Exists(usedFile.Key) || File.GetLastWriteTimeUtc(usedFile.Key) != usedFile.Value)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// the workflow and project XML files a project was read from
        /// </summary>
        private static List<string> getFilesOf(WebProject project)
        {
            List<string> files = new List<string>();
            if (!string.IsNullOrEmpty(project.ConfigAutogeneratorFile) && File.Exists(project.ConfigAutogeneratorFile))
            {
                files.Add(project.ConfigAutogeneratorFile);
            }
            foreach (ProjectXML pxml in project.ProjectXMLs.AllProjectXML)
            {
                if (!string.IsNullOrEmpty(pxml.SourceFile) && File.Exists(pxml.SourceFile))
                {
                    files.Add(pxml.SourceFile);
                }
            }
            return files;
        }
    }
}
