using System.Globalization;
using System.Linq;
using System.Threading;

namespace CalvaRex.Drawer.Localization
{
    public enum LanguageDescriptorType
    {
        English,
        Italian
    }

    /// <summary>
    /// A language the program offers: its culture code and the name shown in the language menu.
    /// </summary>
    public class LanguageDescriptor
    {
        public LanguageDescriptor(LanguageDescriptorType type, string code, string name)
        {
            Type = type;
            Code = code;
            Name = name;
        }

        public LanguageDescriptorType Type { get; }

        public string Code { get; }

        public string Name { get; }
    }

    /// <summary>
    /// Holds the chosen language and applies it to threads. English is the default.
    /// </summary>
    public static class LanguageManager
    {
        /// <summary>The culture of the system, read before any language is set.</summary>
        public static CultureInfo DefaultOSCulture { get; } = CultureInfo.CurrentCulture;

        /// <summary>
        /// Only the languages whose texts and help pages ship: English alone. The welcome page
        /// knows Italian too, which is not offered until its texts ship.
        /// </summary>
        public static readonly LanguageDescriptor[] Languages =
        {
            new LanguageDescriptor(LanguageDescriptorType.English, "en-US", "English")
        };

        public static LanguageDescriptor CurrentLanguage { get; private set; } = Languages[0];

        /// <summary>
        /// Remembers the language of cultureName and applies it to the calling thread. Null or an
        /// unknown culture gives the default.
        /// </summary>
        public static void SetNewCurrentLanguage(string cultureName)
        {
            CurrentLanguage = Languages.FirstOrDefault(l => l.Code == cultureName) ?? Languages[0];
            SetCurrentThreadCulture();
        }

        /// <summary>Applies the current language to the calling thread.</summary>
        public static void SetCurrentThreadCulture()
        {
            var culture = CultureInfo.GetCultureInfo(CurrentLanguage.Code);
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
        }
    }
}
