/*
 * Editor page where the user names and describes a new program and saves it. The page receives an
 * already configured XTWProgram and keeps its package's name and description in step with the text
 * boxes once the page has loaded. On save, SaveProgramPackage rebuilds the package's file paths,
 * rating texts, score layout and event list from the program's mode and player count.
 * SaveXTWProgram then copies the package's input requirements back onto the program and writes it.
 * The call order matters, because the second step reads flags the first one sets.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using belvezo.Controls;
using belvezo.Localization;
using belvezo.Programs;

namespace belvezo.Pages
{
	/// <summary>
	/// Interaction logic for ProgramEditorProgInfoPage.xaml
	/// </summary>
	public partial class ProgramEditorProgInfoPage : Page
	{
		/// <summary>
		/// Program being finished; also reached through its ProgramPackage, which the save methods
		/// change in place.
		/// </summary>
		XTWProgram program;
		/// <summary>
		/// Stays false until Page_Loaded has filled the text boxes, so the TextChanged handlers
		/// ignore those first, programmatic edits.
		/// </summary>
		bool initialized = false;
		Page sourcePage;

		/// <summary>
		/// Throws ArgumentNullException when prog is null; a null source or a source without a
		/// title gives a localized generic back label.
		/// </summary>
		public ProgramEditorProgInfoPage(Page source, XTWProgram prog)
		{
			sourcePage = source;
			InitializeComponent();
			navigationBar.BackNavigationTitle = 
				(source != null && source.Title != null) ? 
					source.Title :
					LanguageDictionary.Current.GetLocalizedText("Navigation:GoBack");
			if (prog == null) throw new System.ArgumentNullException();
			program = prog;
			// Recomputes the back label whenever the language changes, so a localized fallback
			// follows the current language.
			LanguageDictionary.Current.OnLanguageChanged += 
				delegate 
				{
					navigationBar.BackNavigationTitle = 
						(sourcePage != null && sourcePage.Title != null) ? 
							sourcePage.Title :
							LanguageDictionary.Current.GetLocalizedText("Navigation:GoBack");
				};
		}

		/// <summary>
		/// Replaces every occurrence of each given character with an underscore, e.g. "A/B:C" with
		/// '/' and ':' gives "A_B_C"; other characters are kept.
		/// </summary>
		private string EscapeName(string s, params char[] chars)
		{
			foreach (char c in chars)
			{
				s = s.Replace(c, '_');
			}
			return s;
		}

		private void SaveProgramPackage()
		{
			// Characters that are not allowed in file names, plus '.', become '_', so the name
			// "Set 1.0" yields "Set 1_0.pkg".
			string pkgName = EscapeName(tbName.Text, '.', '\"', '\'', ':', '$', '%', '&', '/', '\\', '*', '?', '<', '>', '|') + ".pkg";
			ProgramPackage pkg = program.ProgramPackage;
			pkg.FileName = Path.Combine(App.AppDataProgramDirectory, pkgName);
			// pkg is the same object as program.ProgramPackage, so this uses the FileName set on
			// the line above; swapping the two lines would use the old path.
			pkg.ProgramFile = Path.Combine(program.ProgramPackage.FileName, "program.xtwp");
			pkg.ProgramType = "XTWP";
			pkg.RequiredWidth = program.RequiredColumns;
			pkg.RequiredHeight = program.RequiredRows;
			pkg.RequiresButtonPressedEvent = true;
			pkg.RequiresButtonReleasedEvent = false;
			pkg.RequiresForceMeasurement = false;
			// A program with a fixed playing time is rated by hits, every other mode by time,
			// matching the rating mode chosen when the program was created.
			if (program.ProgramMode == ProgramMode.ProgramTime)
			{
				pkg.ProgramRating.RatingMode = RatingMode.Hits;
				pkg.RatingDescriptions.Clear();
				pkg.RatingDescriptions.Add("de", "Das Programm wird nach der Anzahl der getroffenen Ziele bewertet.");
				pkg.RatingDescriptions.Add("en", "The program is rated by the number of the targets hit.");
			}
			else
			{
				pkg.ProgramRating.RatingMode = RatingMode.Time;
				pkg.RatingDescriptions.Clear();
				pkg.RatingDescriptions.Add("de", "Das Programm wird nach der verstrichenen Zeit bewertet.");
				pkg.RatingDescriptions.Add("en", "The program is rated by the elapsed time.");
			}
			// Strings and lines are cleared before being added again, so saving more than once
			// does not pile up duplicate entries.
			pkg.ProgramRating.Strings.Clear();
			pkg.ProgramRating.ClearLines();
			pkg.ProgramRating.AddString("strTargets", "de", "Ziele");
			pkg.ProgramRating.AddString("strTargets", "en", "Targets");
			pkg.ProgramRating.AddString("strHits", "de", "Getroffene Ziele");
			pkg.ProgramRating.AddString("strHits", "en", "Targets hit");
			pkg.ProgramRating.AddString("strMisses", "de", "Verfehlte Ziele");
			pkg.ProgramRating.AddString("strMisses", "en", "Targets missed");
			if (program.TwoPlayers)
			{
				pkg.ProgramRating.AddString("strPlayer1", "de", "Spieler 1");
				pkg.ProgramRating.AddString("strPlayer1", "en", "Player 1");
				pkg.ProgramRating.AddString("strPlayer2", "de", "Spieler 2");
				pkg.ProgramRating.AddString("strPlayer2", "en", "Player 2");
				// Names in braces that start with "str" match the string keys added above. Two
				// players get five lines, a single player gets four.
				pkg.ProgramRating.AddLine("{Time}", 72, FontWeights.Bold);
				pkg.ProgramRating.AddLine("{strPlayer1}", 24, FontWeights.Normal);
				pkg.ProgramRating.AddLine("{strTargets}: {Targets}, {strHits}: {Player1.Hits}, {strMisses}: {Player1.Misses}", 24, FontWeights.Normal);
				pkg.ProgramRating.AddLine("{strPlayer2}", 24, FontWeights.Normal);
				pkg.ProgramRating.AddLine("{strTargets}: {Targets}, {strHits}: {Player2.Hits}, {strMisses}: {Player2.Misses}", 24, FontWeights.Normal);
			}
			else
			{
				pkg.ProgramRating.AddLine("{Time}", 72, FontWeights.Bold);
				pkg.ProgramRating.AddLine("{strTargets}: {Targets}", 36, FontWeights.Normal);
				pkg.ProgramRating.AddLine("{strHits}: {Player1.Hits}", 36, FontWeights.Normal);
				pkg.ProgramRating.AddLine("{strMisses}: {Player1.Misses}", 36, FontWeights.Normal);
			}
			// Rebuilt from empty on each save. Each player gets five events; their names take the
			// suffix "1" or "2" only when there are two players.
			pkg.Events.Clear();
			// One player yields Hit, Miss, Timeout, LightOn and ProgramEnd, plus three shared
			// events, for 8 in total. Two players yield Hit1 to ProgramEnd2, plus the shared
			// three, for 13.
			int numberOfPlayers = (program.TwoPlayers) ? 2 : 1;
			MeltaTroProgramEvent ev;
			for (int i = 0; i < numberOfPlayers; i++)
			{
				string indexString = (numberOfPlayers == 2) ? (i+1).ToString() : "";
				string indexStringDE = (numberOfPlayers == 2) ? " (Spieler " + (i+1) + ")" : "";
				string indexStringEN = (numberOfPlayers == 2) ? " (Player " + (i+1) + ")" : "";
				// Hit
				ev = new MeltaTroProgramEvent("Hit" + indexString);
				ev.HumanReadableNames["de"] = "Ziel getroffen" + indexStringDE;
				ev.HumanReadableNames["en"] = "Target hit" + indexStringEN;
				ev.Descriptions["de"] = "Dieses Ereignis tritt auf, " +
					"wenn ein Ziel getroffen wurde.";
				ev.Descriptions["en"] = "This event occures " +
					"when a target was hit.";
				pkg.Events.Add(ev.Name, ev);
				// Miss
				ev = new MeltaTroProgramEvent("Miss" + indexString);
				ev.HumanReadableNames["de"] = "Ziel verfehlt" + indexStringDE;
				ev.HumanReadableNames["en"] = "Target missed" + indexStringEN;
				ev.Descriptions["de"] = "Dieses Ereignis tritt auf, " +
					"wenn ein Ziel verfehlt wurde.";
				ev.Descriptions["en"] = "This event occures " +
					"when a target was missed.";
				pkg.Events.Add(ev.Name, ev);
				// Timeout
				ev = new MeltaTroProgramEvent("Timeout" + indexString);
				ev.HumanReadableNames["de"] = "Timeout" + indexStringDE;
				ev.HumanReadableNames["en"] = "Timeout" + indexStringEN;
				ev.Descriptions["de"] = "Dieses Ereignis tritt auf, " +
					"wenn ein Timeout eingetreten ist.";
				ev.Descriptions["en"] = "This event occures " +
					"on a timeout.";
				pkg.Events.Add(ev.Name, ev);
				// LightOn
				ev = new MeltaTroProgramEvent("LightOn" + indexString);
				ev.HumanReadableNames["de"] = "Ein Licht leuchtet auf" + indexStringDE;
				ev.HumanReadableNames["en"] = "A light turnes on" + indexStringEN;
				ev.Descriptions["de"] = "Dieses Ereignis tritt auf, " +
					"wenn ein Licht aufleuchtet.";
				ev.Descriptions["en"] = "This event occures " +
					"when a light turnes on.";
				pkg.Events.Add(ev.Name, ev);
				ev = new MeltaTroProgramEvent("ProgramEnd" + indexString);
				ev.HumanReadableNames["de"] = "Programmende" + indexStringDE;
				ev.HumanReadableNames["en"] = "Program end" + indexStringEN;
				ev.Descriptions["de"] = "Dieses Ereignis tritt beim Programmende ein " +
					"mal auf.";
				ev.Descriptions["en"] = "This event occures " +
					"at the end of the program.";
				pkg.Events.Add(ev.Name, ev);
			}
			// Program Start
			ev = new MeltaTroProgramEvent("ProgramStart");
			ev.HumanReadableNames["de"] = "Programmstart";
			ev.HumanReadableNames["en"] = "Program start";
			ev.Descriptions["de"] = "Dieses Ereignis tritt beim Programmstart ein " +
				"mal auf.";
			ev.Descriptions["en"] = "This event occures " +
				"on program start.";
			pkg.Events.Add(ev.Name, ev);
			ev = new MeltaTroProgramEvent("ProgramAbort");
			ev.HumanReadableNames["de"] = "Programmabbruch";
			ev.HumanReadableNames["en"] = "Program abort";
			ev.Descriptions["de"] = "Dieses Ereignis tritt auf, wenn das Programm " +
				"abgebrochen wird.";
			ev.Descriptions["en"] = "This event occures " +
				"when the program is aborted.";
			pkg.Events.Add(ev.Name, ev);
			ev = new MeltaTroProgramEvent("BackgroundSound");
			ev.HumanReadableNames["de"] = "Hintergrundgeräusch";
			ev.HumanReadableNames["en"] = "Background sound";
			ev.Descriptions["de"] = "Dieses Ereignis tritt beim Start des " +
				"Programms auf. Es startet den Hintergrundsound.";
			ev.Descriptions["en"] = "This event occures " +
				"on program start. It starts the background sounds";
			pkg.Events.Add(ev.Name, ev);
			// Writes the package only after every field above is set.
			pkg.Save(program);
		}

		/// <summary>
		/// Must run after SaveProgramPackage, because the three requirement flags are read from the
		/// package that method fills in.
		/// </summary>
		private void SaveXTWProgram()
		{
			program.RequiresButtonPressedEvent = 
				program.ProgramPackage.RequiresButtonPressedEvent;
			program.RequiresButtonReleasedEvent = 
				program.ProgramPackage.RequiresButtonReleasedEvent;
			program.RequiresForceMeasurement = 
				program.ProgramPackage.RequiresForceMeasurement;
			program.AbortAfterTimeout = false;
			program.SwitchDelay = 0;
			program.RandomSwitchDelay = 0;
			program.Save();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			tbName.Text = program.ProgramPackage.DefaultName;
			tbDescription.Text = program.ProgramPackage.DefaultDescription;
			// Save stays disabled while the name is empty or only whitespace, so an empty name is
			// never used for a package file name.
			btnSave.IsEnabled = tbName.Text.Trim().Length > 0;
			initialized = true;
		}

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			// Package first, then program; see SaveXTWProgram for why this order is needed.
			SaveProgramPackage();
			SaveXTWProgram();
			MainWindow.Instance.ShowQuickMessage(
				LanguageDictionary.Current["Message:GameSavedSuccessfully"],
				MainWindow.QuickMessageIcon.Good, 2000);
			MainWindow.Instance.GoHome();
		}

		private void tbName_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!initialized) return;
			// The trimmed name is stored only under the current language code; entries for other
			// languages stay as they were.
			program.ProgramPackage.Names[LanguageDictionary.Current.CurrentLanguageCode] = tbName.Text.Trim();
			btnSave.IsEnabled = tbName.Text.Trim().Length > 0;
		}

		private void tbDescription_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!initialized) return;
			program.ProgramPackage.Descriptions[LanguageDictionary.Current.CurrentLanguageCode] = tbDescription.Text.Trim();
		}

		private void navigationBar_BackButtonClicked(object sender, EventArgs e)
		{
			NavigationService.GoBack();
		}

	}
}
