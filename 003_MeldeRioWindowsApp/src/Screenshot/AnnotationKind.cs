namespace MeldeRio.Windows.App.Screenshot;

/// <summary>The markup tools. The names are the toolbar buttons' XAML tags, which are parsed back into this.</summary>
internal enum AnnotationKind
{
    Pen,
    Line,
    Arrow,
    Rectangle,
    Marker,
    Text,
    MosaicBox,
    MosaicBrush,
}
