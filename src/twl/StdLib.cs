/*
 * Implements the TWL standard-library built-ins as static methods that each take the Interpreter
 * and communicate through its data stack: arguments are taken with pop, the first pop returning
 * the top value, and most results are placed back with push_d, with TwlNull standing for no
 * result. Many methods normalize an argument first by calling twi_to_int, twi_to_char or
 * twi_to_bool, which replace the top value with a converted copy before it is popped. Display,
 * timer and event built-ins forward to interpreter.MeltaTroInterface, while twi_exit and twi_exec
 * unload or load programs on the interpreter itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using belvezo.Programs;
using belvezo.Localization;

namespace belvezo.twl
{
    /// <summary>
    /// API-Methoden für die Standard-Bibliothek von TWL
    /// </summary>
    public class StdLib
    {
        #region Utilities
        /// <summary>
        /// Ends the running program: an integer value on top becomes exit_code, any other type
        /// yields 0, and UnloadProgram is called without pushing a result.
        /// </summary>
        public static void twi_exit(Interpreter interpreter) {
            TwlData td = interpreter.pop();
            if (td.Value.GetType() == typeof(int)) {
                interpreter.exit_code = (int)td.Value;
            }
            else {
                interpreter.exit_code = 0;
            }
            interpreter.UnloadProgram();
        }

        /// <summary>
        /// Loads another program from the package folder: the name gets a .bc suffix unless it
        /// already ends with one in any letter case, so Intro becomes Intro.bc while INTRO.BC stays
        /// as is. The path combines ProgramPackage.FileName with that name. On success exec_flag is
        /// set and nothing is pushed; a non-string argument or a missing file pushes False instead.
        /// </summary>
        public static void twi_exec(Interpreter interpreter) {
            TwlData td = interpreter.pop();
            if (td.Value.GetType() == typeof(string)) {
                string programName = td.ToString();
                if (!programName.ToLower().EndsWith(".bc")) {
                    programName += ".bc";
                }

                if (System.IO.File.Exists(System.IO.Path.Combine(interpreter.ProgramPackage.FileName, programName))) {
                    interpreter.LoadProgram(System.IO.Path.Combine(interpreter.ProgramPackage.FileName, programName));
                    interpreter.exec_flag = true;
                    return;
                }
            }
            interpreter.push_d(TwlBoolean.False);
        }

        /// <summary>
        /// Writes the value's ToString text to the console without a newline and pushes TwlNull.
        /// </summary>
        public static void twi_print(Interpreter interpreter) {
            System.Console.Write(interpreter.pop().ToString());
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// Converts the top value to a TwlChar, copying an existing char via Clone: true becomes
        /// char 1, false char 0, a double is truncated through ushort so 65.9 becomes 'A', an int
        /// is cast directly, a string yields its first character, and any other type yields char 0.
        /// </summary>
        public static void twi_to_char(Interpreter interpreter) {
            TwlData td = interpreter.pop();
            Type ty = td.GetType();
            if (ty == typeof(TwlChar)) {
                interpreter.push_d(td.Clone());
            } else if (ty == typeof(TwlBoolean)) {
                interpreter.push_d(new TwlChar((bool)td.Value ? (char)1 : (char)0));
            } else if (ty == typeof(TwlDouble)) {
                interpreter.push_d(new TwlChar((char)((ushort)((double)td.Value))));
            } else if (ty == typeof(TwlInt)) {
                interpreter.push_d(new TwlChar((char)((int)td.Value)));
            } else if (ty == typeof(TwlString)) {
                interpreter.push_d(new TwlChar((td.ToString())[0]));
            } else {
                interpreter.push_d(new TwlChar((char)0));
            }
        }

        /// <summary>
        /// Converts the top value to a TwlInt in place and is the normalizer most built-ins call
        /// before popping numeric arguments. Doubles truncate toward zero (3.9 to 3, -3.9 to -3),
        /// booleans become 1 or 0, chars their code, and any other type, including TwlString,
        /// becomes 0, so a string such as 12 is not parsed.
        /// </summary>
        public static void twi_to_int(Interpreter interpreter) {
            TwlData td = interpreter.pop();
            Type ty = td.GetType();
            if (ty == typeof(TwlInt)) {
                interpreter.push_d(td.Clone());
            } else if (ty == typeof(TwlChar)) {
                interpreter.push_d(new TwlInt((char)td.Value));
            } else if (ty == typeof(TwlDouble)) {
                interpreter.push_d(new TwlInt((int)((double)td.Value)));
            } else if (ty == typeof(TwlBoolean)) {
                interpreter.push_d(new TwlInt((bool)td.Value ? 1 : 0));
            } else {
                interpreter.push_d(new TwlInt(0));
            }
        }

        /// <summary>
        /// Same scheme as twi_to_int but producing a TwlDouble; strings and other unlisted types
        /// become 0.0.
        /// </summary>
        public static void twi_to_float(Interpreter interpreter) {
            TwlData td = interpreter.pop();
            Type ty = td.GetType();
            if (ty == typeof(TwlDouble)) {
                interpreter.push_d(td.Clone());
            } else if (ty == typeof(TwlChar)) {
                interpreter.push_d(new TwlDouble((char)td.Value));
            } else if (ty == typeof(TwlBoolean)) {
                interpreter.push_d(new TwlDouble((bool)td.Value ? 1.0 : 0.0));
            } else if (ty == typeof(TwlInt)) {
                interpreter.push_d(new TwlDouble((int)td.Value));
            } else {
                interpreter.push_d(new TwlDouble(0.0));
            }
        }

        /// <summary>
        /// A non-boolean value becomes the negation of its IsNull flag, so the result follows
        /// IsNull rather than the numeric value of the argument.
        /// </summary>
        public static void twi_to_bool(Interpreter interpreter) {
            TwlData td = interpreter.pop();
            if (td.GetType() == typeof(TwlBoolean)) {
                interpreter.push_d(td.Clone());
            } else {
                interpreter.push_d(new TwlBoolean(!td.IsNull));
            }
        }

        /// <summary>
        /// A string is split into a TwlArray of TwlChar, one per character; an existing TwlArray or
        /// TwlList is pushed back as the same object without cloning, so later twi_set calls on the
        /// result modify the original; any other value is wrapped in a one-element array.
        /// </summary>
        public static void twi_to_array(Interpreter interpreter) {
            TwlData td = interpreter.pop();
            Type ty = td.GetType();
            if (ty == typeof(TwlString)) {
                string text = (string)td.Value;
                List<TwlData> list = new List<TwlData>();
                foreach (char c in text.ToCharArray()) {
                    list.Add(new TwlChar(c));
                }
                interpreter.push_d(new TwlArray(list));
            } else if (ty == typeof(TwlArray) || ty == typeof(TwlList)) {
                interpreter.push_d(td);
            } else {
                List<TwlData> list = new List<TwlData>();
                list.Add(td);
                interpreter.push_d(new TwlArray(list));
            }
        }

        public static void twi_to_string(Interpreter interpreter) {
            TwlData td = interpreter.pop();
            interpreter.push_d(new TwlString(td.ToString()));
        }

        /// <summary>
        /// Pops the element count first and the fill value second; the count must already be a
        /// TwlInt, as no conversion is applied, otherwise a TwlRuntimeException is thrown.
        /// </summary>
        public static void twi_create_array(Interpreter interpreter) {
            TwlData count = interpreter.pop();
            TwlData fillValue = interpreter.pop();
            if (count.GetType() == typeof(TwlInt)) {
                interpreter.push_d(new TwlArray((int)count.Value, fillValue));
            } else {
                throw (new TwlRuntimeException("Die größe des Arrays muss eine Ganzzahl sein."));
            }
        }

        /// <summary>
        /// Pops the target, then the index, and pushes the element at that index. Negative indices
        /// count from the end, so -1 reads the last element; accepted values run from -(length-1)
        /// to length-1, so for a three-element array index -3 is rejected. Array and list elements
        /// are pushed as clones, while string characters become new TwlChar values.
        /// </summary>
        public static void twi_get(Interpreter interpreter) {
            TwlData target = interpreter.pop();
            TwlData index = interpreter.pop();
            Type ty = target.GetType();
            if (index.GetType() == typeof(TwlInt)) {
                int idx = (int)index.Value;
                if (ty == typeof(TwlString)) {
                    string list = (string)target.Value;
                    if (idx >= 0 && idx < list.Length) {
                        interpreter.push_d(new TwlChar(list[idx]));
                    } else if (idx < 0 && (-idx) < list.Length) {
                        interpreter.push_d(new TwlChar(list[list.Length + idx]));
                    } else {
                        throw (new TwlRuntimeException("Array-Index außerhalb des Wertebereichs"));
                    }
                } else if (ty == typeof(TwlArray)) {
                    TwlData[] list = (TwlData[])target.Value;
                    if (idx >= 0 && idx < list.Length) {
                        interpreter.push_d((list[idx]).Clone());
                    } else if (idx < 0 && (-idx) < list.Length) {
                        interpreter.push_d((list[list.Length + idx]).Clone());
                    } else {
                        throw (new TwlRuntimeException("Array-Index außerhalb des Wertebereichs"));
                    }
                } else if (ty == typeof(TwlList)) {
                    List<TwlData> list = (List<TwlData>)target.Value;
                    if (idx >= 0 && idx < list.Count) {
                        interpreter.push_d((list[idx]).Clone());
                    } else if (idx < 0 && (-idx) < list.Count) {
                        interpreter.push_d((list[list.Count + idx]).Clone());
                    } else {
                        throw (new TwlRuntimeException("Array-Index außerhalb des Wertebereichs"));
                    }
                } else {
                    throw (new TwlRuntimeException("Kein gültiger Arraytyp"));
                }
            } else {
                throw (new TwlRuntimeException("Der Array-Index muss eine Ganzzahl sein"));
            }
        }

        /// <summary>
        /// Pops target, index and value in that order and stores the value itself, not a clone,
        /// using the same index range as twi_get. Strings are not writable here and fall through to
        /// the invalid-type exception.
        /// </summary>
        public static void twi_set(Interpreter interpreter) {
            TwlData target = interpreter.pop();
            TwlData index = interpreter.pop();
            TwlData value = interpreter.pop();
            Type ty = target.GetType();
            if (index.GetType() == typeof(TwlInt)) {
                int idx = (int)index.Value;
                if (ty == typeof(TwlArray)) {
                    TwlData[] list = (TwlData[])target.Value;
                    if (idx >= 0 && idx < list.Length) {
                        list[idx] = value;
                        interpreter.push_d(new TwlNull());
                    } else if (idx < 0 && (-idx) < list.Length) {
                        list[list.Length + idx] = value;
                        interpreter.push_d(new TwlNull());
                    } else {
                        throw (new TwlRuntimeException("Array-Index außerhalb des Wertebereichs"));
                    }
                } else if (ty == typeof(TwlList)) {
                    List<TwlData> list = (List<TwlData>)target.Value;
                    if (idx >= 0 && idx < list.Count) {
                        list[idx] = value;
                        interpreter.push_d(new TwlNull());
                    } else if (idx < 0 && (-idx) < list.Count) {
                        list[list.Count + idx] = value;
                        interpreter.push_d(new TwlNull());
                    } else {
                        throw (new TwlRuntimeException("Array-Index außerhalb des Wertebereichs"));
                    }
                } else {
                    throw (new TwlRuntimeException("Kein gültiger Arraytyp"));
                }
            } else {
                throw (new TwlRuntimeException("Der Array-Index muss eine Ganzzahl sein"));
            }
        }

        /// <summary>
        /// Any value that is not a string, array or list reports length 0 instead of throwing.
        /// </summary>
        public static void twi_length(Interpreter interpreter) {
            TwlData td = interpreter.pop();
            Type ty = td.GetType();
            if (ty == typeof(TwlString)) {
                interpreter.push_d(new TwlInt(((string)td.Value).Length));
            } else if (ty == typeof(TwlArray)) {
                interpreter.push_d(new TwlInt(((TwlData[])td.Value).Length));
            } else if (ty == typeof(TwlList)) {
                interpreter.push_d(new TwlInt(((List<TwlData>)td.Value).Count));
            } else {
                interpreter.push_d(new TwlInt(0));
            }
        }

        /// <summary>
        /// Only discards the popped value and always reports True.
        /// </summary>
        public static void twi_free(Interpreter interpreter) {
            interpreter.pop();
            interpreter.push_d(TwlBoolean.True);
        }

        /// <summary>
        /// Pops a count n and then n further values; the value that was on top becomes element 0,
        /// so values pushed as a, b, c with count 3 produce [c, b, a]. A count of 0 or below gives
        /// an empty array.
        /// </summary>
        public static void twi_create_array_from_args(Interpreter interpreter) {
            TwlData count = interpreter.pop();
            if (count.GetType() == typeof(TwlInt)) {
                int counter = (int)count.Value;
                List<TwlData> list = new List<TwlData>();
                for (int i = 0; i < counter; i++) {
                    list.Add(interpreter.pop());
                }
                interpreter.push_d(new TwlArray(list));
            } else {
                throw (new TwlRuntimeException("Die größe des Arrays muss eine Ganzzahl sein"));
            }
        }

        /// <summary>
        /// Intervals below 1 ms are raised to 1, so 0 or -5 both request a 1 ms timer. Any
        /// exception from CreateTimer pushes TwlNull instead of a timer object.
        /// </summary>
        public static void twi_create_timer(Interpreter interpreter) {
            StdLib.twi_to_int(interpreter);
            int timer_ms = (int)interpreter.pop().Value;
            if (timer_ms < 1) {
                timer_ms = 1;
            }
            try {
                Multimedia.Timer timer = interpreter.MeltaTroInterface.CreateTimer(timer_ms);
                interpreter.push_d(new TwlObject(timer));
            } catch {
                interpreter.push_d(new TwlNull());
            }
        }

        /// <summary>
        /// Rejects non-TwlObject arguments with an exception, but any failure inside the try,
        /// including the cast to Multimedia.Timer, pushes False rather than propagating.
        /// </summary>
        public static void twi_start_timer(Interpreter interpreter) 
        {
            TwlData timer = interpreter.pop();
            if (timer.GetType() != typeof(TwlObject)) {
                throw new TwlRuntimeException("Falscher Typ für Timer Objekt");
            }
            
            // Einen MeltaTroInterface-Aufruf erst mal in ein Try-Block packen, sobald was schief geht, kommt false raus:
            try {
                interpreter.MeltaTroInterface.StartTimer((Multimedia.Timer)timer.Value);
                interpreter.push_d(TwlBoolean.True);
            } catch {
                interpreter.push_d(TwlBoolean.False);
            }
        }

        public static void twi_stop_timer(Interpreter interpreter) {
            
            TwlData timer = interpreter.pop();
            if (timer.GetType() != typeof(TwlObject)) {
                throw new TwlRuntimeException("Falscher Typ für Timer Objekt");
            }
            // Einen MeltaTroInterface-Aufruf erst mal in ein Try-Block packen, sobald was schief geht, kommt false raus:
            try {
                interpreter.MeltaTroInterface.StopTimer((Multimedia.Timer)timer.Value);
                interpreter.push_d(TwlBoolean.True);
            } catch {
                interpreter.push_d(TwlBoolean.False);
            }
        }

        public static void twi_destroy_timer(Interpreter interpreter) {
            TwlData timer = interpreter.pop();
            if (timer.GetType() != typeof(TwlObject)) {
                throw new TwlRuntimeException("Falscher Typ für Timer Objekt");
            }

            // Einen MeltaTroInterface-Aufruf erst mal in ein Try-Block packen, sobald was schief geht, kommt false raus:
            try {
                interpreter.MeltaTroInterface.DestroyTimer((Multimedia.Timer)timer.Value);
                interpreter.push_d(TwlBoolean.True);
            } catch {
                interpreter.push_d(TwlBoolean.False);
            }
        }

        /// <summary>
        /// Static, so one generator is shared by every call to twi_random.
        /// </summary>
        private static System.Random random = new Random();

        /// <summary>
        /// Scales random.Next() down by int.MaxValue / n and then takes the remainder modulo n; for
        /// n = 10 the quotient ranges from 0 to 10 and the modulo maps 10 back to 0, so the result
        /// lies in 0 to 9 for positive n.
        /// </summary>
        public static void twi_random(Interpreter interpreter) {
            twi_to_int(interpreter);
            TwlData td = interpreter.pop();
            interpreter.push_d(new TwlInt((random.Next() / (int.MaxValue / (int)td.Value)) % (int)td.Value));
        }

        /// <summary>
        /// Pops left, top, right and bottom in that order, each converted with twi_to_int, and
        /// assigns all four margins before pushing TwlNull.
        /// </summary>
        public static void twi_set_margin(Interpreter interpreter) {
            twi_to_int(interpreter);
            TwlData left = interpreter.pop();
            twi_to_int(interpreter);
            TwlData top = interpreter.pop();
            twi_to_int(interpreter);
            TwlData right = interpreter.pop();
            twi_to_int(interpreter);
            TwlData bottom = interpreter.pop();
            interpreter.MeltaTroInterface.MarginLeft = (int)left.Value;
            interpreter.MeltaTroInterface.MarginTop = (int)top.Value;
            interpreter.MeltaTroInterface.MarginRight = (int)right.Value;
            interpreter.MeltaTroInterface.MarginBottom = (int)bottom.Value;
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// Pops x, y and color; the color integer stores red in the lowest byte, green in the next
        /// and blue in the third, so 0x00FF00 gives green 255 and bits above the third byte are
        /// ignored.
        /// </summary>
        public static void twi_light_on(Interpreter interpreter) {
            twi_to_int(interpreter);
            TwlData x = interpreter.pop();
            twi_to_int(interpreter);
            TwlData y = interpreter.pop();
            twi_to_int(interpreter);
            TwlData color = interpreter.pop();
            interpreter.MeltaTroInterface.LightOn((int)x.Value, (int)y.Value,
                System.Windows.Media.Color.FromRgb(
                    (byte)((int)color.Value & 0xff),
                    (byte)(((int)color.Value >> 8) & 0xff),
                    (byte)(((int)color.Value >> 16) & 0xff)));
            interpreter.push_d(new TwlNull());
        }

        public static void twi_light_off(Interpreter interpreter) {
            twi_to_int(interpreter);
            TwlData x = interpreter.pop();
            twi_to_int(interpreter);
            TwlData y = interpreter.pop();
            interpreter.MeltaTroInterface.LightOff((int)x.Value, (int)y.Value);
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// Packs the color with the same byte layout that twi_light_on reads, so a color in 0 to
        /// 0xFFFFFF set there reads back as the same integer if GetColorAt returns the stored
        /// color.
        /// </summary>
        public static void twi_get_color_at(Interpreter interpreter) {
            twi_to_int(interpreter);
            TwlData x = interpreter.pop();
            twi_to_int(interpreter);
            TwlData y = interpreter.pop();
            System.Windows.Media.Color color = interpreter.MeltaTroInterface.GetColorAt((int)x.Value, (int)y.Value);
            int v = color.R | (color.G << 8) | (color.B << 16);
            interpreter.push_d(new TwlInt(v));
        }

        /// <summary>
        /// Unlike twi_light_on, the color integer is converted by MeltaTroColors.From24BitValue
        /// rather than by inline byte masking.
        /// </summary>
        public static void twi_flash_leds(Interpreter interpreter) {
            twi_to_int(interpreter);
            TwlData color = interpreter.pop();
            interpreter.MeltaTroInterface.FlashLeds(MeltaTroColors.From24BitValue((int)color.Value));
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// Pops the color first and the duration second.
        /// </summary>
        public static void twi_flash_leds_p(Interpreter interpreter) {
            twi_to_int(interpreter);
            TwlData color = interpreter.pop();
            twi_to_int(interpreter);
            TwlData time = interpreter.pop();
            interpreter.MeltaTroInterface.FlashLeds(MeltaTroColors.From24BitValue((int)color.Value), (int)time.Value);
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// Pops the character, column, row, font size and color in that order; the character goes
        /// through twi_to_char, the rest through twi_to_int.
        /// </summary>
        public static void twi_print_char(Interpreter interpreter) {
            twi_to_char(interpreter);
            TwlData c = interpreter.pop();
            twi_to_int(interpreter);
            TwlData column = interpreter.pop();
            twi_to_int(interpreter);
            TwlData row = interpreter.pop();
            twi_to_int(interpreter);
            TwlData fontSize = interpreter.pop();
            twi_to_int(interpreter);
            TwlData color = interpreter.pop();

            interpreter.MeltaTroInterface.PrintChar((char)c.Value, (int)column.Value, (int)row.Value, (int)fontSize.Value, MeltaTroColors.From24BitValue((int)color.Value));
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// The string argument is not normalized; its Value.ToString() text is used, so an int 42
        /// prints as 42. The remaining arguments are column, row, font size, maximum character
        /// count and color, each converted to int.
        /// </summary>
        public static void twi_print_string(Interpreter interpreter) {
            TwlData str = interpreter.pop();
            twi_to_int(interpreter);
            TwlData column = interpreter.pop();
            twi_to_int(interpreter);
            TwlData row = interpreter.pop();
            twi_to_int(interpreter);
            TwlData fontSize = interpreter.pop();
            twi_to_int(interpreter);
            TwlData maxCharacters = interpreter.pop();
            twi_to_int(interpreter);
            TwlData color = interpreter.pop();
            interpreter.MeltaTroInterface.PrintString(str.Value.ToString(), (int)column.Value, (int)row.Value, (int)fontSize.Value, (int)maxCharacters.Value, MeltaTroColors.From24BitValue((int)color.Value));
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// Passes the current ProgramPackage along with the event name text to PostEvent, then
        /// pushes TwlNull.
        /// </summary>
        public static void twi_post_event(Interpreter interpreter) 
        {
            TwlData eventName = interpreter.pop();
            interpreter.MeltaTroInterface.PostEvent(interpreter.ProgramPackage, eventName.ToString());
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// Pops the event name, then the wait flag, which twi_to_bool turns into a TwlBoolean so
        /// the bool cast always succeeds.
        /// </summary>
        public static void twi_begin_event(Interpreter interpreter)
        {
            TwlData eventName = interpreter.pop();
            twi_to_bool(interpreter);
            TwlData waitForProgram = interpreter.pop();
            interpreter.MeltaTroInterface.BeginEvent(interpreter.ProgramPackage, eventName.ToString(), (bool)waitForProgram.Value);
            interpreter.push_d(new TwlNull());
        }

        /// <summary>
        /// Follows twi_begin_event without the wait flag, passing the package and the event name
        /// text to EndEvent.
        /// </summary>
        public static void twi_end_event(Interpreter interpreter)
        {
            TwlData eventName = interpreter.pop();
            interpreter.MeltaTroInterface.EndEvent(interpreter.ProgramPackage, eventName.ToString());
            interpreter.push_d(new TwlNull());
        }
        #endregion
    }
}
