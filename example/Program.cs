/*
 * Exports a deck's slides to JPEG from the command line. It resolves the output folder against the
 * current directory, ending it with a separator, and wraps the deck path in a FileEntity. It
 * blocks on the scanner's export, printing done/pages at each progress callback. It then prints
 * the image folder and page count the export filled in, and exits with 0 on success or 1
 * otherwise.
 */
using System;
using System.IO;
using Fenriro.Infrastructure.Common.Entity;
using Fenriro.Infrastructure.MSOffice;

namespace Example
{
    /// <summary>Exports a deck's slides to JPEG: Example.exe deck.pptx [outputFolder]</summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string outputFolder = Path.GetFullPath(args.Length > 1 ? args[1] : "out") + Path.DirectorySeparatorChar;
            var scanner = new OfficeScanner(outputFolder);
            var fileEntity = new FileEntity { Path = args[0], Name = Path.GetFileNameWithoutExtension(args[0]) };

            bool result = scanner.PowerPointToJpeg(fileEntity, (pages, done) => Console.WriteLine("{0}/{1}", done, pages)).Result;

            Console.WriteLine("result: {0}, images: {1}, pages: {2}", result, fileEntity.ImagePath, fileEntity.Pages);
            return result ? 0 : 1;
        }
    }
}
