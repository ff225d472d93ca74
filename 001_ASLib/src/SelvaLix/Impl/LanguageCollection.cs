/*
 * Loads localized texts from an XML language file into a static, process-wide collection and looks
 * them up by language short name and numeric id. Each language element yields a Language whose
 * id/text pairs come from its own file or from the main file's reference elements, read through
 * the language's tag name. getTextForID loads lazily, falls back to English and fills numbered
 * placeholders; GetDefaultLanguageFromBrowser maps a request's accepted languages to a loaded
 * language.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PelteLin.NET;

using System.Web;
using System.Xml;
using System.IO;
using System.Threading;

namespace SelvaLix.Impl
{
    public class LanguageCollection
    {
        /// <summary>
        /// Last path that ReadLanguageFile found on disk; the parameterless overload reloads from
        /// it, and it stays null until such a call.
        /// </summary>
        private static string sPath;
        /// <summary>
        /// Shared by all callers; a reload replaces the whole collection rather than changing it in
        /// place.
        /// </summary>
        private static Languages languages = new Languages();
        public static Languages Languages
        {
            get { return LanguageCollection.languages; }
        }
        /// <summary>
        /// Compares short names case-insensitively, unlike the Languages string indexer.
        /// </summary>
        public static bool Exists(string language)
        {
            for (int i = 0; i < LanguageCollection.Languages.Count; i++)
                if (LanguageCollection.Languages[i].ShortName.ToLower() == language.ToLower()) return true;
            return false;
        }

        public static void ReadLanguageFile()
        {
            ReadLanguageFile(LanguageCollection.sPath);
        }
        public static void ReadLanguageFile(string path)
        {
            // A null, empty or missing path leaves both sPath and the current languages unchanged.
            if (!String.IsNullOrEmpty(path) && File.Exists(path))
            {
                sPath = path;
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                XmlNodeList languages = doc.GetElementsByTagName("language");
                // Every reference element in the whole file is handed to each Language as fallback
                // data for languages without their own file.
                XmlNodeList references = doc.GetElementsByTagName("reference");

                // Building into a new collection and assigning it only at the end means a parse
                // error, which propagates from doc.Load or a Language constructor, leaves the
                // previous list in place.
                Languages loaded = new Languages();

                if (languages.Count > 0)
                {
                    for (int i = 0; i < languages.Count; i++)
                    {
                        loaded.Add(new Language(languages.Item(i), references));
                    }
                }
                LanguageCollection.languages = loaded;
            }
        }

 

        public static string getTextForID(string language, int id)
        {
            string sName = "";

            if (LanguageCollection.Languages.Count == 0)
            {
                LanguageCollection.ReadLanguageFile();
            }

            for (int i = 0; i < LanguageCollection.Languages.Count; i++)
            {
                if (LanguageCollection.Languages[i].ShortName.ToLower() == language.ToLower())
                {
                    // The first language whose short name matches case-insensitively supplies the
                    // text; tabs are removed and surrounding whitespace trimmed.
                    sName = LanguageCollection.Languages[i].getTextForID(id).Replace("\t", "").Trim();
                    break;
                }
            }
            // A missing text falls back to the "english" entry; the recursive call cannot recurse
            // again because its language is "english".
            if (String.IsNullOrEmpty(sName) && language != "english")
            {
                sName = getTextForID("english", id);
            }
            // If even the fallback is empty the file is reloaded, which helps only later calls;
            // this call still returns an empty string.
            if (String.IsNullOrEmpty(sName))
                LanguageCollection.ReadLanguageFile();

            return sName;
        }

        /// <summary>
        /// Replaces every "(1)" in the text, e.g. "Page (1)" with "4" gives "Page 4"; an empty text
        /// is returned unchanged.
        /// </summary>
        public static string getTextForID(string language, int id, string inBracket1)
        {
            string sValue = getTextForID(language, id);
            if (!String.IsNullOrEmpty(sValue))
            {
                return sValue.Replace("(1)", inBracket1);
            }
            else
                return sValue;
        }

        public static string getTextForID(string language, int id, string inBracket1, string inBracket2)
        {
            // Placeholders are filled in order, so text inserted for (1) that itself contains
            // "(2)" is replaced in the next step too.
            string sValue = getTextForID(language, id, inBracket1);
            if (!String.IsNullOrEmpty(sValue))
            {
                return sValue.Replace("(2)", inBracket2);
            }
            else
                return sValue;
        }

        public static string getTextForID(string language, int id, string inBracket1, string inBracket2, string inBracket3)
        {
            string sValue = getTextForID(language, id, inBracket1, inBracket2);
            if (!String.IsNullOrEmpty(sValue))
            {
                return sValue.Replace("(3)", inBracket3);
            }
            else
                return sValue;
        }

        public static string GetDefaultLanguageFromBrowser(HttpRequest Request, string defaultLanguage)
        {
            string sURL;

            String sLanguage = "";

            try
            {
                for (int i = 0; i < Request.UserLanguages.Length; i++)
                {
                    sURL = Request.UserLanguages[i];

                    if (sURL.IndexOf("-") != -1)
                    {
                        // Drops the region part, so "de-CH" becomes "de".
                        sURL = sURL.Split('-')[0];
                    }

                    for (int j = 0; j < LanguageCollection.Languages.Count; j++)
                    {
                        // Uses substring containment, so an entry such as "en;q=0.8" still matches
                        // code "en"; the first language in collection order whose code occurs
                        // wins.
                        if (sURL.IndexOf(LanguageCollection.Languages[j].Code) != -1)
                        {
                            sLanguage = LanguageCollection.Languages[j].ShortName;
                            break;
                        }
                    }

                    // Browser entries are tried in the order sent, and the first one that maps to
                    // a language ends the search.
                    if (sLanguage != "") break;
                }
            }
            catch (Exception)
            {
                sLanguage = "";
            }

            if (sLanguage == "")
            {
                sLanguage = defaultLanguage;
            }
            return sLanguage;
        }

    }

    public class Languages : CollectionBase
    {
        // Insert an object to our collection
        public void Add(Language obj)
        {
            this.List.Add(obj);
        }

        // Return our objects in the collection
        public Language this[int index]
        {
            get
            {
                return this.List[index] as Language;
            }
        }

        /// <summary>
        /// Exact, case-sensitive short-name match; null when none matches.
        /// </summary>
        public Language this[string shortname]
        {
            get
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].ShortName == shortname)
                        return this[i];
                }

                return null;
            }
        }

        public Language GetLanguageByName(string name)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Name == name)
                    return this[i];
            }

            return null;
        }

        public Language GetLanguageByShortName(string shortname)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].ShortName == shortname)
                    return this[i];
            }

            return null;
        }

        public Language GetLanguageByCode(string code)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i].Code == code)
                    return this[i];
            }

            return null;
        }
    }

    /// <summary>
    /// One language: its metadata from the main file plus a list of LanguageReference id/text pairs
    /// held in the CollectionBase list.
    /// </summary>
    public class Language : CollectionBase
    {
        private string sName;
        public string Name
        {
            get { return sName; }
        }

        private string sShortName;
        public string ShortName
        {
            get { return sShortName; }
        }

        private string sTagName;
        public string TagName
        {
            get { return sTagName; }
        }

        private string sImagePath;
        public string Image
        {
            get
            {
                return sImagePath;
            }
        }

        private string sLanguageFilePath;

        private string sCode;
        public string Code
        {
            get { return sCode; }
        }

        public LanguageReference this[int index]
        {
            get
            {
                return this.List[index] as LanguageReference;
            }
        }

        public Language()
        {
            sName = "";
        }

        public Language(XmlNode node, XmlNodeList list)
        {
            // Each metadata field is set only when its child element exists; otherwise the field
            // stays null.
            if (node.SelectSingleNode("name") != null && node.SelectSingleNode("name").InnerText != null)
            {
                sName = node.SelectSingleNode("name").InnerText;
            }
            if (node.SelectSingleNode("shortname") != null && node.SelectSingleNode("shortname").InnerText != null)
            {
                sShortName = node.SelectSingleNode("shortname").InnerText;
            }
            if (node.SelectSingleNode("tagname") != null && node.SelectSingleNode("tagname").InnerText != null)
            {
                sTagName = node.SelectSingleNode("tagname").InnerText;
            }
            if (node.SelectSingleNode("image") != null && node.SelectSingleNode("image").InnerText != null)
            {
                sImagePath = node.SelectSingleNode("image").InnerText;
            }
            if (node.SelectSingleNode("path") != null && node.SelectSingleNode("path").InnerText != null)
            {
                // A path without a colon counts as relative to the application base directory,
                // e.g. "lang\de.xml" under "C:\app" becomes "C:\app\lang\de.xml"; a path with a
                // drive colon is used as given.
                if (node.SelectSingleNode("path").InnerText.IndexOf(":") == -1)
                {
                    sLanguageFilePath = Thread.GetDomain().BaseDirectory;
                    if (!sLanguageFilePath.EndsWith("\\"))
                        sLanguageFilePath += "\\";
                    sLanguageFilePath += node.SelectSingleNode("path").InnerText;
                }
                else
                {
                    sLanguageFilePath = node.SelectSingleNode("path").InnerText;
                }
            }
            if (node.SelectSingleNode("code") != null && node.SelectSingleNode("code").InnerText != null)
            {
                sCode = node.SelectSingleNode("code").InnerText;
            }

            // Without a usable own file the references come from the main file's list; File.Exists
            // returns false for null, so a language without a path child also lands here.
            if (sLanguageFilePath == "" || !File.Exists(sLanguageFilePath))
            {
                if (list != null)
                {
                    this.ReadReferences(list);
                }
            }
            else
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(sLanguageFilePath);

                // An own file replaces the main file's references entirely; only its reference
                // elements are read.
                XmlNodeList list2 = doc.GetElementsByTagName("reference");
                this.ReadReferences(list2);
            }
        }

        private void ReadReferences(XmlNodeList list)
        {
            // Each reference node becomes one LanguageReference read through this language's tag
            // name; an empty list or an empty tag name throws, which aborts the whole
            // ReadLanguageFile call.
            if (list.Count > 0 && sTagName != "")
            {
                for (int j = 0; j < list.Count; j++)
                {
                    this.List.Add(new LanguageReference(list[j], sTagName));
                }
            }
            else
                throw new Exception("Couldn't read language data. The language file seems to be invalid!");
        }

        /// <summary>
        /// Linear search returning the first entry with the id, or an empty string, which the
        /// collection-level lookup treats as missing.
        /// </summary>
        public string getTextForID(int id)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if ((this.List[i] as LanguageReference).ID == id)
                    return (this.List[i] as LanguageReference).Value;
            }
            return "";
        }
    }

    public class LanguageReference
    {
        private int iID;
        public int ID
        {
            get { return iID; }
            set { iID = value; }
        }
        private string sValue = "";
        public string Value
        {
            get { return sValue; }
            set { sValue = value; }
        }
        public LanguageReference()
        {
            iID = 0;
            sValue = "";
        }

        public LanguageReference(XmlNode node, string tagname)
        {
            if (node.SelectSingleNode("id").InnerText != null)
            {
                iID = Convert.ToInt32(node.SelectSingleNode("id").InnerText, 10);
            }
            // The text comes from the child named by the language's tag name, so one reference
            // element can hold texts for several languages side by side; without that child Value
            // stays empty.
            if (node.SelectSingleNode(tagname) != null && node.SelectSingleNode(tagname).InnerText != null)
            {
                sValue = node.SelectSingleNode(tagname).InnerText;
            }
        }
    }
}
