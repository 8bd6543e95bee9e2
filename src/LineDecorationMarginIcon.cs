/*
 * Enum for the icon shown in a line's decoration margin.
 */
namespace Ed.Eto {
    public enum LineDecorationMarginIcon { Debug, Error, None }
}
