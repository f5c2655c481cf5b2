namespace belvezo.Localization
{
    /// <summary>
    /// Provides the language code and name for a specific language.
    /// </summary>
    public class AppLanguage
    {
        /// <summary>
        /// Gets the language code.
        /// </summary>
        public string LanguageCode { get; }

        /// <summary>
        /// Gets the name of the language.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppLanguage"/> class.
        /// </summary>
        /// <param name="languageCode">The language code.</param>
        /// <param name="name">The name of the language.</param>
        public AppLanguage(string languageCode, string name)
        {
            LanguageCode = languageCode;
            Name = name;
        }

        /// <summary>
        /// Returns the name of the specified language.
        /// </summary>
        /// <returns>The name of the specified language.</returns>
        public override string ToString()
        {
            // Returning Name lets a ComboBox or ListBox bound directly to AppLanguage objects show
            // the readable language name instead of the type name, without needing a
            // DisplayMemberPath or item template.
            return Name;
        }
    }
}
