/*
 * Exposes display geometry, timing, program status, clearing and wall-clock built-ins to the TWL
 * interpreter as static methods that read their arguments from the interpreter's data stack and
 * push one result back. Arguments are normalized with StdLib.twi_to_int, which converts the top
 * value in place, before being popped; the value popped first is the one on top of the stack.
 * Calls that only cause an effect push TwlNull, so every method here leaves exactly one value.
 */
using System;
using belvezo.Programs;

namespace belvezo.twl
{
    public class MeltaTroInfo
    {
        public static void columns(Interpreter interpreter) {
            interpreter.push_d(new TwlInt(interpreter.MeltaTroInterface.Width));
        }

        public static void rows(Interpreter interpreter) {
            interpreter.push_d(new TwlInt(interpreter.MeltaTroInterface.Height));
        }

        /// <summary>
        /// Reports the constant 24 regardless of the MeltaTroInterface in use.
        /// </summary>
        public static void color_bits(Interpreter interpreter) {
            interpreter.push_d(new TwlInt(24));
        }

        public static void get_milliseconds(Interpreter interpreter) {
            interpreter.push_d(new TwlInt(interpreter.MeltaTroInterface.CurrentMilliseconds));
        }

        /// <summary>
        /// Calls App.DoEvents and then pushes TwlNull, so a script loop calling this still gets one
        /// value per call on the stack.
        /// </summary>
        public static void process_messages(Interpreter interpreter) {
            App.DoEvents();
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// The duration passes through twi_to_int first, so a TwlDouble of 2.7 reaches
        /// WaitMilliseconds as 2.
        /// </summary>
        public static void wait_ms(Interpreter interpreter) {
            StdLib.twi_to_int(interpreter);
            TwlData ms = interpreter.pop();
            interpreter.MeltaTroInterface.WaitMilliseconds((int)ms.Value);
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// Pops X first, so the caller must push Y before X to have X on top; both are converted to
        /// integers before ProgramStart is called.
        /// </summary>
        public static void prog_start(Interpreter interpreter) {
            StdLib.twi_to_int(interpreter);
            TwlData X = interpreter.pop();
            StdLib.twi_to_int(interpreter);
            TwlData Y = interpreter.pop();
            interpreter.MeltaTroInterface.ProgramStart((int)X.Value, (int)Y.Value);
            interpreter.push_d(new TwlNull());
        }

        public static void prog_running(Interpreter interpreter) {
            interpreter.push_d(new TwlBoolean(interpreter.MeltaTroInterface.ProgramRunning));
        }

        public static void prog_abort(Interpreter interpreter) {
            interpreter.MeltaTroInterface.ProgramAbort();
            interpreter.push_d(new TwlNull());
        }

        public static void prog_end(Interpreter interpreter) {
            StdLib.twi_to_int(interpreter);
            TwlData count = interpreter.pop();
            interpreter.MeltaTroInterface.ProgramEnd((int)count.Value);
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// Expects X on top, then Y, then time; for example pushing time 500, then Y 3, then X 7
        /// calls ProgramHit(7, 3, 500).
        /// </summary>
        public static void prog_hit(Interpreter interpreter) {
            StdLib.twi_to_int(interpreter);
            TwlData X = interpreter.pop();
            StdLib.twi_to_int(interpreter);
            TwlData Y = interpreter.pop();
            StdLib.twi_to_int(interpreter);
            TwlData time = interpreter.pop();
            interpreter.MeltaTroInterface.ProgramHit((int)X.Value, (int)Y.Value, (int)time.Value);
            interpreter.push_d(new TwlNull());
        }

        public static void prog_miss(Interpreter interpreter) {
            StdLib.twi_to_int(interpreter);
            TwlData X = interpreter.pop();
            StdLib.twi_to_int(interpreter);
            TwlData Y = interpreter.pop();
            StdLib.twi_to_int(interpreter);
            TwlData time = interpreter.pop();
            interpreter.MeltaTroInterface.ProgramMiss((int)X.Value, (int)Y.Value, (int)time.Value);
            interpreter.push_d(new TwlNull());
        }

        public static void clear(Interpreter interpreter) {
            interpreter.MeltaTroInterface.Clear();
            interpreter.push_d(new TwlNull());
        }

        public static void clear_p(Interpreter interpreter) {
            StdLib.twi_to_int(interpreter);
            TwlData time = interpreter.pop();
            interpreter.MeltaTroInterface.Clear_p((int)time.Value);
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// Each date and time getter reads DateTime.Now separately, so reading the hour and then
        /// the minute across a rollover, such as 10:59:59.999 to 11:00:00, can combine 10 with 0.
        /// </summary>
        public static void get_year(Interpreter interpreter) {
            interpreter.push_d(new TwlInt(System.DateTime.Now.Year));
        }

        public static void get_month(Interpreter interpreter) {
            interpreter.push_d(new TwlInt(System.DateTime.Now.Month));
        }

        public static void get_day(Interpreter interpreter) {
            interpreter.push_d(new TwlInt(System.DateTime.Now.Day));
        }

        public static void get_hour(Interpreter interpreter) {
            interpreter.push_d(new TwlInt(System.DateTime.Now.Hour));
        }

        public static void get_minute(Interpreter interpreter) {
            interpreter.push_d(new TwlInt(System.DateTime.Now.Minute));
        }

        public static void get_second(Interpreter interpreter) {
            interpreter.push_d(new TwlInt(System.DateTime.Now.Second));
        }
    }
}
