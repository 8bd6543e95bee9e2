/*
 * Enums for the editor's built-in colour themes and the severity of diagnostics.
 */
namespace Ed.Eto {
    public enum BuiltInTheme {
        VisualStudioLight,
        VisualStudioDark,
        HighContrastBlack,
        Unknown
    }

    public enum DiagnosticSeverity { Error, Warning, Information, Hint }
}
