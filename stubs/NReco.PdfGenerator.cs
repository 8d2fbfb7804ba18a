// Stand-in for the outside library NReco.PdfGenerator, which no package registry serves here.
// Written from the program's own calls only; it is not that library's code. It does not render
// HTML: it writes a plain PDF of the page's text (tags removed, entities decoded) in Helvetica.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace NReco.PdfGenerator
{
    /// <summary>
    /// Unlike the library, which lays the HTML out as a browser would, with its styles, images and
    /// table layout, this class keeps only the text, at a fixed 11-point size on A4 pages with
    /// 50-point margins, so a kneeboard page made here looks plainer than one the library would
    /// produce.
    /// </summary>
    public class HtmlToPdfConverter
    {
        // A4 in points, with the text area inside the margins.
        private const int PageWidth = 595;
        private const int PageHeight = 842;
        private const int Margin = 50;
        private const int FontSize = 11;
        private const int Leading = 14;

        // Helvetica widths (thousandths of the font size) for characters 32 to 126.
        private static readonly int[] HelveticaWidths =
        {
            278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278,
            556, 556, 556, 556, 556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556,
            1015, 667, 667, 722, 722, 667, 611, 778, 722, 278, 500, 667, 556, 833, 722, 778,
            667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278, 278, 278, 469, 556,
            333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556,
            556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584
        };

        private static readonly Encoding WinAnsi = Encoding.GetEncoding(1252);

        public byte[] GeneratePdf(string htmlContent)
        {
            List<string> lines = WrapLines(HtmlToText(htmlContent));
            int linesPerPage = (PageHeight - 2 * Margin) / Leading;
            var pages = new List<List<string>>();
            for (int i = 0; i < lines.Count; i += linesPerPage)
            {
                pages.Add(lines.GetRange(i, System.Math.Min(linesPerPage, lines.Count - i)));
            }
            if (pages.Count == 0)
            {
                pages.Add(new List<string>());
            }
            return WritePdf(pages);
        }

        private static string HtmlToText(string html)
        {
            const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            string text = Regex.Replace(html, @"<!--.*?-->", "", options);
            text = Regex.Replace(text, @"<(head|script|style)\b.*?</\1\s*>", "", options);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<\s*/?\s*(br|p|div|h[1-6]|li|tr|table|ul|ol|hr|pre|blockquote)\b[^>]*>", "\n", options);
            text = Regex.Replace(text, @"<\s*/\s*t[dh]\s*>", " ", options);
            text = Regex.Replace(text, @"<[^>]*>", "");
            text = WebUtility.HtmlDecode(text);

            // Trim each line and keep at most one empty line between paragraphs.
            var result = new StringBuilder();
            bool lastEmpty = true;
            foreach (string rawLine in text.Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 && lastEmpty)
                {
                    continue;
                }
                result.Append(line).Append('\n');
                lastEmpty = line.Length == 0;
            }
            return result.ToString().TrimEnd('\n');
        }

        private static double TextWidth(string s)
        {
            double width = 0;
            foreach (char c in s)
            {
                width += c >= 32 && c <= 126 ? HelveticaWidths[c - 32] : 556;
            }
            return width * FontSize / 1000.0;
        }

        private static List<string> WrapLines(string text)
        {
            double maxWidth = PageWidth - 2 * Margin;
            var lines = new List<string>();
            foreach (string paragraph in text.Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (TextWidth(candidate) <= maxWidth)
                    {
                        line = candidate;
                        continue;
                    }
                    if (line.Length > 0)
                    {
                        lines.Add(line);
                    }
                    // A word wider than the line is cut where it reaches the margin.
                    line = word;
                    while (TextWidth(line) > maxWidth)
                    {
                        int cut = line.Length - 1;
                        while (cut > 1 && TextWidth(line.Substring(0, cut)) > maxWidth)
                        {
                            cut--;
                        }
                        lines.Add(line.Substring(0, cut));
                        line = line.Substring(cut);
                    }
                }
                lines.Add(line);
            }
            return lines;
        }

        private static byte[] WritePdf(List<List<string>> pages)
        {
            // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content stream per page.
            int objectCount = 3 + 2 * pages.Count;
            var offsets = new long[objectCount + 1];
            var output = new MemoryStream();

            Write(output, "%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");

            offsets[1] = output.Position;
            Write(output, "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");

            var kids = new StringBuilder();
            for (int i = 0; i < pages.Count; i++)
            {
                kids.Append(4 + 2 * i).Append(" 0 R ");
            }
            offsets[2] = output.Position;
            Write(output, "2 0 obj\n<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>\nendobj\n");

            offsets[3] = output.Position;
            Write(output, "3 0 obj\n<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>\nendobj\n");

            for (int i = 0; i < pages.Count; i++)
            {
                int pageObject = 4 + 2 * i;
                int contentObject = pageObject + 1;

                offsets[pageObject] = output.Position;
                Write(output, pageObject + " 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + PageWidth + " " + PageHeight
                    + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + contentObject + " 0 R >>\nendobj\n");

                var content = new MemoryStream();
                Write(content, "BT\n/F1 " + FontSize + " Tf\n" + Leading + " TL\n" + Margin + " " + (PageHeight - Margin - FontSize) + " Td\n");
                foreach (string line in pages[i])
                {
                    Write(content, "(");
                    foreach (byte b in WinAnsi.GetBytes(line))
                    {
                        if (b == '(' || b == ')' || b == '\\')
                        {
                            content.WriteByte((byte)'\\');
                        }
                        content.WriteByte(b);
                    }
                    Write(content, ") Tj T*\n");
                }
                Write(content, "ET\n");

                offsets[contentObject] = output.Position;
                Write(output, contentObject + " 0 obj\n<< /Length " + content.Length + " >>\nstream\n");
                content.WriteTo(output);
                Write(output, "\nendstream\nendobj\n");
            }

            long xrefOffset = output.Position;
            var xref = new StringBuilder();
            xref.Append("xref\n0 ").Append(objectCount + 1).Append('\n');
            xref.Append("0000000000 65535 f \n");
            for (int i = 1; i <= objectCount; i++)
            {
                xref.Append(offsets[i].ToString("D10")).Append(" 00000 n \n");
            }
            xref.Append("trailer\n<< /Size ").Append(objectCount + 1).Append(" /Root 1 0 R >>\n");
            xref.Append("startxref\n").Append(xrefOffset).Append("\n%%EOF\n");
            Write(output, xref.ToString());

            return output.ToArray();
        }

        private static void Write(Stream stream, string s)
        {
            byte[] bytes = WinAnsi.GetBytes(s);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
