// Stand-in for the game's API: the game's language and its localized strings.
namespace Mafi.Localization
{
    public readonly struct LocStrFormatted
    {
        public readonly string Value;

        public LocStrFormatted(string value) { Value = value; }

        public override string ToString() => Value;
    }

    public sealed class LangInfo
    {
        public readonly string CultureInfoId;

        public LangInfo(string cultureInfoId) { CultureInfoId = cultureInfoId; }
    }

    public static class LocalizationManager
    {
        /// <summary>The game's language, set by the game.</summary>
        public static LangInfo CurrentLangInfo { get; set; } = new LangInfo("en");
    }

    public static class Tr
    {
        public static readonly LocStrFormatted Production = new LocStrFormatted("Production");
    }

    public static class LocStrExtensions
    {
        public static LocStrFormatted AsLoc(this string text) => new LocStrFormatted(text);
    }
}
