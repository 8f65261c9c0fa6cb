/*
 * Checks the Last.fm lookups in AlbumDataManager by both their out values and the
 * reference-database rows they leave behind. The last argument sets how old a cached row may be: 0
 * always fetches and returns true, while 30 lets a fresh row answer without a request and returns
 * false. The final test checks whether GenerateCatalog.imgUrl copies a web image into the catalog
 * folder or passes the URL through.
 */
using System;
using System.IO;
using CatGen;
using iTunesLibrary;
using Xunit;

namespace iTunesUtilities.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so these tests do not overlap while
    /// using the static reference database.
    /// </summary>
    [Collection("last.fm")]
    public class LastFmTests
    {
        [Fact]
        public void ArtistAndAlbumTextAndImagesComeFromLastFm()
        {
            string summary, info, image, page;
            // The artist is asked for in lower case, but its row is found below under the key
            // MakeKey gives: upper case, with no spaces and no leading "the".
            Assert.True(AlbumDataManager.GetLastFMArtistData("the paper lanterns", out summary, out info, out image, out page, 0));
            Assert.StartsWith("The Paper Lanterns are a made-up", summary);
            Assert.EndsWith("the night shift.", info);
            Assert.Contains("/serve/126/", image);
            Assert.Equal("http://www.last.fm/music/The+Paper+Lanterns", page);
            ReferenceDB.ArtistRow artist = AlbumDataManager.GetArtistData("PAPERLANTERNS");
            Assert.Equal(page, artist.LastFMPage);
            Assert.Equal(summary, artist.ArtistSummary);

            // The album key is made the way the library makes it, so the row that
            // GetLastFMAlbumData fills is the one GetAlbumData finds afterwards.
            string key = Track.MakeAlbumKey("The Paper Lanterns", "Night Ferry", false);
            Assert.True(AlbumDataManager.GetLastFMAlbumData("The Paper Lanterns", "Night Ferry", key, out summary, out info, out image, out page, 0));
            Assert.Equal("Night Ferry is the second record, slower and quieter than the first.", summary);
            Assert.Contains("/serve/126/", image);
            ReferenceDB.AlbumRow album = AlbumDataManager.GetAlbumData(key);
            Assert.Equal(image, album.WebPath);
            Assert.Equal("http://www.last.fm/music/The+Paper+Lanterns/Night+Ferry", album.LastFMPage);
        }

        [Fact]
        public void CachedTextIsReadBackFromReferenceXmlWithinItsAgeWithoutARequest()
        {
            string summary, info, image, page;
            // The first call makes the row. The summary is then changed in memory and the database
            // is saved and reloaded, so the edited text can only come back from the saved XML.
            AlbumDataManager.GetLastFMArtistData("Mirela Vance", out summary, out info, out image, out page, 0);
            AlbumDataManager.GetArtistData("MIRELAVANCE").ArtistSummary = "from the cache";
            AlbumDataManager.SaveReferenceDB();
            AlbumDataManager.LoadReferenceDB();

            // The row was checked moments ago, so with an age of 30 no request is made, false is
            // returned and the out values come from the row.
            Assert.False(AlbumDataManager.GetLastFMArtistData("Mirela Vance", out summary, out info, out image, out page, 30));
            Assert.Equal("from the cache", summary);
            // An age of 0 ignores the row and fetches again, which replaces the edited summary.
            Assert.True(AlbumDataManager.GetLastFMArtistData("Mirela Vance", out summary, out info, out image, out page, 0));
            Assert.Equal("Mirela Vance is a made-up pianist who records in greenhouses.", summary);
        }

        [Fact]
        public void UserContributedTextNoticeIsCut()
        {
            string summary, info, image, page;
            // A key never used before means no existing album row is involved.
            AlbumDataManager.GetLastFMAlbumData("The Paper Lanterns", "Harbour Lights", "HL_" + Guid.NewGuid().ToString("N"), out summary, out info, out image, out page, 0);
            // The text ends with the album's own words and keeps the newline between its two
            // paragraphs, so any trailing notice has been cut.
            Assert.Equal("Harbour Lights is the band's first record, taped live in the ferry terminal.\nEvery song was written on a crossing.", info);
        }

        [Fact]
        public void UnknownArtistGivesNothing()
        {
            string summary, info, image, page;
            string name = "Nobody " + Guid.NewGuid().ToString("N");
            // A random name is one the service cannot know.
            AlbumDataManager.GetLastFMArtistData(name, out summary, out info, out image, out page, 0);
            Assert.Equal("", summary + info + image + page);
            // All four values are empty, yet the check time is still written to the row, so the
            // miss itself is recorded.
            Assert.False(AlbumDataManager.GetArtistData(MusicLibrary.MakeKey(name)).IsLastFMLastCheckedNull());
        }

        [Fact]
        public void IncorrectTagIsRedirectedToTheNamedArtist()
        {
            string summary, info, image, page;
            // The name is given without the leading "The", yet the result is The Paper Lanterns'
            // own summary and page.
            AlbumDataManager.GetLastFMArtistData("Paper Lanterns", out summary, out info, out image, out page, 0);
            Assert.StartsWith("The Paper Lanterns are a made-up", summary);
            Assert.Equal("http://www.last.fm/music/The+Paper+Lanterns", page);
        }

        [Fact]
        public void ImageUrlsAreCopiedKeptOrPassedOn()
        {
            // A random file name keeps the copied file from matching one left by an earlier run.
            string web = "http://ws.audioscrobbler.com/serve/64/" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".png";
            GenerateCatalog copying = new GenerateCatalog("iTLT", false, true, false);
            // With these flags the image is saved under the catalog folder, and the returned
            // relative path is "covers" joined with "artist_" plus the URL's last segment.
            string copied = copying.imgUrl(web);
            Assert.Equal(Path.Combine("covers", "artist_" + web.Substring(web.LastIndexOf('/') + 1)), copied);
            Assert.True(File.Exists(Path.Combine(copying.CatalogFolder, copied)));

            // With these flags imgUrl returns its argument unchanged, whether it is a web URL or
            // any other string.
            GenerateCatalog linking = new GenerateCatalog("iTLT", true, false, false);
            Assert.Equal(web, linking.imgUrl(web));
            Assert.Equal("x", linking.imgUrl("x"));
        }
    }
}
