// Stand-in for Microsoft.Office.Interop.PowerPoint: PowerPoint does not run here. It reads a deck
// as the OOXML zip it is, exports a slide as a blank white JPEG of the deck's slide size and runs a
// slide show in memory, with only the members that src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Application
    {
        public Application()
        {
            Presentations = new Presentations(this);
        }

        public Presentations Presentations { get; }
        public event Action<SlideShowWindow> SlideShowNextSlide;
        /// <summary>
        /// Nothing in this stub raises SlideShowNextClick, unlike PowerPoint, which fires it as
        /// click animations run.
        /// </summary>
        public event Action<SlideShowWindow, Effect> SlideShowNextClick;
        public event Action<Presentation> SlideShowEnd;

        /// <summary>Nothing runs to be ended here.</summary>
        public void Quit()
        {
        }

        internal void OnSlideShowNextSlide(SlideShowWindow window) => SlideShowNextSlide?.Invoke(window);
        internal void OnSlideShowEnd(Presentation presentation) => SlideShowEnd?.Invoke(presentation);
    }

    public class ApplicationClass : Application
    {
    }

    public class Presentations
    {
        private readonly Application application;
        internal readonly List<Presentation> Opened = new List<Presentation>();

        internal Presentations(Application application)
        {
            this.application = application;
        }

        public int Count => Opened.Count;

        /// <summary>
        /// The readOnly, untitled and withWindow arguments are ignored here. PowerPoint honours
        /// them. Every deck is opened the same way, read from its zip.
        /// </summary>
        public Presentation Open(string fileName, MsoTriState readOnly, MsoTriState untitled, MsoTriState withWindow)
        {
            var presentation = new Presentation(application, fileName);
            Opened.Add(presentation);
            return presentation;
        }
    }

    public class Presentation
    {
        internal static readonly XNamespace P = "http://schemas.openxmlformats.org/presentationml/2006/main";
        private readonly FileStream file;

        internal Presentation(Application application, string fileName)
        {
            Application = application;
            using (var zip = ZipFile.OpenRead(fileName))
            {
                var size = Load(zip, "ppt/presentation.xml").Descendants(P + "sldSz").Single();
                int width = (int)size.Attribute("cx") / 9525, height = (int)size.Attribute("cy") / 9525;
                Slides = new Slides(zip.Entries
                    .Select(e => Regex.Match(e.FullName, @"^ppt/slides/slide(\d+)\.xml$"))
                    .Where(m => m.Success)
                    .OrderBy(m => int.Parse(m.Groups[1].Value))
                    .Select(m => new Slide(Load(zip, m.Value), width, height))
                    .ToList());
            }

            // As PowerPoint does, the deck's file stays open, and cannot be written, until Close.
            file = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        internal Application Application { get; }
        public Slides Slides { get; }
        public SlideShowWindow SlideShowWindow { get; internal set; }
        public SlideShowSettings SlideShowSettings => new SlideShowSettings(this);

        public void Close()
        {
            file.Dispose();
            Application.Presentations.Opened.Remove(this);
        }

        private static XDocument Load(ZipArchive zip, string name)
        {
            var entry = zip.GetEntry(name) ?? throw new InvalidDataException(name + " is missing: not a deck");
            using (var stream = entry.Open())
            {
                return XDocument.Load(stream);
            }
        }
    }

    public class Slides : IEnumerable<Slide>
    {
        private readonly List<Slide> slides;

        internal Slides(List<Slide> slides)
        {
            this.slides = slides;
        }

        public int Count => slides.Count;

        /// <summary>1-based, as in PowerPoint.</summary>
        public Slide this[int index] => slides[index - 1];

        public IEnumerator<Slide> GetEnumerator() => slides.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Slide
    {
        private static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
        private readonly int width;
        private readonly int height;

        internal Slide(XDocument xml, int width, int height)
        {
            this.width = width;
            this.height = height;
            // A shape is the element whose non-visual properties hold a p:cNvPr; it is media when
            // those properties name a video or audio file.
            Shapes = xml.Descendants(Presentation.P + "cNvPr")
                .Select(c => new Shape((int)c.Attribute("id"),
                    c.Parent.Descendants().Any(e => e.Name == A + "videoFile" || e.Name == A + "audioFile")))
                .ToList();
        }

        public List<Shape> Shapes { get; }

        /// <summary>
        /// The filterName, scaleWidth and scaleHeight arguments are ignored. The image is always a
        /// JPEG of the slide size divided by 9525 EMU per pixel, for example 1219200 × 685800 gives
        /// 128 × 72. PowerPoint renders the slide in the given filter at the scaled size.
        /// </summary>
        public void Export(string fileName, string filterName, int scaleWidth, int scaleHeight)
        {
            using (var image = new Bitmap(width, height))
            {
                using (var graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(Color.White);
                }

                image.Save(fileName, ImageFormat.Jpeg);
            }
        }
    }

    public class Shape
    {
        internal Shape(int id, bool media)
        {
            Id = id;
            Type = media ? MsoShapeType.msoMedia : default(MsoShapeType);
        }

        public int Id { get; }
        public MsoShapeType Type { get; }
        public AnimationSettings AnimationSettings { get; } = new AnimationSettings();
    }

    public class AnimationSettings
    {
        public PlaySettings PlaySettings { get; } = new PlaySettings();
    }

    public class PlaySettings
    {
        public MsoTriState LoopUntilStopped { get; set; }
    }

    public class Effect
    {
    }

    public class Player
    {
        public bool Playing { get; private set; }

        public void Play() => Playing = true;
        public void Pause() => Playing = false;
    }

    public class SlideShowSettings
    {
        private readonly Presentation presentation;

        internal SlideShowSettings(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public SlideShowWindow Run()
        {
            return presentation.SlideShowWindow = new SlideShowWindow(presentation);
        }
    }

    public class SlideShowWindow
    {
        private static int lastHandle;

        internal SlideShowWindow(Presentation presentation)
        {
            // A counter starting at 1 for each window made, not a window handle as in PowerPoint.
            HWND = Interlocked.Increment(ref lastHandle);
            View = new SlideShowView(presentation, this);
        }

        public int HWND { get; }
        public SlideShowView View { get; }

        public void Activate()
        {
        }
    }

    public class SlideShowView
    {
        private readonly Presentation presentation;
        private readonly SlideShowWindow window;

        internal SlideShowView(Presentation presentation, SlideShowWindow window)
        {
            this.presentation = presentation;
            this.window = window;
        }

        public int CurrentShowPosition { get; private set; } = 1;
        public Slide Slide => presentation.Slides[CurrentShowPosition];

        /// <summary>
        /// Both counts are fixed at 0 here, whereas PowerPoint reports the slide's click
        /// animations.
        /// </summary>
        public int GetClickCount() => 0;
        public int GetClickIndex() => 0;
        /// <summary>
        /// Each call gives a new Player that is not playing, so the play state is not kept between
        /// calls, unlike PowerPoint's player for the shape.
        /// </summary>
        public Player Player(int shapeId) => new Player();

        /// <summary>On the last slide this ends the show.</summary>
        public void Next()
        {
            if (CurrentShowPosition < presentation.Slides.Count)
            {
                GotoSlide(CurrentShowPosition + 1, MsoTriState.msoTrue);
                return;
            }

            presentation.SlideShowWindow = null;
            presentation.Application.OnSlideShowEnd(presentation);
        }

        public void Previous()
        {
            if (CurrentShowPosition > 1)
            {
                GotoSlide(CurrentShowPosition - 1, MsoTriState.msoTrue);
            }
        }

        public void GotoSlide(int index, MsoTriState resetSlide)
        {
            if (index < 1 || index > presentation.Slides.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            CurrentShowPosition = index;
            presentation.Application.OnSlideShowNextSlide(window);
        }
    }
}
