// Stand-in for Aspose.Slides, the paid presentation library. The real one loads presentations into
// a full slide model (shapes, text frames, images), clones slides and saves PPTX, PPT and more.
// This stand-in keeps only the members the program calls, over the shared page model
// (DocumentModel.cs: a slide per page). It loads the PPTX (and RTF) the stand-ins write, saves PPTX
// as the plainest XML package, and writes PPT, which it cannot encode in a few lines, as RTF. An
// auto shape given a text frame stamps that text on its slide as a watermark (its position and
// size are not kept).
using Aspose.StandIn;

namespace Aspose.Slides
{
    public enum ShapeType
    {
        Rectangle
    }

    public interface ISlide
    {
        IShapeCollection Shapes { get; }
    }

    public interface ISlideCollection : IEnumerable<ISlide>
    {
        /// <summary>Adds a copy of the slide at the end and returns it.</summary>
        ISlide AddClone(ISlide sourceSlide);
    }

    public interface IShapeCollection
    {
        IAutoShape AddAutoShape(ShapeType shapeType, float x, float y, float width, float height);
    }

    public interface IAutoShape
    {
        /// <summary>Puts the text on the shape's slide as a watermark.</summary>
        void AddTextFrame(string text);
    }

    /// <summary>A presentation, read fully into memory at construction.</summary>
    public sealed class Presentation : IDisposable
    {
        private readonly ModelDocument model;

        public Presentation(string file)
        {
            model = ModelDocument.Load(file);
            Slides = new SlideCollection(model);
        }

        public ISlideCollection Slides { get; }

        public void Save(string fname, Export.SaveFormat format) =>
            model.Save(fname, format == Export.SaveFormat.Pptx ? ModelFormat.Pptx : ModelFormat.Rtf);

        public void Dispose()
        {
        }
    }

    internal sealed class SlideCollection : ISlideCollection
    {
        private readonly ModelDocument model;
        private readonly List<ISlide> slides;

        public SlideCollection(ModelDocument model)
        {
            this.model = model;
            slides = model.Pages.Select(page => (ISlide)new Slide(page)).ToList();
        }

        public ISlide AddClone(ISlide sourceSlide)
        {
            ModelPage page = ((Slide)sourceSlide).Page.Clone();
            model.Pages.Add(page);
            var slide = new Slide(page);
            slides.Add(slide);
            return slide;
        }

        public IEnumerator<ISlide> GetEnumerator() => slides.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class Slide : ISlide, IShapeCollection
    {
        public Slide(ModelPage page)
        {
            Page = page;
        }

        public ModelPage Page { get; }

        public IShapeCollection Shapes => this;

        public IAutoShape AddAutoShape(ShapeType shapeType, float x, float y, float width, float height) => new AutoShape(Page);
    }

    internal sealed class AutoShape : IAutoShape
    {
        private readonly ModelPage page;

        public AutoShape(ModelPage page)
        {
            this.page = page;
        }

        public void AddTextFrame(string text) => page.Watermarks.Add(text);
    }
}

namespace Aspose.Slides.Export
{
    public enum SaveFormat
    {
        Ppt,
        Pptx
    }
}
