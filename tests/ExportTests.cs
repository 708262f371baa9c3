/*
 * Checks PowerPointToJpeg end to end on decks written by Deck. xUnit builds a new instance for
 * each test, so every test gets its own GUID-named temp folder as the scanner's output folder and
 * removes it in Dispose. The tests check several things: that images are named by 1-based slide
 * number under the folder plus the entity's Name, and that ImagePath and Pages are filled in. They
 * check that progress arrives as (pages, done), that the deck file is released afterwards, that
 * cancelling through OfficeTokenSource stops the export, that bad input is refused at the call,
 * and that an unreadable deck is logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fenriro.Infrastructure.Common.Entity;
using Xunit;

namespace Fenriro.Infrastructure.MSOffice.Tests
{
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// The trailing "/" lets the tests append names directly, as in folder + "deck".
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
        private readonly OfficeScanner scanner;

        public ExportTests()
        {
            scanner = new OfficeScanner(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private FileEntity Entity(string path)
        {
            return new FileEntity { Path = path, Name = "deck" };
        }

        private string[] Images()
        {
            // The ordinal file names sort correctly here only because no deck has more than nine
            // slides.
            return Directory.GetFiles(folder + "deck").Select(Path.GetFileName).OrderBy(f => f).ToArray();
        }

        [Fact]
        public async Task ExportsEverySlideReportingProgress()
        {
            var entity = Entity(Deck.Write(folder + "in/deck.pptx", 3));
            var progress = new List<Tuple<int, int>>();

            Assert.True(await scanner.PowerPointToJpeg(entity, (n, k) => progress.Add(Tuple.Create(n, k))));

            Assert.Equal(new[] { "1.jpg", "2.jpg", "3.jpg" }, Images());
            Assert.Equal(folder + "deck/", entity.ImagePath);
            Assert.Equal(3, entity.Pages);
            // With 3 slides, progress arrives as (3,1), (3,2), (3,3): the page count, then the
            // number of slides done so far.
            Assert.Equal(new[] { Tuple.Create(3, 1), Tuple.Create(3, 2), Tuple.Create(3, 3) }, progress);
            // PowerPoint has closed the deck, so it can be written again.
            new FileStream(entity.Path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public async Task ExportsOnlyTheSlideAsked()
        {
            var entity = Entity(Deck.Write(folder + "in/deck.pptx", 4));

            // The overload that takes a page number exports only that slide. Asking for 3 of 4
            // gives a single 3.jpg.
            Assert.True(await scanner.PowerPointToJpeg(entity, 3));

            Assert.Equal(new[] { "3.jpg" }, Images());
        }

        [Fact]
        public void RefusesAMissingFileOrAnotherExtensionAtTheCall()
        {
            // The returned Task is discarded, so Record.Exception catches only a throw made before
            // it is returned. The path and extension checks therefore run synchronously.
            Assert.Equal("课件路径不存在!",
                Record.Exception(() => { scanner.PowerPointToJpeg(Entity(folder + "none.pptx")); }).Message);

            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "notes.docx", "");
            Assert.Equal("只支持OFFICE文件 !",
                Record.Exception(() => { scanner.PowerPointToJpeg(Entity(folder + "notes.docx")); }).Message);
        }

        [Fact]
        public async Task CancellingBetweenSlidesKeepsTheImagesDone()
        {
            var entity = Entity(Deck.Write(folder + "in/deck.pptx", 3));

            // Cancelling in the first progress callback gives false and leaves only 1.jpg. The
            // token is checked between slides, and the deck is still released.
            Assert.False(await scanner.PowerPointToJpeg(entity, (n, k) => scanner.OfficeTokenSource.Cancel()));

            Assert.Equal(new[] { "1.jpg" }, Images());
            new FileStream(entity.Path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public async Task AFileThatIsNoDeckGivesFalseAndALogEntry()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "deck.pptx", "not a deck");
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fenriro.log");
            // The log persists across runs, so only the text appended after its earlier length is
            // searched.
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;

            Assert.False(await scanner.PowerPointToJpeg(Entity(folder + "deck.pptx")));

            Assert.Contains("[Error]", File.ReadAllText(log).Substring((int)before));
        }
    }
}
