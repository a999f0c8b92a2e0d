// Stand-in for the commercial LightningChart chart library: titles. They keep their text and style.
using System.Windows.Media;

namespace Arction.Wpf.SemibindableCharting.Titles
{
    public class TitleBase : MouseItemBase
    {
        public TitleBase()
        {
            Border = new BorderStyle();
            Color = Colors.White;
            Fill = new Fill();
            Font = new WpfFont();
            Shadow = new TextShadow();
            Text = "";
            Visible = true;
        }

        public BorderStyle Border { get; private set; }
        public Color Color { get; set; }
        public Fill Fill { get; private set; }
        public WpfFont Font { get; private set; }
        public TextShadow Shadow { get; private set; }
        public string Text { get; set; }
        public AlignmentVertical VerticalAlign { get; set; }
        public bool Visible { get; set; }
    }

    public class ChartTitle : TitleBase
    {
    }

    public class SeriesTitle : TitleBase
    {
    }
}
