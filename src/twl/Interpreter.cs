/*
 * Loads a compiled TWL program file and runs it on a stack-based bytecode machine. LoadProgram
 * reads four sections in order: native imports, named function entry points, string constants, and
 * instructions. It then rewrites every external call operand into an index of native_functions and
 * runs the code at address 0. Eval pushes the caller's arguments onto the shared operand stack,
 * runs a named function through EvalAddr and pops its result. Native functions take the
 * interpreter, pop their arguments and push one result. The LSDisplay, Math and Midi classes
 * follow this stack protocol.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Microsoft.Win32.SafeHandles;
using System.Collections.Concurrent;
using System.Media;
using belvezo.Programs;
using ICSharpCode.SharpZipLib.Zip;
using System.ComponentModel.Design;

namespace belvezo.twl
{
	/// <summary>
	/// Holds the loaded program, the global variables and the single operand stack. Eval and
	/// UnloadProgram lock on the instance; LoadProgram and the stack helpers take no lock.
	/// </summary>
	public class Interpreter
	{
		/// <summary>
		/// Sizes global_vars. The 16-bit variable operands index into it.
		/// </summary>
		public const int MAX_GLOBAL_VARS   = 256;
		public const int MAX_LOCAL_VARS    = 32;
		/// <summary>
		/// Must equal the length of both native_functions and native_function_names, because the
		/// loader uses it as the loop bound over both. Per group: 20 StdLib core + 11 further
		/// StdLib + 20 MeltaTroInfo + 9 Midi + 11 LSDisplay + 3 UIMethods + 4 TouchAndGo + 14 Math
		/// = 92.
		/// </summary>
		public const int NUM_NATIVE_FUNCTIONS	=	92;

		// Instruktionen

		public const byte _NOP	=	0x01;
		/// <summary>
		/// In the file, _PUSH_C and _RET_C are followed by a type byte and a value. Every opcode
		/// from _PUSH_G to _RET_L except the comparison and arithmetic ones is followed by a 16-bit
		/// address or slot index. All remaining opcodes have no operand.
		/// </summary>
		public const byte _PUSH_C	=	0x02;
		public const byte _PUSH_G	=	0x03;
		public const byte _PUSH_L	=	0x04;
		public const byte _POP_G	=	0x05;
		public const byte _POP_L	=	0x06;
		public const byte _DUP		=	0x07;
		public const byte _DEL		=	0x08;
		public const byte _JMP		=	0x09;
		public const byte _JNZ		=	0x0A;
		public const byte _JZ		=	0x0B;
		public const byte _LT		=	0x0C;
		public const byte _GT		=	0x0D;
		public const byte _LE		=	0x0E;
		public const byte _GE		=	0x0F;
		public const byte _EQ		=	0x10;
		public const byte _NEQ		=	0x11;
		public const byte _NOT		=	0x12;
		public const byte _ADD		=	0x13;
		public const byte _SUB		=	0x14;
		public const byte _MUL		=	0x15;
		public const byte _DIV		=	0x16;
		public const byte _MOD		=	0x17;
		public const byte _BIN_AND	=	0x18;
		public const byte _BIN_OR	=	0x19;
		public const byte _BIN_XOR	=	0x1A;
		public const byte _BIN_NOT	=	0x1B;
		/// <summary>
		/// _CALL leaves the callee's result on the stack, while _CALL_PROC pops and discards it.
		/// The two _EXT variants do the same for natives.
		/// </summary>
		public const byte _CALL		=	0x1C;
		public const byte _CALL_PROC	=	0x1D;
		/// <summary>
		/// In the file, the operand of an external call is a negative placeholder taken from the
		/// import section. LoadProgram replaces it with the index into native_functions.
		/// </summary>
		public const byte _CALL_EXT	=	0x1E;
		public const byte _CALL_PROC_EXT=0x1F;
		/// <summary>
		/// _RET_C carries a typed constant just like _PUSH_C. _RET_G and _RET_L carry a variable
		/// slot whose value is cloned onto the stack.
		/// </summary>
		public const byte _RET_C	=	0x20;
		public const byte _RET_G	=	0x21;
		public const byte _RET_L	=	0x22;
		public const byte _EXIT		=	0x23;

        public const byte _SHL      =   0x24;
        public const byte _SHR      =   0x25;

        /// <summary>
        /// Ends the code section. The byte 0xFF also ends each of the three name and string
        /// sections.
        /// </summary>
        public const byte _EOF		=	0xFF;

		/// <summary>
		/// Type byte that follows _PUSH_C or _RET_C. The loader accepts INT, CHAR, BOOL, FLOAT,
		/// STRING and NULL; any other tag throws TwlRuntimeException.
		/// </summary>
		public const byte TWI_TYPE_ANY	= 0;
		public const byte TWI_TYPE_INT	= 1;
		public const byte TWI_TYPE_CHAR	= 2;
		public const byte TWI_TYPE_BOOL	= 3;
		public const byte TWI_TYPE_FLOAT	= 4;
		public const byte TWI_TYPE_ARRAY	= 5;
		public const byte TWI_TYPE_STRING	= 6;
		public const byte TWI_TYPE_TIMER	= 7;
        /// <summary>
        /// A NULL constant still carries a 4-byte value in the file, which the loader reads and
        /// discards.
        /// </summary>
        public const byte TWI_TYPE_NULL		= 0x7F;

		/// <summary>
		/// A BOOL constant is true only when its Int32 equals 1. For example, 2 loads as false.
		/// </summary>
		public const byte TWI_TRUE = 1;
		public const byte TWI_FALSE = 0;


		/// <summary>
		/// Reset to 0 by each successful LoadProgram.
		/// </summary>
		public int exit_code	= 0;
		/// <summary>
		/// Index of the instruction at which the first non-ProgramInvalid exception was caught. It
		/// is cleared by UnloadProgram and at the start of each Eval.
		/// </summary>
		private int error_pc;
        /// <summary>
        /// Checked by EvalAddr after each external call. When set, it is cleared and
        /// ProgramInvalidException unwinds the whole run.
        /// </summary>
        public bool exec_flag = false;
		/// <summary>
		/// Set only at the end of LoadProgram and cleared by UnloadProgram. EvalAddr checks it
		/// after every call, so a native that unloads or reloads the program stops the running
		/// code.
		/// </summary>
		private bool program_loaded = false;

		/// <summary>
		/// Position j is the native id that external-call operands are rewritten to. It must line
		/// up with native_function_names[j]. _CALL_PROC_EXT pops one value after the call, so each
		/// entry must push exactly one result.
		/// </summary>
		private TNativeFunction[] native_functions = new TNativeFunction[]
		{
			new TNativeFunction( StdLib.twi_exit ),
			new TNativeFunction( StdLib.twi_exec ),
			new TNativeFunction( StdLib.twi_print ),
			new TNativeFunction( StdLib.twi_to_char ),
			new TNativeFunction( StdLib.twi_to_int ),
			new TNativeFunction( StdLib.twi_to_float ),
			new TNativeFunction( StdLib.twi_to_bool ),
			new TNativeFunction( StdLib.twi_to_array ),
			new TNativeFunction( StdLib.twi_to_string ),
			new TNativeFunction( StdLib.twi_create_array_from_args ),
			new TNativeFunction( StdLib.twi_create_array ),
			new TNativeFunction( StdLib.twi_get ),
			new TNativeFunction( StdLib.twi_set ),
			new TNativeFunction( StdLib.twi_length ),
			new TNativeFunction( StdLib.twi_free ),
			new TNativeFunction( StdLib.twi_create_timer ),
			new TNativeFunction( StdLib.twi_start_timer ),
			new TNativeFunction( StdLib.twi_stop_timer ),
			new TNativeFunction( StdLib.twi_destroy_timer ),
			new TNativeFunction( StdLib.twi_random ),
            new TNativeFunction(StdLib.twi_set_margin),
            new TNativeFunction(StdLib.twi_light_on),
            new TNativeFunction(StdLib.twi_light_off),
            new TNativeFunction(StdLib.twi_get_color_at),
            new TNativeFunction(StdLib.twi_flash_leds),
            new TNativeFunction(StdLib.twi_flash_leds_p),
            new TNativeFunction(StdLib.twi_print_char),
            new TNativeFunction(StdLib.twi_print_string),
            new TNativeFunction(StdLib.twi_post_event),
            new TNativeFunction(StdLib.twi_begin_event),
            new TNativeFunction(StdLib.twi_end_event),
            new TNativeFunction(MeltaTroInfo.columns),
            new TNativeFunction(MeltaTroInfo.rows),
            new TNativeFunction(MeltaTroInfo.color_bits),
            new TNativeFunction(MeltaTroInfo.get_milliseconds),
            new TNativeFunction(MeltaTroInfo.process_messages),
            new TNativeFunction(MeltaTroInfo.wait_ms),
            new TNativeFunction(MeltaTroInfo.prog_start),
            new TNativeFunction(MeltaTroInfo.prog_running),
            new TNativeFunction(MeltaTroInfo.prog_abort),
            new TNativeFunction(MeltaTroInfo.prog_end),
            new TNativeFunction(MeltaTroInfo.prog_hit),
            new TNativeFunction(MeltaTroInfo.prog_miss),
            new TNativeFunction(MeltaTroInfo.clear),
            new TNativeFunction(MeltaTroInfo.clear_p),
            new TNativeFunction(MeltaTroInfo.get_year),
            new TNativeFunction(MeltaTroInfo.get_month),
            new TNativeFunction(MeltaTroInfo.get_day),
            new TNativeFunction(MeltaTroInfo.get_hour),
            new TNativeFunction(MeltaTroInfo.get_minute),
            new TNativeFunction(MeltaTroInfo.get_second),
            new TNativeFunction(Midi.midi_note_on),
            new TNativeFunction(Midi.midi_note_off),
            new TNativeFunction(Midi.midi_after_touch),
            new TNativeFunction(Midi.midi_control_change),
            new TNativeFunction(Midi.midi_program_change),
            new TNativeFunction(Midi.midi_channel_pressure),
            new TNativeFunction(Midi.midi_pitch_wheel),
            new TNativeFunction(Midi.midi_all_notes_off),
            new TNativeFunction(Midi.midi_note_from_string),
            new TNativeFunction(LSDisplay.lsd_is_connected),
            new TNativeFunction(LSDisplay.lsd_use_default_drawing),
            new TNativeFunction(LSDisplay.lsd_text_columns),
            new TNativeFunction(LSDisplay.lsd_text_rows),
            new TNativeFunction(LSDisplay.lsd_pixel_columns),
            new TNativeFunction(LSDisplay.lsd_pixel_rows),
            new TNativeFunction(LSDisplay.lsd_color_bits),
            new TNativeFunction(LSDisplay.lsd_clear),
            new TNativeFunction(LSDisplay.lsd_set_line_parameters),
            new TNativeFunction(LSDisplay.lsd_set_text),
            new TNativeFunction(LSDisplay.lsd_run_builtin_animation),
            new TNativeFunction(UIMethods.get_current_language),
            new TNativeFunction(UIMethods.get_prog_status_text),
            new TNativeFunction(UIMethods.set_prog_status_text),
            new TNativeFunction(TouchAndGo.set_prog_active),
            new TNativeFunction(TouchAndGo.get_prog_active),
            new TNativeFunction(TouchAndGo.tng_enabled),
            new TNativeFunction(TouchAndGo.check_abort),
            new TNativeFunction(Math.abs),
            new TNativeFunction(Math.acos),
            new TNativeFunction(Math.asin),
			new TNativeFunction(Math.atan),
			new TNativeFunction(Math.ceiling),
			new TNativeFunction(Math.cos),
			new TNativeFunction(Math.exp),
			new TNativeFunction(Math.floor),
			new TNativeFunction(Math.ln),
			new TNativeFunction(Math.pow),
			new TNativeFunction(Math.round),
			new TNativeFunction(Math.sin),
			new TNativeFunction(Math.sqrt),
			new TNativeFunction(Math.tan)
		};

		/// <summary>
		/// Names as they appear in the import section of a program file. Entry j names the function
		/// at native_functions[j]. For example, "meltatro_columns" is index 31,
		/// MeltaTroInfo.columns.
		/// </summary>
		string[] native_function_names = new string[]
		{
			"exit",
			"exec",
			"print",
			"to_char",
			"to_int",
			"to_float",
			"to_bool",
			"to_array",
			"to_string",
			"create_array_from_args",
			"create_array",
			"get",
			"set",
			"length",
			"free",
			"create_timer",
			"start_timer",
			"stop_timer",
			"destroy_timer",
			"random",
			"set_margin",
			"light_on",
			"light_off",
            "get_color_at",
            "flash_leds",
            "flash_leds_p",
            "print_char",
            "print_string",
            "post_event",
            "begin_event",
            "end_event",
            "meltatro_columns",
            "meltatro_rows",
            "meltatro_color_bits",
            "get_milliseconds",
            "process_messages",
            "wait_ms",
            "prog_start",
            "prog_running",
            "prog_abort",
            "prog_end",
            "prog_hit",
            "prog_miss",
            "clear",
            "clear_p",
            "get_year",
            "get_month",
            "get_day",
            "get_hour",
            "get_minute",
            "get_second",
            "midi_note_on",
            "midi_note_off",
            "midi_after_touch",
            "midi_control_change",
            "midi_program_change",
            "midi_channel_pressure",
            "midi_pitch_wheel",
            "midi_all_notes_off",
            "midi_note_from_string",
            "lsd_is_connected",
            "lsd_use_default_drawing",
            "lsd_text_columns",
            "lsd_text_rows",
            "lsd_pixel_columns",
            "lsd_pixel_rows",
            "lsd_color_bits",
            "lsd_clear",
            "lsd_set_line_parameters",
            "lsd_set_text",
            "lsd_run_builtin_animation",
            "get_current_language",
            "get_prog_status_text",
            "set_prog_status_text",
            "set_prog_active",
            "get_prog_active",
            "tng_enabled",
            "check_abort",
            "abs",
			"acos",
			"asin",
			"atan",
			"ceiling",
			"cos",
			"exp",
			"floor",
			"ln",
			"pow",
			"round",
			"sin",
			"sqrt",
			"tan"
		};
		/// <summary>
		/// Holds the placeholder the file assigns to each imported native, or 0 for names the file
		/// does not import. Because only negative operands are matched, a 0 entry is never taken as
		/// a match.
		/// </summary>
		int[] native_function_addr=new int[NUM_NATIVE_FUNCTIONS]; // Adressen, an denen die externen Funktionen aufgerufen werden sollen

		// Aus der Programmdatei
		private Dictionary<string, int> function_table = new Dictionary<string,int>();
		/// <summary>
		/// Jump and call operands are indices into this list, not byte offsets.
		/// </summary>
		private List<TInstruction> code = new List<TInstruction>();
		/// <summary>
		/// A slot stays null until a _POP_G writes it.
		/// </summary>
		private TwlData[] global_vars = new TwlData[MAX_GLOBAL_VARS];
		/// <summary>
		/// Keyed by the byte offset at which each string starts in the constant section. A STRING
		/// constant's Int32 operand is that offset.
		/// </summary>
		private Dictionary<int, TwlData> StringTable = new Dictionary<int, TwlData>();
        /// <summary>
        /// Shared by bytecode, native functions and Eval. Arguments and results pass only through
        /// it.
        /// </summary>
        private Stack<TwlData> stack = new Stack<TwlData> ();

		/// <summary>
		/// Loading also executes the code at address 0, so the constructor can raise
		/// TwlRuntimeException from either file parsing or that first run.
		/// </summary>
		public Interpreter ( ProgramPackage package, MeltaTroInterface intf, MeltaTroLedScoreDisplay display )
		{
            ProgramPackage = package;
            MeltaTroInterface = intf;
            MeltaTroLedScoreDisplay = display;

			// The program path is the package FileName joined with its ProgramFile entry.
			LoadProgram ( Path.Combine(ProgramPackage.FileName,ProgramPackage.ProgramFile) );
		}

        public ProgramPackage ProgramPackage { get; private set; }

        public MeltaTroInterface MeltaTroInterface { get; private set; }

        public MeltaTroLedScoreDisplay MeltaTroLedScoreDisplay { get; private set; }

		/// <summary>
		/// Lets callers locate the instruction behind the last runtime error message.
		/// </summary>
		public int ErrorPC
		{
			get
			{
				return error_pc;
			}
		}

		/// <summary>
		/// Set by LoadProgram before the code at address 0 runs, so errors in that first run can
		/// already resolve debug info.
		/// </summary>
		string program_filename = "";

		/// <summary>
		/// Builds the runtime error text from the debug information of the loaded file at error_pc.
		/// The code lines from GetCodeLines(2), if any, are framed by dashed lines and followed by
		/// "Module (LineNr): message".
		/// </summary>
		string BuildErrorMessage ( string error_msg )
		{
			DebugInfo di = new DebugInfo ( program_filename );

			DebugInfoItem dii = di.GetDebugInfoAt(error_pc);
			List<string> code_lines = dii.GetCodeLines(2);

			string result = "";
			if (code_lines.Count>0)
			{
				result += "-------\r\n";
				foreach ( string line in code_lines )
					result +=line + "\r\n" ;
				result += "-------\r\n";
			}
			result +=  string.Format("{0} ({1}): {2}", dii.Module, dii.LineNr, error_msg);
            return result;
		}

		/// <summary>
		/// Looks up the string constant starting at that offset. The Dictionary indexer throws
		/// KeyNotFoundException when no string starts there.
		/// </summary>
		public string GetString ( int offset )
		{
			return (string) StringTable[offset].Value;
		}

		/// <summary>
		/// Pushes the given object itself. Callers clone when the value must stay independent of a
		/// variable slot.
		/// </summary>
		public void push_d ( TwlData data )
		{
			stack.Push ( data );
		}

		/// <summary>
		/// Pushes Clone() of the instruction's stored operand, so later changes to the pushed value
		/// do not reach the operand kept in code.
		/// </summary>
		void push_c ( TInstruction instr )
		{
			stack.Push ( instr.data.Clone () );
		}

		/// <summary>
		/// Stack.Pop throws InvalidOperationException when the stack is empty. In EvalAddr this
		/// surfaces as a TwlRuntimeException.
		/// </summary>
		public TwlData pop ()
		{
			return stack.Pop();
		}

		/// <summary>
		/// Reads the sections strictly in file order, so string constants are known before code
		/// that references them by offset. Each byte becomes one char with no multibyte decoding.
		/// </summary>
		internal void LoadProgram ( string filename )
		{
            byte b;
			int i, j;
			bool loop_done = false;
			string s = "";
			string t = "";
			int addr;

			// Clearing first means a file that fails to parse leaves the interpreter empty, with
			// program_loaded false.
			UnloadProgram( );

			using BinaryReader br = new BinaryReader ( new FileStream ( filename, FileMode.Open, FileAccess.Read ) );

			loop_done = false;
			// Import section: a NUL-terminated name followed by a signed 16-bit placeholder,
			// repeated until a 0xFF byte appears where a name byte would be.
			while ( !loop_done )
			{
				i = 0;
				while ( !loop_done )
				{
					b = br.ReadByte();
					if ( b == 0 )
						break;
					else if ( b == 0xFF )
					{
						loop_done = true;
						break;
					}
					else // Character?
					{
						s = s + (char) b;
						i++;
					}
				};
				if ( loop_done )
					break;
				// ReadInt16 is sign-extended, so placeholders keep their negative value. The
				// resolution pass below requires that.
				addr = br.ReadInt16();
				
				// Adresse der benutzten Native-Funktion mit diesem Namen merken
				for ( j = 0; j < NUM_NATIVE_FUNCTIONS; j++ )
				{
					if ( native_function_names [ j ] == s )
					{
						native_function_addr [ j ] = addr;
						// s is reset only on a match. A name with no match never reaches the next
						// entry, because the check below throws first.
						s = "";
						break;
					}
				}
				// j reaches the bound only if no name matched, since a match breaks out early.
				if ( j == NUM_NATIVE_FUNCTIONS )
					throw new TwlRuntimeException ( string.Format ( "Eine externe Funktion konnte nicht gefunden werden: {0}", s ) );
			};

			// ------------------------------------------------------------
			// Lade Funktionstabelle
			// ------------------------------------------------------------
			loop_done = false;
			// Function table: a NUL-terminated name and a 16-bit entry instruction index, repeated
			// until 0xFF.
			while ( !loop_done )
			{
				i = 0;
				t = "";

				while ( !loop_done )
				{
					b = br.ReadByte();
					if ( b == 0 )
						break;
					else if ( b == 0xFF )
					{
						loop_done = true;
						break;
					}
					else
					{
						t = t + (char) b;
						i++;
					}
				};
				// A repeated name overwrites the earlier entry.
				if ( !loop_done )
					function_table[t] = br.ReadInt16();
			};

			// ------------------------------------------------------------
			// Lade Konstantensatz
			// ------------------------------------------------------------

			loop_done = false;
			i = 0;

			string t2 = "";
			int startpos = 0;
			// String constants are NUL-terminated and stored back to back until 0xFF. i counts
			// bytes consumed, terminators included.
			while ( !loop_done )
			{
				b = br.ReadByte();

				// Records the offset of each string's first byte. For "ab\0c\0", "ab" is stored at
				// 0 and "c" at 3. An empty string between terminators is stored at the offset of
				// its NUL.
				if ( t2.Length == 0 )
					startpos = i;

				if ( b == 0xFF )
				{
					loop_done = true;
					break;
				}
				else if ( b == 0 )
				{
					StringTable[startpos] = new TwlString(t2);
					t2 = "";
					i++;
				}
				else
				{
					t2 = t2 + (char) b;
					i++;
				}
			};

			// ------------------------------------------------------------
			// Lade Code
			// ------------------------------------------------------------

			loop_done = false;
			// Each instruction is one opcode byte plus the operand its opcode requires. Reading
			// stops at _EOF.
			while ( !loop_done )
			{
				TInstruction instruction = new TInstruction ();

				instruction.instr_type = br.ReadByte ();

                switch (instruction.instr_type)
                {
                    default:
                        // _EOF: Ende des Codes erreicht, Datei schließen.
                        if (instruction.instr_type == _EOF)
                        {
                            br.Close();
                            loop_done = true;
                            break;
                        }
                        throw new TwlRuntimeException(string.Format("Unbekannte Instruktion: {0}", instruction.instr_type));

                    case _NOP:
                    case _DUP:
                    case _DEL:
                    case _LT:
                    case _GT:
                    case _LE:
                    case _GE:
                    case _EQ:
                    case _NEQ:
                    case _NOT:
                    case _ADD:
                    case _SUB:
                    case _MUL:
                    case _DIV:
                    case _MOD:
                    case _BIN_AND:
                    case _BIN_OR:
                    case _BIN_XOR:
                    case _BIN_NOT:
                    case _EXIT:
                    case _SHL:
                    case _SHR:
                        // Operand-less instructions still get a TwlNull operand, so data is never
                        // null in code. _EXIT pushes that null as its result.
                        instruction.data = new TwlNull();
                        break;

                    case _PUSH_C:
                    case _RET_C:
                        // Every type except FLOAT stores a 4-byte value; FLOAT stores an 8-byte
                        // double.
                        switch (br.ReadByte())
                        {
                            default:
                                throw new TwlRuntimeException("Nicht unterstützter Datentyp");

                            case TWI_TYPE_INT:
                                instruction.data = new TwlInt(br.ReadInt32());
                                break;


                            case TWI_TYPE_CHAR:
                                instruction.data = new TwlChar((char)br.ReadInt32());
                                break;

                            case TWI_TYPE_BOOL:
                                instruction.data = new TwlBoolean(br.ReadInt32() == TWI_TRUE);
                                break;

                            case TWI_TYPE_NULL:
                                instruction.data = new TwlNull();
                                // The 4 bytes are consumed only to stay aligned with the next
                                // instruction.
                                br.ReadInt32();
                                break;

                            case TWI_TYPE_ARRAY:
                                throw new TwlRuntimeException("Hä??");

                            case TWI_TYPE_STRING:
                                // The instruction shares the StringTable object. push_c clones it
                                // whenever it is pushed.
                                instruction.data = StringTable[br.ReadInt32()];
                                break;

                            case TWI_TYPE_FLOAT:
                                instruction.data = new TwlDouble(br.ReadDouble());
                                break;
                        }
                        break;
                    case _PUSH_G:
                    case _PUSH_L:
                    case _POP_G:
                    case _POP_L:
                    case _JMP:
                    case _JNZ:
                    case _JZ:
                    case _CALL:
                    case _CALL_PROC:
                    case _CALL_EXT:
                    case _CALL_PROC_EXT:
                    case _RET_G:
                    case _RET_L:
                        // The operand is kept both as addr for execution and as TwlInt data. The
                        // native resolution pass reads the data copy.
                        instruction.addr = br.ReadInt16();
                        instruction.data = new TwlInt(instruction.addr);
                        break;

                }
				code.Add ( instruction );
			};

			// ------------------------------------------------------------
			// Lade Nativ-Funktionen
			// ------------------------------------------------------------

			for ( i = 0; i < code.Count; i ++ )
				if ( code [ i ].instr_type == _CALL_EXT || code [ i ].instr_type == _CALL_PROC_EXT )
				{
					// For an external call, the operand must be a negative placeholder, or the
					// file is rejected. For example, if "print" was imported with -3,
					// native_function_addr[2] is -3 and CALL_EXT -3 becomes index 2.
					for ( j = 0; j < NUM_NATIVE_FUNCTIONS; j ++ )
					{
						if ( (int) code [ i ].data.Value < 0 )
						{
							if ( native_function_addr [ j ] == (int) code [ i ].data.Value )
							{
								TInstruction instr2 = code [ i ];

								// addr and data are both rewritten to the native index, so the
								// placeholder is no longer present after loading.
								instr2.addr = j;
								instr2.data = new TwlInt ( j );

								// Writing back by replacing entry i keeps the change even if
								// TInstruction is a value type.
								code.RemoveAt ( i );
								code.Insert ( i, instr2 );
                        
								break;
							}
						}
						else
							throw new TwlRuntimeException ( string.Format ( "Ungültige Instruktion: {0}", i ) );
					}
					// No native carried this placeholder.
					if ( j == NUM_NATIVE_FUNCTIONS )
						throw new TwlRuntimeException ( "Die externe Funktion wurde nicht gefunden." );
				}

			// Marked loaded before running address 0, so EvalAddr's post-call checks do not abort
			// that first run.
			program_loaded = true;
			program_filename = filename;
			exit_code = 0;

			// Nullte Funktion ausführen.
			try
			{
				// Address 0 runs once per load. An exec or reload triggered by it ends the run
				// quietly.
				EvalAddr ( 0 );
			}
			catch ( ProgramInvalidException )
			{

			}
		}

		/// <summary>
		/// Called at the start of every load and usable on its own. Any run still in progress on
		/// this thread stops at its next post-call check.
		/// </summary>
		public void UnloadProgram () 
		{
			// Same lock as Eval. Monitor locks are reentrant, so a native invoked during Eval on
			// the same thread can still get in.
			lock ( this )
			{
				Array.Clear ( native_function_addr, 0, native_function_addr.Length );
				function_table.Clear ();
				code.Clear ();
				Array.Clear ( global_vars, 0, global_vars.Length );
				stack.Clear ();
				StringTable.Clear ();
				error_pc = 0;
				program_loaded = false;
			}
		}

		public int LookupAddr(string fun)
		{
			if (function_table.ContainsKey(fun) == false)
			{
				// -1 means unknown. Eval rejects it together with 0.
				return -1;
			}
			else
			{
				return function_table[fun];
			}
		}

		public bool FunctionExists ( string function_name )
		{
			return function_table.ContainsKey(function_name);
		}

		/// <summary>
		/// Runs a named function with arguments and returns its result, or TwlNull if it left
		/// nothing on the stack or was cut short by an exec or reload.
		/// </summary>
		public TwlData Eval ( string function_name, params TwlData [ ] parameters )
		{
			int func_addr;

			func_addr=LookupAddr(function_name);
		
			// Address 0 is refused as well, so the code run at load time cannot be called by name.
			if ( func_addr<=0) // nicht gefunden!
				throw new TwlRuntimeException ( string.Format ( "Die aufgerufene Funktion wurde nicht gefunden: {0}", function_name ) );
			else
			{
				lock ( this )
				{
					// Each call reports its own first fault, not one of an earlier call.
					error_pc = 0;
					// Wert auf den Stack legen
					if ( parameters != null )
						for ( int i = parameters.Length - 1; i >= 0; i-- )
						{
							// Arguments are pushed from last to first, so the callee's first pop
							// yields parameters[0].
							push_d ( parameters [ i ] );
						}

					try
					{
						EvalAddr ( func_addr );
						// If the stack is empty, the caller receives a TwlNull instead of an
						// exception.
						if ( stack.Count > 0 )
							return pop ();
						else
							return new TwlNull ();
					}
					catch ( ProgramInvalidException )
					{
						// The run ended because the program was replaced or exec'd. The caller
						// gets TwlNull instead of an exception.
						return new TwlNull();
					}
				}
			}
		}

		/// <summary>
		/// Executes from addr until a return or _EXIT and leaves the result on the stack. The
		/// return value is always 0. Each bytecode _CALL recurses into a new frame, so nesting
		/// depth is bounded by the .NET call stack.
		/// </summary>
		private int EvalAddr(int addr)
		{
			int instr_no = addr;
			// Every frame gets its own fresh array of locals. _PUSH_L and _POP_L therefore never
			// see another call's variables.
			TwlData[] local_vars = new TwlData[MAX_GLOBAL_VARS];

			try
			{
				while (true)
				{
					TwlData v, v2;

					switch (code[instr_no].instr_type)
					{
                        // Pushes the constant operand as the function result and leaves this
                        // frame.
                        case _RET_C:
                            push_c (code[instr_no]);
                            return 0;
    
                        case _RET_G:
						    push_d(global_vars[code[instr_no].addr].Clone ());
						    return 0;
                        case _RET_L:
						    push_d ( local_vars [ code [ instr_no ].addr ].Clone () );
						    return 0;

						// _EXIT pushes its null operand, so a caller that pops finds its result.
						case _EXIT:
						    // Ends only this frame. An enclosing _CALL resumes with its next
						    // instruction.
						    push_c (code[instr_no]);
						    return 0;

						case _NOP:
							instr_no++;
							break;

						case _PUSH_C:
							push_c(code[instr_no]);
							instr_no++;
							break;

						case _PUSH_G:
							// Variables are pushed as clones, so changing the pushed value leaves
							// the slot unchanged.
							push_d(global_vars[code[instr_no].addr].Clone());
							instr_no++;
							break;

						case _PUSH_L:
							push_d(local_vars[code[instr_no].addr].Clone());
							instr_no++;
							break;
						
						case _POP_G:
							// Stores the popped object without cloning. Later reads clone it.
							global_vars[code[instr_no].addr] = pop();
							instr_no++;
							break;
						
						case _POP_L:
							local_vars[code[instr_no].addr] = pop();
							instr_no++;
							break;

						case _DUP:
							// Pushes two clones of the popped value, so the two stack entries are
							// distinct objects.
							v = pop();
							push_d(v.Clone());
							push_d(v.Clone());
							instr_no++;
							break;
		
						case _DEL:
							pop ();
							instr_no++;
							break;

						case _JMP:
							// Absolute instruction index, not a relative offset.
							instr_no=code[instr_no].addr;
							break;
						
						case _JNZ:
							v=pop ();     						
							// The branch depends only on IsNull of the popped value. A null falls
							// through _JNZ and takes _JZ.
							if (v.IsNull!=true) // all types could be null! handle this first!
								instr_no=code[instr_no].addr;
							else instr_no++;
							break;
						
						case _JZ:
							v=pop ();     
       						if (v.IsNull==true) // all types could be null! handle this first!
								instr_no=code[instr_no].addr;
							else instr_no++;
							break;
						
						case _LT:
							// v is the top of the stack and v2 the value below it, and the
							// operation is called on v. For example, if 3 then 5 were pushed, _LT
							// evaluates 5.IsLessThen(3). The same order holds for every binary
							// operator below.
							v=pop ();v2=pop();push_d(new TwlBoolean(v.IsLessThen(v2)));instr_no++;
							break;
						
						case _GT:
							v=pop ();v2=pop();push_d(new TwlBoolean(v.IsGreaterThen(v2)));instr_no++;
							break;
						
						case _LE:
							v=pop ();v2=pop();push_d(new TwlBoolean(v.IsLessOrEqual(v2)));instr_no++;
							break;
						
						case _GE:
							v=pop ();v2=pop();push_d(new TwlBoolean(v.IsGreaterOrEqual(v2)));instr_no++;
							break;
						
						case _EQ:
							v=pop ();v2=pop();push_d(new TwlBoolean(v.IsEqual(v2)));instr_no++;
							break;

						case _NEQ:
							// Defined as the negation of IsEqual rather than a separate
							// comparison.
							v=pop ();v2=pop();push_d(new TwlBoolean(!v.IsEqual(v2)));instr_no++;
							break;

						case _NOT:
							v=pop();push_d(v.Not());instr_no++;
							break;

						case _ADD:
							v=pop();v2=pop();push_d(v.Add(v2));instr_no++;
							break;

						case _SUB:
							v=pop ();v2=pop();push_d(v.Sub(v2));instr_no++;
							break;

						case _MUL:
							v=pop ();v2=pop();push_d(v.Mul(v2));instr_no++;
							break;
						case _DIV:
							v=pop ();v2=pop();push_d(v.Div(v2));instr_no++;
							break;

						case _MOD:
							v=pop ();v2=pop();push_d(v.Mod(v2));instr_no++;
							break;

                        case _SHL:
                            v = pop(); v2 = pop(); push_d(v.Shl(v2)); instr_no++;
                            break;
                                
                        case _SHR:
                            v = pop(); v2 = pop(); push_d(v.Shr(v2)); instr_no++;
                            break;

						case _BIN_AND:
							v=pop();v2=pop();push_d(v.BinAnd(v2));instr_no++;
							break;

						case _BIN_OR:
							v=pop ();v2=pop();push_d(v.BinOr(v2));instr_no++;
							break;

						case _BIN_XOR:
							v=pop ();v2=pop();push_d(v.BinXor(v2));instr_no++;
							break;

						case _BIN_NOT:
							v=pop ();push_d(v.BinNot());instr_no++;
							break;

						case _CALL:
                            // The callee leaves its result on the stack, and it stays there as
                            // this expression's value.
                            EvalAddr(code[instr_no].addr);

                            // The callee may have reached a native that unloaded or reloaded the
                            // program. Continuing would index into the new code.
                            if (!program_loaded)
                                throw new ProgramInvalidException();

							instr_no++;
							break;

						case _CALL_PROC:
						    // Same as _CALL, but the callee's result is popped below because a
						    // procedure call has no value.
						    EvalAddr(code[instr_no].addr);
							if (!program_loaded)
								throw new ProgramInvalidException(); 
							pop();

							instr_no++;
							break;

						case _CALL_EXT:
							// After loading, addr is a native index. Only the upper bound needs
							// checking, because the rewrite stores non-negative indices.
							if ( code [ instr_no ].addr < Interpreter.NUM_NATIVE_FUNCTIONS )
								native_functions [ code [ instr_no ].addr ].Invoke ( this );
							else
								throw new TwlRuntimeException ( "Die externe Funktion existiert nicht" );

                            if (!program_loaded) // Function caused exec / reloading of program
								throw new ProgramInvalidException ();

                            if (exec_flag) { exec_flag = false; throw new ProgramInvalidException(); } // Function caused exec

							instr_no++;
							break;

						case _CALL_PROC_EXT:
							if ( code [ instr_no ].addr < Interpreter.NUM_NATIVE_FUNCTIONS )
								native_functions [ code [ instr_no ].addr ].Invoke ( this );
							else
								throw new TwlRuntimeException ( "Die externe Funktion existiert nicht" );

                            if (!program_loaded) // Function caused exec / reloading of program
								throw new ProgramInvalidException ();

                            if (exec_flag) { exec_flag = false; throw new ProgramInvalidException(); } // Function caused exec

							// Discards the one value every native pushes.
							pop ();
							instr_no++;
							break;

						default:
							// Reached for opcodes that have no case here.
							throw new TwlRuntimeException ( string.Format ( "Die Programmdatei ist ungültig oder beschädigt: {0}", code [ instr_no ].instr_type ) );
                    }
				}
			}
			catch ( ProgramInvalidException )
			{
				// Passed through untouched so every nested frame unwinds to Eval or LoadProgram.
				throw;
			}
			catch ( Exception ee )
			{
                // The innermost frame catches first, so error_pc keeps the instruction that
                // actually failed and outer frames do not overwrite it.
                if (error_pc == 0)
				    error_pc = instr_no;
				throw new TwlRuntimeException ( BuildErrorMessage ( ee.Message ) );
			}
		}
	}

    /// <summary>
    /// Natives for the LED score display. Arguments are taken from the stack in reverse order, last
    /// argument on top. Each function pushes TwlNull or a value as its single result.
    /// </summary>
    class LSDisplay
    {
        public static void lsd_is_connected(Interpreter interpreter)
        {
            interpreter.push_d(new TwlBoolean(interpreter.MeltaTroLedScoreDisplay.Display.IsConnected));
        }

        public static void lsd_use_default_drawing(Interpreter interpreter)
        {
            // The argument is converted by the StdLib to_bool native before it is popped. Only a
            // value equal to TwlBoolean.True enables default drawing.
            StdLib.twi_to_bool(interpreter);
            TwlData d1 = interpreter.pop();

            interpreter.MeltaTroLedScoreDisplay.Display.UseDefaultDrawing = d1.IsEqual(TwlBoolean.True);
            interpreter.push_d(new TwlNull());
        }

        public static void lsd_text_columns(Interpreter interpreter)
        {
            interpreter.push_d(new TwlInt(interpreter.MeltaTroLedScoreDisplay.Display.TextColumns));
        }

        public static void lsd_text_rows(Interpreter interpreter)
        {
            interpreter.push_d(new TwlInt(interpreter.MeltaTroLedScoreDisplay.Display.TextRows));
        }

        public static void lsd_pixel_columns(Interpreter interpreter)
        {
            interpreter.push_d(new TwlInt(interpreter.MeltaTroLedScoreDisplay.Display.PixelColumns));
        }

        public static void lsd_pixel_rows(Interpreter interpreter)
        {
            interpreter.push_d(new TwlInt(interpreter.MeltaTroLedScoreDisplay.Display.PixelRows));
        }

        public static void lsd_color_bits(Interpreter interpreter)
        {
            interpreter.push_d(new TwlInt(interpreter.MeltaTroLedScoreDisplay.Display.ColorBits));
        }

        public static void lsd_set_line_parameters(Interpreter interpreter)
        {
            // Five arguments; the top of the stack is popped first. d5 becomes SetLineParameters'
            // first byte, and d1 is cast to TextAlignment.
            StdLib.twi_to_int(interpreter);
            TwlData d5 = interpreter.pop();
            StdLib.twi_to_int(interpreter);
            TwlData d4 = interpreter.pop();
            StdLib.twi_to_int(interpreter);
            TwlData d3 = interpreter.pop();
            StdLib.twi_to_bool(interpreter);
            TwlData d2 = interpreter.pop();
            StdLib.twi_to_int(interpreter);
            TwlData d1 = interpreter.pop();

            // The byte casts truncate. For example, 300 becomes 44.
            interpreter.MeltaTroLedScoreDisplay.Display.SetLineParameters((byte)(int)d5.Value, (byte)(int)d4.Value, (byte)(int)d3.Value, d2.IsEqual(TwlBoolean.True), (TextAlignment)(int)d1.Value);

            interpreter.push_d(new TwlNull());
        }

        public static void lsd_clear(Interpreter interpreter)
        {
            StdLib.twi_to_int(interpreter);
            TwlData d1 = interpreter.pop();

            interpreter.MeltaTroLedScoreDisplay.Display.Clear((byte)(int)d1.Value);

            interpreter.push_d(new TwlNull());
        }

        public static void lsd_set_text(Interpreter interpreter)
        {
            StdLib.twi_to_int(interpreter);
            TwlData d3 = interpreter.pop();
            StdLib.twi_to_int(interpreter);
            TwlData d2 = interpreter.pop();
            // The text argument is not converted. Any type is passed through its ToString().
            TwlData d1 = interpreter.pop();

            interpreter.MeltaTroLedScoreDisplay.Display.SetText((byte)(int)d3.Value, (byte)(int)d2.Value, d1.ToString());
            interpreter.push_d(new TwlNull());
        }

        public static void lsd_run_builtin_animation(Interpreter interpreter)
        {
            StdLib.twi_to_int(interpreter);
            TwlData d1 = interpreter.pop();

            interpreter.MeltaTroLedScoreDisplay.Display.RunBuiltinAnimation((int) d1.Value);
            interpreter.push_d(new TwlNull());
        }
    }

	#region math functions
	/// <summary>
	/// Shares its name with System.Math inside this namespace, so the standard functions are
	/// written as System.Math.
	/// </summary>
	class Math
	{
        public static void abs(Interpreter interpreter)
        {
            // TwlInt and TwlDouble are handled directly and keep their type, so abs(-3) returns
            // TwlInt 3.
            TwlData data = interpreter.pop();
            Type type = data.GetType();
            if (type == typeof(TwlInt))
                interpreter.push_d(new TwlInt(System.Math.Abs((int)data.Value)));
            else if (type == typeof(TwlDouble))
                interpreter.push_d(new TwlDouble(System.Math.Abs((double)data.Value)));
            else
            {
                // Any other type is pushed back, converted by the StdLib to_float native and
                // retried. The recursion ends only once that conversion yields a TwlInt or
                // TwlDouble.
                interpreter.push_d(data);
                StdLib.twi_to_float(interpreter);
                abs(interpreter);
            }
        }

		public static void sqrt(Interpreter interpreter)
		{
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();
			interpreter.push_d(new TwlDouble(System.Math.Sqrt ( (double) d1.Value)));
		}

		public static void pow(Interpreter interpreter)
		{
			// The first pop, the top of the stack, is the base; the second is the exponent. With 2
			// on top and 3 below, the result is 8.0.
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();
			StdLib.twi_to_float(interpreter);
			TwlData d2 = interpreter.pop();

			interpreter.push_d(new TwlDouble(System.Math.Pow ( (double) d1.Value, (double) d2.Value)));
		}

		public static void exp(Interpreter interpreter)
		{
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();
			interpreter.push_d(new TwlDouble(System.Math.Exp ( (double) d1.Value)));
		}

		public static void ln(Interpreter interpreter)
		{
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();
			// System.Math.Log is the natural logarithm: 0 gives negative infinity and a negative
			// input gives NaN.
			interpreter.push_d(new TwlDouble(System.Math.Log ( (double) d1.Value)));
		}

		public static void sin(Interpreter interpreter)
		{
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();
			interpreter.push_d(new TwlDouble(System.Math.Sin ( (double) d1.Value)));
		}

		public static void asin(Interpreter interpreter)
		{
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();

			interpreter.push_d(new TwlDouble(System.Math.Asin ( (double) d1.Value)));
		}

		public static void cos(Interpreter interpreter)
		{
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();
			interpreter.push_d(new TwlDouble(System.Math.Cos ( (double) d1.Value)));
		}

		public static void acos(Interpreter interpreter)
		{
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();
			interpreter.push_d(new TwlDouble(System.Math.Acos ( (double) d1.Value)));
		}

		public static void tan(Interpreter interpreter)
		{
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();
			interpreter.push_d(new TwlDouble(System.Math.Tan ( (double) d1.Value)));
		}

		public static void atan(Interpreter interpreter)
		{
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();
			interpreter.push_d(new TwlDouble(System.Math.Atan ( (double) d1.Value)));
		}

		public static void ceiling(Interpreter interpreter)
		{
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();
			// Rounds up and then narrows to TwlInt, so 2.1 gives 3 and -2.1 gives -2.
			interpreter.push_d(new TwlInt((int) System.Math.Ceiling((double) d1.Value)));
		}

		public static void floor(Interpreter interpreter)
		{
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();
			interpreter.push_d(new TwlInt((int) System.Math.Floor((double) d1.Value)));
		}

		public static void round(Interpreter interpreter)
		{
			StdLib.twi_to_float(interpreter);
			TwlData d1 = interpreter.pop();
			// System.Math.Round with no mode rounds halves to even, so 2.5 gives 2 and 3.5 gives
			// 4. The result is a TwlInt.
			interpreter.push_d(new TwlInt((int) System.Math.Round((double) d1.Value)));
		}
	};
#endregion

#region MIDI functions
	/// <summary>
	/// MIDI natives. Each pops its arguments, with the last argument on top, and pushes one result
	/// to keep the stack balanced for _CALL_PROC_EXT.
	/// </summary>
	class Midi
	{
		public static void midi_note_on(Interpreter interpreter)
		{
			// Velocity is on top, then note, then channel.
			TwlData velocity = interpreter.pop();
			TwlData note = interpreter.pop();
			TwlData channel = interpreter.pop();
            interpreter.push_d(new TwlNull());
		}

		public static void midi_note_off(Interpreter interpreter)
		{
			TwlData velocity = interpreter.pop();
            TwlData note = interpreter.pop();
			TwlData channel = interpreter.pop();
			interpreter.push_d(new TwlNull());
		}

		public static void midi_after_touch(Interpreter interpreter)
		{
			TwlData pressure = interpreter.pop();
			TwlData note = interpreter.pop();
			TwlData channel = interpreter.pop();
			interpreter.push_d(new TwlNull());
		}

		public static void midi_control_change(Interpreter interpreter)
		{
			TwlData val = interpreter.pop();
			TwlData controller = interpreter.pop();
			TwlData channel = interpreter.pop();

			interpreter.push_d(new TwlNull());
		}

		public static void midi_program_change(Interpreter interpreter)
		{
			TwlData prog = interpreter.pop();
			TwlData channel = interpreter.pop();
			interpreter.push_d(new TwlNull());
		}

		public static void midi_channel_pressure(Interpreter interpreter)
		{
			TwlData pressure = interpreter.pop();
			TwlData channel = interpreter.pop();
			interpreter.push_d(new TwlNull());
		}

		public static void midi_pitch_wheel(Interpreter interpreter)
		{
			TwlData bend = interpreter.pop();
			TwlData channel = interpreter.pop();

			interpreter.push_d(new TwlNull());
		}

		public static void midi_all_notes_off(Interpreter interpreter)
		{
			TwlData channel = interpreter.pop();
			interpreter.push_d(new TwlNull());
		}

		public static void midi_note_from_string(Interpreter interpreter)
		{
			// Consumes one argument and pushes a TwlInt as its result.
			TwlData notename = interpreter.pop();
			interpreter.push_d(new TwlInt(0));
		}
	}
#endregion

}
