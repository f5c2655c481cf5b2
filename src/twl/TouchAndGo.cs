/*
 * Supplies program-activity built-ins for the TWL interpreter, with check_abort and tng_enabled
 * answering fixed results.
 */
using belvezo.Programs;

namespace belvezo.twl
{
    class TouchAndGo
    {
        /// <summary>
        /// Consumes two integer arguments, Y from the top and X beneath it, and pushes TwlNull.
        /// </summary>
        public static void check_abort(Interpreter interpreter) {
            StdLib.twi_to_int(interpreter);
            TwlData Y = interpreter.pop();
            StdLib.twi_to_int(interpreter);
            TwlData X = interpreter.pop();
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// twi_to_bool always leaves a TwlBoolean, so the type check passes and ProgramActive is
        /// set for any argument.
        /// </summary>
        public static void set_prog_active(Interpreter interpreter) {
            StdLib.twi_to_bool(interpreter);
            TwlData active = interpreter.pop();
            if (active.GetType() == typeof(TwlBoolean)) {
                interpreter.MeltaTroInterface.ProgramActive = (bool)active.Value;
            }
            interpreter.push_d(new TwlNull());
        }

        public static void get_prog_active(Interpreter interpreter) {
            interpreter.push_d(new TwlBoolean(interpreter.MeltaTroInterface.ProgramActive));
        }

        public static void tng_enabled(Interpreter interpreter) {
            interpreter.push_d(new TwlBoolean(false));
        }
    }
}
