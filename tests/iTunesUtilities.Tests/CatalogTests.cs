/*
 * Tests catalogue generation from a small library of three tracks by two artists. The tests run
 * TaskCatalog, or GenerateCatalog directly, and read back the HTML, CSS and include files written
 * under My Music/iTLT/catalog. They also check that ProcessXml fails without its XML file and how
 * HTMLEncodeSpecialChars encodes non-ASCII text.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using CatGen;
using iTunesLibrary;
using Xunit;

namespace iTunesUtilities.Tests
{
    public class CatalogTests
    {
        private static string LoadTwoArtists()
        {
            string folder = TestLibrary.NewFolder();
            // Two tracks by The Paper Lanterns sit on Harbour Lights with track numbers 1 and 2,
            // and only the first is rated (60). One track by Mirela Vance sits on Glass Orchard
            // with grouping "Side A". That makes the two albums the first test expects in its
            // status message.
            TestLibrary.Load(TestLibrary.Write(folder, TestLibrary.NewPid(), new[] {
                TestLibrary.Track(TestLibrary.NewPid(), "Quay", "The Paper Lanterns", "Harbour Lights", TestLibrary.Url(folder + "/1.mp3"), "Track Number", 1, "Rating", 60),
                TestLibrary.Track(TestLibrary.NewPid(), "Tide", "The Paper Lanterns", "Harbour Lights", TestLibrary.Url(folder + "/2.mp3"), "Track Number", 2),
                TestLibrary.Track(TestLibrary.NewPid(), "Rain on Glass", "Mirela Vance", "Glass Orchard", TestLibrary.Url(folder + "/3.mp3"), "Grouping", "Side A") }, ""));
            return folder;
        }

        private static TaskCatalog Catalog(bool jsIndex, bool optimiseForWeb)
        {
            // Only the tenth argument (jsIndex) and the sixteenth (optimiseForWeb) vary between
            // tests; every other flag, the title "My catalogue" and the theme "Default" stay
            // fixed.
            return new TaskCatalog(false, false, false, false, true, true, false, true, true, jsIndex, true, true, true,
                false, false, optimiseForWeb, false, "My catalogue", "Default");
        }

        private static string CatalogFile(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTLT", "catalog", name);
        }

        [Fact]
        public void CatalogJobWritesThePageAndItsFiles()
        {
            LoadTwoArtists();

            ProgressEventArgs result = Catalog(false, false).Go();

            Assert.Equal("Processed 2 albums.", result.StatusMsg);
            string html = File.ReadAllText(CatalogFile("catalog.html"));
            // "***</span>" is expected because the only rated track, at 60, should show as three
            // stars.
            foreach (string text in new[] { "<title>My catalogue</title>", "The Paper Lanterns", "Mirela Vance", "Harbour Lights", "Glass Orchard", "Quay", "Tide", "Side A", "***</span>" })
                Assert.Contains(text, html);
            // Quay must come before Tide, matching their track numbers 1 and 2 within the album.
            Assert.True(html.IndexOf("Quay") < html.IndexOf("Tide"));
            string css = File.ReadAllText(CatalogFile("catalog.css"));
            Assert.DoesNotMatch("<[a-zA-Z-]+>", Regex.Replace(css, @"/\*.*?\*/", ""));
            foreach (string file in new[] { "catalog_minified.html", "print.css", "theme.css" })
                Assert.True(File.Exists(CatalogFile(file)), file);
            // With jsIndex off, no script file may be written.
            Assert.False(File.Exists(CatalogFile("catalog.js")));
        }

        [Fact]
        public void OptimisedCatalogMovesEachArtistIntoAnIncludeFile()
        {
            LoadTwoArtists();
            // The images folder is created beforehand so that the check below shows the optimised
            // run removes it, not merely that it never existed.
            Directory.CreateDirectory(CatalogFile(Path.Combine("images", "small")));

            Catalog(true, true).Go();

            string html = File.ReadAllText(CatalogFile("catalog.html"));
            Assert.False(Directory.Exists(CatalogFile("images")));
            // The expected ids show the form this test relies on: "The Paper Lanterns" gives
            // P_PAPERLANTERNS and "Mirela Vance" gives M_MIRELAVANCE, and these also name the
            // include files.
            Assert.Contains("<div id=\"P_PAPERLANTERNS\" class=\"artist\">", html);
            // In the optimised page an artist's albums live only in its include file, so the album
            // name must be missing here and present in the include.
            Assert.DoesNotContain("Harbour Lights", html);
            Assert.Contains("catalog.js", html);
            string include = File.ReadAllText(CatalogFile(Path.Combine("include", "P_PAPERLANTERNS.txt")));
            Assert.Contains("<div class=\"artistHeader\">", include);
            Assert.Contains("Harbour Lights", include);
            Assert.EndsWith("<div class=\"artistFooter\"></div>", include.TrimEnd());
            Assert.True(File.Exists(CatalogFile(Path.Combine("include", "M_MIRELAVANCE.txt"))));
            Assert.False(File.Exists(CatalogFile("catalog.xml")));
        }

        /// <summary>
        /// ProcessXml gets a catalogue XML with a root element and no artists, so only the
        /// stylesheet reflects the flags. The parameters map to ProcessXml's positions 2 (jsIndex),
        /// 4 (albumInfo), 5 (covers), 6 (tracks), 8 (oneTrackPerLine) and 9 (shorterInfo).
        /// </summary>
        private static string Css(bool jsIndex, bool covers, bool albumInfo, bool tracks, bool oneTrackPerLine, bool shorterInfo)
        {
            GenerateCatalog gen = new GenerateCatalog("iTLT", true, false, false);
            File.WriteAllText(gen.XmlPath, "<Catalog title=\"t\" indexed=\"N\"/>");
            gen.ProcessXml(false, jsIndex, false, albumInfo, covers, tracks, false, oneTrackPerLine, shorterInfo, "t", "Default", false);
            return File.ReadAllText(CatalogFile("catalog.css"));
        }

        [Fact]
        public void StylesheetFollowsTheLayoutOptions()
        {
            string coversOnly = Css(false, true, false, false, false, false);
            Assert.Contains("display:inline-block; width:187px", coversOnly);
            // With covers shown, album text is indented 136px; the indexed case below, with covers
            // off, expects 6px instead.
            Assert.Contains("margin-left:136px", coversOnly);
            Assert.Contains(".artist { display:block;", coversOnly);

            string full = Css(false, true, true, true, true, false);
            Assert.Contains("/*<album-display-inline-1>*/", full);
            Assert.Contains(".lessInfo { display:none; }", full);
            Assert.Contains(".moreInfo { display:inline; }", full);
            Assert.Contains(".track { display:block;", full);

            string indexed = Css(true, false, true, true, false, false);
            // With a JS index, artists start hidden (display:none) instead of display:block, and
            // the shorter-info text and "more" link show inline.
            Assert.Contains(".artist { display:none;", indexed);
            Assert.Contains(".lessInfo { display:inline; }", indexed);
            Assert.Contains(".moreLink { display:inline;", indexed);
            Assert.Contains("margin-left:6px", indexed);

            Assert.Contains(".moreInfo { display:none; }", Css(false, false, true, true, false, true));
        }

        [Fact]
        public void ProcessXmlNeedsTheCatalogXml()
        {
            GenerateCatalog gen = new GenerateCatalog("iTLT", true, false, false);
            // Assert.Throws needs exactly Exception, not a subclass. Here the catalogue XML has
            // not been written by this instance before ProcessXml runs.
            Exception e = Assert.Throws<Exception>(() => gen.ProcessXml(false, true, true, true, true, true, true, false, false, "t", "Default", true));
            Assert.Contains("xml file is expected", e.Message);
            // Listing themes still works and includes Default.
            Assert.Contains("Default", gen.GetThemes().ToArray());
        }

        [Fact]
        public void NonAsciiCharactersBecomeCharacterReferences()
        {
            // Non-ASCII characters become decimal references (é is 233, ½ is 189), while ASCII
            // characters, including the angle brackets, pass through unchanged.
            Assert.Equal("Caf&#233; &#189; <b>", Catalog(false, false).HTMLEncodeSpecialChars("Café ½ <b>"));
        }
    }
}
