/*
 * Tests a resource lookup class against .resources files written into a temporary folder: an en_GB
 * file with three strings and a de_DE file with one. The tests check lookup by key, fallback to
 * the key itself, placeholder substitution, mapping of culture names to the files present, and
 * English fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using ResourceMgr;
using Xunit;

// The loggers keep static state and the dialog runs one at a time, so the tests run in sequence.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    public class ResourceMgrTests : IDisposable
    {
        private readonly string m_strDir = Path.Combine(Path.GetTempPath(), "resmgr-" + Guid.NewGuid().ToString("N"));

        public ResourceMgrTests()
        {
            Directory.CreateDirectory(m_strDir);
            // The empty value for Empty lets a test show that an empty string also falls back to
            // the key.
            fnWrite(Path.Combine(m_strDir, "App.en_GB.resources"), "Hello", "Hello", "Load", "Load '%2' for '%1'", "Empty", "");
            fnWrite(Path.Combine(m_strDir, "App.de_DE.resources"), "Hello", "Hallo");
        }

        public void Dispose()
        {
            Directory.Delete(m_strDir, true);
        }

        /// <summary>
        /// The arguments are expected as key, value, key, value, so their count must be even.
        /// Disposing the writer is what writes the file.
        /// </summary>
        internal static void fnWrite(string strFile, params string[] astrPairs)
        {
            using (ResourceWriter objWriter = new ResourceWriter(strFile))
            {
                for (int i = 0; i < astrPairs.Length; i += 2)
                {
                    objWriter.AddResource(astrPairs[i], astrPairs[i + 1]);
                }
            }
        }

        [Fact]
        public void ReadsStringsAndFallsBackToTheKey()
        {
            KResourceMgr objMgr = new KResourceMgr("App", "en_GB", m_strDir);

            Assert.Equal("Hello", objMgr.fnGetResourceString("Hello"));
            Assert.Equal("Missing", objMgr.fnGetResourceString("Missing"));
            Assert.Equal("Empty", objMgr.fnGetResourceString("Empty"));
            // Here %1 and %2 take the list items in order: a and b give "Load 'b' for 'a'".
            Assert.Equal("Load 'b' for 'a'", objMgr.fnGetResourceString("Load", new List<string> { "a", "b" }));
            // A missing key is returned unchanged even when arguments are given.
            Assert.Equal("Missing", objMgr.fnGetResourceString("Missing", new List<string> { "a" }));
        }

        [Fact]
        public void CultureVariantsCollapseAndCanBeSwitched()
        {
            // No de_AT file exists, so de-AT resolves to de_DE, the only German file here.
            KResourceMgr objMgr = new KResourceMgr("App", "de-AT", m_strDir);
            Assert.Equal("de_DE", objMgr.CultureName);
            Assert.Equal("Hallo", objMgr.fnGetResourceString("Hello"));

            objMgr.CultureName = "en-US";
            Assert.Equal("en_GB", objMgr.CultureName);
            Assert.Equal("Hello", objMgr.fnGetResourceString("Hello"));

            // A culture made only of whitespace resolves to en_GB.
            Assert.Equal("en_GB", new KResourceMgr("App", " ", m_strDir).CultureName);
        }

        [Fact]
        public void MissingCultureFallsBackToEnglishInTheSameFolder()
        {
            KResourceMgr objMgr = new KResourceMgr("App", "fr-FR", m_strDir);
            // With no French file, the English file in the same folder is used. Without arguments,
            // the template comes back with its placeholders intact.
            Assert.Equal("Load '%2' for '%1'", objMgr.fnGetResourceString("Load"));
        }
    }
}
