/*
 * Drives a slide show through the handle that PlayPptSlideShow returns. The scanner reports each
 * slide change through SlideShowNextSlide with the new position. It passes true to ClosePowerPoint
 * once Next goes past the last slide. An export run on the same scanner in the middle of the show
 * must not move or end it. Unknown handles and files that are not decks give fixed defaults
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Fenriro.Infrastructure.Common.Entity;
using Xunit;

namespace Fenriro.Infrastructure.MSOffice.Tests
{
    public class SlideShowTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
        private readonly OfficeScanner scanner;

        public SlideShowTests()
        {
            scanner = new OfficeScanner(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task TheHandleDrivesTheShowUntilItEnds()
        {
            var positions = new List<int>();
            bool closed = false;
            scanner.SlideShowNextSlide = (position, count, index) => positions.Add(position);
            scanner.ClosePowerPoint = close => closed = close;
            // The deck has 3 slides, and slide 2 carries the video marker, so IsVideoSlide is
            // false on 1 and true on 2.
            IntPtr show = scanner.PlayPptSlideShow(Deck.Write(folder + "deck.pptx", 3, videoSlide: 2));

            Assert.False(scanner.IsVideoSlide(show));
            scanner.NextSlide(show);
            Assert.Equal(2, scanner.CurrentSliderIndex());
            Assert.True(scanner.IsVideoSlide(show));
            scanner.PlayVideo(show);
            scanner.PauseVideo(show);
            scanner.PreviousSlide(show);
            scanner.GotoSlide(show, 3);
            // An export with the same scanner leaves the show alone.
            Assert.True(await scanner.PowerPointToJpeg(new FileEntity { Path = Deck.Write(folder + "other.pptx", 1), Name = "other" }));
            Assert.Equal(3, scanner.CurrentSliderIndex());
            // The starting slide 1 is not reported, because running the show raises no slide
            // change. Next, Previous and GotoSlide give 2, 1, 3, and the export adds nothing.
            Assert.Equal(new[] { 2, 1, 3 }, positions);

            Assert.False(closed);
            // Next on the last slide ends the show, which the scanner passes on as
            // ClosePowerPoint(true).
            scanner.NextSlide(show);
            Assert.True(closed);
        }

        [Fact]
        public void AnUnknownHandleOrAFileThatIsNoDeckGivesTheDefaults()
        {
            // A handle of -1 matches no show. The expected defaults are false, a click count of 1
            // and a click index of 0.
            var unknown = new IntPtr(-1);
            Assert.False(scanner.IsVideoSlide(unknown));
            Assert.Equal(1, scanner.GetClickCount(unknown));
            Assert.Equal(0, scanner.GetClickIndex(unknown));

            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "deck.pptx", "not a deck");
            // A file that is not a deck gives IntPtr.Zero, and DisposePpt is then expected to
            // succeed with no show open.
            Assert.Equal(IntPtr.Zero, scanner.PlayPptSlideShow(folder + "deck.pptx"));
            scanner.DisposePpt();
        }
    }
}
