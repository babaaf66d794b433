/*
 * Builds a complete .xlsx package in memory from named sheets of string rows and returns its
 * bytes. Make writes the content types, the package relationship, the workbook, its relationships
 * and one worksheet part per sheet into a zip. Every part numbers sheets by the same index, so
 * sheetN.xml, rIdN and sheetId N line up.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;

namespace GarraRex.Tests
{
    /// <summary>Writes a minimal .xlsx (raw OpenXML, inline strings); empty cells are left out.</summary>
    static class Xlsx
    {
        const string Ns = "http://schemas.openxmlformats.org/", Rel = Ns + "officeDocument/2006/relationships";

        public static byte[] Make(params (string name, string[][] rows)[] sheets)
        {
            var ms = new MemoryStream();
            // The archive writes its central directory when disposed, so this block must close
            // before ToArray reads the stream; MemoryStream.ToArray still works once the stream is
            // closed.
            using (var z = new ZipArchive(ms, ZipArchiveMode.Create))
            {
                // Each entry stream is closed before the next CreateEntry, since a zip in Create
                // mode allows only one open entry at a time.
                void Put(string path, string xml)
                {
                    using (var w = new StreamWriter(z.CreateEntry(path).Open()))
                        w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
                }
                // Shared 1-based sheet numbers; two sheets give 1 and 2, hence sheet1.xml with
                // rId1 and sheet2.xml with rId2.
                var ids = Enumerable.Range(1, sheets.Length).ToArray();
                Put("[Content_Types].xml", "<Types xmlns=\"" + Ns + "package/2006/content-types\">"
                    + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                    + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
                    + string.Concat(ids.Select(i => "<Override PartName=\"/xl/worksheets/sheet" + i + ".xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>"))
                    + "</Types>");
                Put("_rels/.rels", "<Relationships xmlns=\"" + Ns + "package/2006/relationships\"><Relationship Id=\"rId1\" Type=\""
                    + Rel + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Put("xl/workbook.xml", "<workbook xmlns=\"" + Ns + "spreadsheetml/2006/main\" xmlns:r=\"" + Rel + "\"><sheets>"
                    + string.Concat(ids.Select(i => "<sheet name=\"" + SecurityElement.Escape(sheets[i - 1].name) + "\" sheetId=\"" + i + "\" r:id=\"rId" + i + "\"/>"))
                    + "</sheets></workbook>");
                Put("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"" + Ns + "package/2006/relationships\">"
                    + string.Concat(ids.Select(i => "<Relationship Id=\"rId" + i + "\" Type=\"" + Rel + "/worksheet\" Target=\"worksheets/sheet" + i + ".xml\"/>"))
                    + "</Relationships>");
                foreach (int i in ids)
                    Put("xl/worksheets/sheet" + i + ".xml", "<worksheet xmlns=\"" + Ns + "spreadsheetml/2006/main\"><sheetData>"
                        + string.Concat(sheets[i - 1].rows.Select((row, r) => "<row r=\"" + (r + 1) + "\">"
                            + string.Concat(row.Select((v, c) => string.IsNullOrEmpty(v) ? "" : "<c r=\"" + (char)('A' + c) + (r + 1)
                                + "\" t=\"inlineStr\"><is><t>" + SecurityElement.Escape(v) + "</t></is></c>")) + "</row>"))
                        + "</sheetData></worksheet>");
            }
            return ms.ToArray();
        }
    }
}
