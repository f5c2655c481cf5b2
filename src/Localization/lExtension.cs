using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace belvezo.Localization
{
    /// <summary>
    /// Defines a markup extension that provides the translated text upon requested.
    /// </summary>
    [MarkupExtensionReturnType(typeof(BindingExpression))]
    public class lExtension : MarkupExtension
    {
        /// <summary>
        /// The key path.
        /// </summary>
        [ConstructorArgument("path")]
        public object Path { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="lExtension"/> class.
        /// </summary>
        public lExtension() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="lExtension"/> class.
        /// </summary>
        /// <param name="path">The key path.</param>
        public lExtension(object path)
        {
            Path = path;
        }


        /// <summary>
        /// Returns the binding expression of the language path.
        /// </summary>
        /// <param name="serviceProvider">A service provider helper that can provide services for the markup extension.</param>
        /// <returns>An object that is set as the value of the target property for this markup extension.</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Path != null)
            {
                // The path is wrapped in brackets so the binding goes through the indexer of
                // LanguageDictionary.Current. A OneWay binding to that indexer lets the text
                // update whenever the dictionary raises a change notification for it.
                var binding = new Binding("[" + Path.ToString() + "]")
                {
                    Source = belvezo.Localization.LanguageDictionary.Current,
                    Mode = System.Windows.Data.BindingMode.OneWay
                };

                // Calling ProvideValue on the binding, rather than returning the Binding object
                // itself, attaches it to the target property that the service provider supplies.
                // This is why the declared return type is BindingExpression.
                return binding.ProvideValue(serviceProvider);
            }

            // Reached when the extension is used with no path at all. This is a XAML authoring
            // error, so it throws during parsing instead of producing empty text.
            throw new ArgumentException("Missing parameter for {loc} element");
        }
    }
}
