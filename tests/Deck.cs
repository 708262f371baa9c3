/*
 * Writes a minimal PowerPoint zip: ppt/presentation.xml with a slide size, plus slide1.xml to
 * slideN.xml. Each slide holds one picture shape with id 4. The slide whose number equals
 * videoSlide also gets an a:videoFile in its non-visual properties. The default 0 marks no slide,
 * because slides are numbered from 1. The path comes back so that the call can sit inside a
 * FileEntity.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Fenriro.Infrastructure.MSOffice.Tests
{
    /// <summary>Writes the smallest deck the stand-in opens: a slide size and the slides' shapes.</summary>
    internal static class Deck
    {
        private const string Ns = "xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" " +
                                  "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"";

        public static string Write(string path, int slides, int videoSlide = 0)
        {
            // ZipFile.Open cannot create a file in a folder that does not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // 1219200 / 9525 = 128 and 685800 / 9525 = 72, so each exported image is 128 × 72
                // pixels.
                Add(zip, "ppt/presentation.xml", "<p:presentation " + Ns + "><p:sldSz cx=\"1219200\" cy=\"685800\"/></p:presentation>");
                for (int i = 1; i <= slides; i++)
                {
                    string media = i == videoSlide ? "<p:nvPr><a:videoFile/></p:nvPr>" : "";
                    Add(zip, "ppt/slides/slide" + i + ".xml", "<p:sld " + Ns + "><p:cSld><p:spTree><p:pic><p:nvPicPr>" +
                        "<p:cNvPr id=\"4\" name=\"x\"/>" + media + "</p:nvPicPr></p:pic></p:spTree></p:cSld></p:sld>");
                }
            }

            return path;
        }

        private static void Add(ZipArchive zip, string name, string xml)
        {
            // In Create mode only one entry may be open for writing, so each entry's stream is
            // closed here before the next entry is made.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), Encoding.UTF8))
            {
                writer.Write(xml);
            }
        }
    }
}
