/*
 * Tests the example page that reads and writes text files by downloading it and comparing its
 * HTML-decoded text, and by counting lines in the day's log file before and after a request.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace GeoSAMLLogin.Tests
{
    /// <summary>
    /// TextFromFile and TextToFile as a page calls them: the example page that tools/site.sh
    /// serves from 002_TextFromToFile/example on 127.0.0.1:8082.
    /// </summary>
    public class TextFromToFileTests
    {
        /// <summary>
        /// Decoding turns entities back into characters, so ø and the replacement character U+FFFD
        /// compare as literals.
        /// </summary>
        private static string ExamplePage() => WebUtility.HtmlDecode(new WebClient().DownloadString("http://127.0.0.1:8082/Default.aspx"));

        [Fact]
        public void PageReadsTheFileAsStringAndLinesInEitherEncoding()
        {
            var page = ExamplePage();
            // Reading the file as UTF-8 turns each ø into U+FFFD, while ISO-8859-1 shows it
            // correctly.
            Assert.Contains("UTF-8: Navn: S\uFFFDren HansenBy: K\uFFFDbenhavnPostnummer: 2100Telefon:", page);
            Assert.Contains("ISO-8859-1: Navn: Søren HansenBy: KøbenhavnPostnummer: 2100Telefon:", page);
            Assert.Contains("<ul id=\"lines\"><li>Navn: Søren Hansen</li><li>By: København</li><li>Postnummer: 2100</li><li>Telefon:</li></ul>", page);
            // Only the text after each label is kept, so the empty Telefon line gives an empty
            // item.
            Assert.Contains("<ul id=\"values\"><li>Søren Hansen</li><li>København</li><li>2100</li><li></li></ul>", page);
            // A missing file yields the error text and a count of 0 lines instead of an exception.
            Assert.Contains("missing.txt: FEJL i indlæsning af tekst fra fil. (0 linjer)", page);
        }

        [Fact]
        public void PageAppendsATimedLineToTheDaysLog()
        {
            var log = SiteTests.RepoPath("002_TextFromToFile/example/texts/log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            // The day's log may not exist yet, in which case the count starts at 0.
            var before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
            ExamplePage();
            var lines = File.ReadAllLines(log);
            Assert.Equal(before + 1, lines.Length);
            Assert.Matches(@"^\d\d:\d\d:\d\d - Default.aspx vist for 127.0.0.1$", lines.Last());
        }
    }
}
