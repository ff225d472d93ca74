/*
 * Checks the texts of the language file and of a second language file built from it, the language
 * picked from the browser's Accept-Language header, return-code texts, the instcode string of a
 * manual activation, and round trips through the string encryption extensions. LanguageCollection
 * is static, so each language test first copies the shipped configuration back, and the test that
 * reads an extra file copies it back again at the end. The Collection attribute puts these tests
 * in the ASConfiguration collection, which xUnit runs one test at a time.
 */
using System.IO;
using System.Security.Cryptography;
using System.Web;
using System.Web.Hosting;
using SelvaLix.Extensions;
using SelvaLix.Impl;
using Xunit;

namespace AS6.Tests
{
    // The texts of the language file, the browser's language, return-code texts, the instcode string of a manual activation,
    // and the encryption of configuration secrets
    [Collection("ASConfiguration")]
    public class TextsAndSecretsTests
    {
        // a browser request that names its languages
        private class BrowserRequest : SimpleWorkerRequest
        {
            /// <summary>
            /// The Accept-Language value the request reports; null gives a request without that
            /// header.
            /// </summary>
            private readonly string languages;

            /// <summary>
            /// The base request gets the root virtual path, the test directory, the page
            /// Login.aspx, an empty query and a StringWriter for output, which is enough for
            /// HttpContext to build a Request.
            /// </summary>
            public BrowserRequest(string languages) : base("/", TestConfig.BaseDir, "Login.aspx", "", new System.IO.StringWriter())
            {
                this.languages = languages;
            }

            public override string GetKnownRequestHeader(int index)
            {
                // Only the Accept-Language header is answered; every other known header is
                // reported as absent.
                return index == HeaderAcceptLanguage ? languages : null;
            }
        }

        [Fact]
        public void TextsComeFromTheLanguageFileWithTheirValuesAndInEnglishWhenMissing()
        {
            TestConfig.CopyShippedConfig();
            // Text 4057 takes one value, here 3, and puts it into its place in the text.
            Assert.Equal("Copy protection key for 3 licences", LanguageCollection.getTextForID("english", 4057, "3"));
            // The language name is matched without regard to case, and the values SAMPLE and Days
            // fill their places in order.
            Assert.Equal("In module SAMPLE the field Days is not set.", LanguageCollection.getTextForID("English", 4518, "SAMPLE", "Days"));
            // The shipped file has no german language, so the English text comes back.
            Assert.Equal("Information", LanguageCollection.getTextForID("german", 306));
            // An id without a text gives an empty string, not an exception.
            Assert.Equal("", LanguageCollection.getTextForID("english", 1));
            Assert.True(LanguageCollection.Exists("English"));
            Assert.False(LanguageCollection.Exists("german"));
            // Name and code map both ways: the code of english leads back to the language named
            // English.
            Assert.Equal("English", LanguageCollection.Languages.GetLanguageByCode(LanguageCollection.Languages["english"].Code).Name);

            // a second language that has only some of the texts
            string file = Path.Combine(TestConfig.BaseDir, "language-de.xml");
            // Builds language-de.xml from the shipped file: a german language with code de goes in
            // before the references, and only text 306 gets a german translation.
            File.WriteAllText(file, File.ReadAllText(Path.Combine(TestConfig.BaseDir, "language.xml"))
                .Replace("<references>", "<language><name>Deutsch</name><shortname>german</shortname><tagname>german</tagname><code>de</code></language>\n  <references>")
                .Replace("<english>Information</english>", "<english>Information</english><german>Hinweis</german>"));
            LanguageCollection.ReadLanguageFile(file);
            Assert.Equal("Hinweis", LanguageCollection.getTextForID("german", 306));
            // Text 4054 has no german entry in the new file, so the English text yes is returned.
            Assert.Equal("yes", LanguageCollection.getTextForID("german", 4054));
            TestConfig.CopyShippedConfig();
        }

        [Fact]
        public void TheBrowsersFirstKnownLanguageIsTakenElseTheDefault()
        {
            TestConfig.CopyShippedConfig();
            // de-DE is not a known language here, so the next entry, en, gives english ahead of
            // the default german.
            Assert.Equal("english", LanguageCollection.GetDefaultLanguageFromBrowser(new HttpContext(new BrowserRequest("de-DE,en;q=0.8")).Request, "german"));
            // A header without a known language, or no header at all, falls back to the default
            // that is passed in.
            Assert.Equal("german", LanguageCollection.GetDefaultLanguageFromBrowser(new HttpContext(new BrowserRequest("fr-FR")).Request, "german"));
            Assert.Equal("german", LanguageCollection.GetDefaultLanguageFromBrowser(new HttpContext(new BrowserRequest(null)).Request, "german"));
        }

        [Fact]
        public void ReturnCodesGetTheirTextsAndAnInstcodeItsPlace()
        {
            // The second argument selects the text for the same code: for 3018, 2 gives the module
            // text, 4 the licence text and 1 the activation key text.
            Assert.Equal("key already used", WebFrontendHelper.GetRequestResultString("3010", 2));
            Assert.Equal("module is locked", WebFrontendHelper.GetRequestResultString("3018", 2));
            Assert.Equal("licence is locked", WebFrontendHelper.GetRequestResultString("3018", 4));
            Assert.Equal("activation key is locked", WebFrontendHelper.GetRequestResultString("3018", 1));
            // A code without a text comes back unchanged.
            Assert.Equal("4711", WebFrontendHelper.GetRequestResultString("4711", 2));

            // NumberOfInstCodes (appSetting, default 14) fields, each ended by ';'
            Assert.Equal(";;1A2B3C4D;" + new string(';', 11), WebFrontendHelper.InstCodeString("1A2B3C4D", "3"));
            // Index 15 lies past the 14 fields, so the code is placed nowhere and every field
            // stays empty.
            Assert.Equal(new string(';', 14), WebFrontendHelper.InstCodeString("1A2B3C4D", "15"));
            // A non-numeric index gives an empty string, not an exception.
            Assert.Equal("", WebFrontendHelper.InstCodeString("1A2B3C4D", "x"));
        }

        [Fact]
        public void SecretsAreEncryptedAndDecryptedBack()
        {
            const string secret = "Server=127.0.0.1;Uid=as6;Pwd=Müller€;";
            // The secret holds non-ASCII characters, so the round trip also checks how they are
            // encoded.
            string encrypted = secret.Encrypt();
            Assert.NotEqual(secret, encrypted);
            Assert.Equal(secret, encrypted.Decrypt());
            // An empty string decrypts to an empty string.
            Assert.Equal("", "".Decrypt());

            // EncryptString works with a default pass phrase or with a given one, and
            // DecryptString must get the same phrase.
            Assert.Equal(secret, secret.EncryptString().DecryptString());
            string withPassPhrase = secret.EncryptString("pass phrase");
            Assert.Equal(secret, withPassPhrase.DecryptString("pass phrase"));
            string wrong;
            // A wrong pass phrase may throw a CryptographicException or return other text; in both
            // cases the secret must not come back.
            try
            {
                wrong = withPassPhrase.DecryptString("other phrase");
            }
            catch (CryptographicException)
            {
                wrong = null;
            }
            Assert.NotEqual(secret, wrong);
        }
    }
}
