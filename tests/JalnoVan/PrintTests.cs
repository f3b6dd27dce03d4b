/*
 * Checks printed receipts through the PDFs they produce. Each test makes a digit-only marker and
 * prints text that contains it. PdfText then polls ~/PDF for a recently written PDF whose text, as
 * extracted by pdftotext, contains that marker. RemoteMqTests also uses PdfText to confirm its
 * remote print jobs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Client.QPY.Cmd;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Receipts go to CUPS' default PDF printer; each is found in ~/PDF by a text of its own.
    /// </summary>
    public class PrintTests
    {
        /// <summary>
        /// Digits only: the PDF's text loses letter pairs such as "ff" that print as one glyph.
        /// </summary>
        private static string Marker()
        {
            // The first eight bytes of a new GUID are read as an unsigned 64-bit number, so the
            // marker is up to 20 decimal digits and is unlikely to repeat between tests.
            return BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0).ToString();
        }

        internal static string PdfText(string marker)
        {
            string folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            // Files written up to a minute before the call still count, because the print is sent
            // before PdfText starts looking; older PDFs are skipped, and the marker picks the
            // right one among the rest.
            DateTime start = DateTime.Now.AddMinutes(-1);
            string found = null;
            Ui.WaitFor(() =>
            {
                // Each pass converts every recent PDF again, and a missing folder counts as not
                // found yet, so a printer that is slow to create ~/PDF is simply polled again.
                found = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf")
                    .Where(f => File.GetLastWriteTime(f) > start).Select(ToText)
                    .FirstOrDefault(t => t.Contains(marker)) : null;
                return found != null;
            }, 30000);
            // A timeout becomes a failure that names the marker; otherwise the result is the full
            // text of the first matching PDF.
            Assert.True(found != null, "no PDF holds " + marker);
            return found;
        }

        private static string ToText(string pdf)
        {
            // With "-" as the output, pdftotext writes the text to standard output, and all of it
            // is read before WaitForExit so that a full pipe cannot block the child.
            using (Process p = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false }))
            {
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        [Fact]
        public void PrintsWhatTheWebPageSends()
        {
            string print = Marker(), with = Marker();
            using (JalnoVanHost host = new JalnoVanHost())
            {
                // The JSON escape \n in datas becomes a real newline, which is what the assertion
                // below expects between the two printed lines.
                host.Client.Send("{\"action\":\"print\",\"datas\":\"" + print + " line 1\\n第二行\"}");
                host.Client.Send("{\"action\":\"printwith\",\"source\":\"2\",\"datas\":\"" + with + "\"}");
                Assert.Contains(print + " line 1\n第二行", PdfText(print));
                Assert.StartsWith("采购入库单\n" + with, PdfText(with));
            }
        }

        [Fact]
        public void LongReceiptTakesTwoPages()
        {
            string marker = Marker();
            // There are 100 lines "marker 1" to "marker 100"; the search waits for "marker 100",
            // which only the last line contains, so the whole job has been printed.
            string datas = string.Join("\n", Enumerable.Range(1, 100).Select(i => marker + " " + i));
            new Printer().ClientInfo(datas, "", 0);
            string text = PdfText(marker + " 100");
            // pdftotext ends each page with a form feed, so two form feeds mean two pages.
            Assert.Equal(2, text.Count(c => c == '\f'));
            // Splitting on both newlines and form feeds counts every line on both pages, and all
            // 100 must be there.
            Assert.Equal(100, text.Split('\n', '\f').Count(l => l.StartsWith(marker)));
        }
    }
}
