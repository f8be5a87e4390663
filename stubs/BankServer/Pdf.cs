// Replacement of the bank's server (stubs/BankServer): a plain PDF of text lines for statements and
// receipts. The PDF's standard fonts have no Cyrillic, so Russian text is written in Latin letters.
using System.Text;

namespace Stubs.Bank;

public static class Pdf
{
    private const int LinesPerPage = 54;
    private const string Cyrillic = "абвгдеёжзийклмнопрстуфхцчшщъыьэюя";
    private static readonly string[] Latin =
    {
        "a", "b", "v", "g", "d", "e", "e", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p", "r", "s", "t", "u", "f", "kh", "ts", "ch", "sh", "shch", "", "y", "", "e", "yu", "ya",
    };

    public static byte[] FromLines(IEnumerable<string> lines)
    {
        var all = lines.ToList();
        var pages = Enumerable.Range(0, Math.Max(1, (all.Count + LinesPerPage - 1) / LinesPerPage)).Select(p => all.Skip(p * LinesPerPage).Take(LinesPerPage));

        // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content for each page.
        var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
        var kids = new List<string>();
        foreach (var page in pages)
        {
            var text = new StringBuilder("BT /F1 10 Tf 14 TL 40 800 Td\n");
            foreach (var line in page)
                text.Append('(').Append(Escape(ToLatin(line))).Append(") '\n");
            text.Append("ET");
            kids.Add($"{objects.Count + 1} 0 R");
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count + 2} 0 R >>");
            objects.Add($"<< /Length {text.Length} >>\nstream\n{text}\nendstream");
        }
        objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";

        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Count; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }

    private static string ToLatin(string line)
    {
        var result = new StringBuilder();
        foreach (var ch in line)
        {
            var i = Cyrillic.IndexOf(char.ToLowerInvariant(ch));
            if (i >= 0)
                result.Append(char.IsUpper(ch) && Latin[i].Length > 0 ? char.ToUpperInvariant(Latin[i][0]) + Latin[i][1..] : Latin[i]);
            else
                result.Append(ch < 128 ? ch : char.IsWhiteSpace(ch) ? ' ' : ch == '«' || ch == '»' ? '"' : ch == '№' ? '#' : '?');
        }
        return result.ToString();
    }

    private static string Escape(string text) => text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
}
