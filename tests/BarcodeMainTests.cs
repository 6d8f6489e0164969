/*
 * Tests drive BarcodeMain end to end: each list is a temp file in code page 1255, one label per
 * row with fields split by #^#, passed to Main with a printer name. Printing is checked by
 * counting the pages in the PDF that the queue writes, and failures by the "-1;" prefix and the
 * trailing step, printer and path lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Barcode_MadbekotDll;
using Xunit;

// Needs the printer stand-in, stubs/label-printer.sh: its queue LabelPrinter writes each job as a PDF
// in PdfDir.
public class BarcodeMainTests
{
    const string PdfDir = "/var/spool/cups-pdf/labels";
    static readonly string NL = Environment.NewLine;

    static string WriteList(params string[] rows)
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, rows, Encoding.GetEncoding(1255));
        // Main gets the list as a file URI, not as a plain path.
        return new Uri(path).AbsoluteUri;
    }

    // A matching name prints to that queue; a name that no printer holds prints to the default one.
    [Theory]
    [InlineData("labelp", 2)]
    [InlineData("no-such-printer", 1)]
    public void Main_PrintsOneLabelPerRow(string printerNm, int rows)
    {
        Directory.CreateDirectory(PdfDir);
        string[] before = Directory.GetFiles(PdfDir);
        string list = WriteList(Enumerable.Range(1, rows)
            .Select(i => "729000000001" + i + "#^#חלב תנובה 3% בקרטון#^#6.90#^#מדבקות#^#100" + i).ToArray());

        Assert.Equal("1", new BarcodeMain().Main(list, printerNm));

        string pdf = "";
        // Polls once a second for up to 60 seconds and stops once the PDF ends with %%EOF, so
        // pages are never counted in a half-written file.
        for (int i = 0; i < 60 && !pdf.TrimEnd().EndsWith("%%EOF"); i++)
        {
            Thread.Sleep(1000);
            // Only a file that was absent before the call counts, so older jobs left in PdfDir are
            // ignored.
            string file = Directory.GetFiles(PdfDir).Except(before).FirstOrDefault();
            if (file != null)
                pdf = File.ReadAllText(file, Encoding.GetEncoding(28591));
        }
        // The \b keeps /Type /Pages, the page tree node, from counting as a page.
        Assert.Equal(rows, Regex.Matches(pdf, @"/Type\s*/Page\b").Count);
    }

    [Fact]
    public void Main_ReportsTheErrorStepPrinterAndPath()
    {
        string missing = new Uri(Path.Combine(Path.GetTempPath(), "no-such-list.txt")).AbsoluteUri;
        string res = new BarcodeMain().Main(missing, "labelp");
        Assert.StartsWith("-1;", res);
        Assert.EndsWith(NL + " Err_L:--after get printer---LabelPrinter" + NL + " printer:LabelPrinter" + NL + " Path:" + missing, res);

        // A row with only two fields makes Main fail at the list step.
        string shortRow = WriteList("7290000000011#^#חלב");
        BarcodeMain main = new BarcodeMain();
        res = main.Main(shortRow, "labelp");
        Assert.StartsWith("-1;", res);
        Assert.EndsWith(NL + " Err_L:--after list--" + NL + " printer:LabelPrinter" + NL + " Path:" + shortRow, res);

        // The same object prints the next list alone, after a call that failed on a row.
        Assert.Equal("1", main.Main(WriteList("7290000000012#^#חלב#^#6.90#^#מדבקות#^#1002"), "labelp"));
    }

    [Fact]
    public void List_all_Printers_MatchesPartOfTheNameInAnyCase()
    {
        BarcodeMain main = new BarcodeMain();
        Assert.Equal("LabelPrinter", main.List_all_Printers("labelp"));
        Assert.Equal("", main.List_all_Printers("no-such-printer"));
    }
}
