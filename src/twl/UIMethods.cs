/*
 * Gives TWL programs the current UI language code and read and write access to status strings kept
 * in the program package's ProgramRating, looked up by a text key.
 */
using belvezo.Localization;

namespace belvezo.twl
{
    public class UIMethods
    {
        public static void get_current_language(Interpreter interpreter) {
            interpreter.push_d(new TwlString(LanguageDictionary.Current.CurrentLanguageCode));
        }

        /// <summary>
        /// Without a loaded ProgramPackage the key is still popped and an empty string is pushed.
        /// </summary>
        public static void get_prog_status_text(Interpreter interpreter) {
            TwlData key = interpreter.pop();
            if (interpreter.ProgramPackage != null) {
                interpreter.push_d(new TwlString(interpreter.ProgramPackage.ProgramRating.GetDefaultString(key.Value.ToString())));
            }
            else {
                interpreter.push_d(new TwlString(""));
            }
        }

        /// <summary>
        /// Pops the key, then the display text; without a package nothing is stored, but TwlNull is
        /// still pushed.
        /// </summary>
        public static void set_prog_status_text(Interpreter interpreter) {
            TwlData key = interpreter.pop();
            TwlData display = interpreter.pop();
            if (interpreter.ProgramPackage != null) {
                interpreter.ProgramPackage.ProgramRating.SetDefaultString(key.Value.ToString(), display.Value.ToString());
            }
            interpreter.push_d(new TwlNull());
        }
    }
}
