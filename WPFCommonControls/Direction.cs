namespace WPFCommonControls
{
    /// <summary>
    /// The nine positions of a 3x3 grid: a shadow's direction, or the window edge or corner a resize
    /// handle moves.
    /// </summary>
    public enum Direction
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }
}
