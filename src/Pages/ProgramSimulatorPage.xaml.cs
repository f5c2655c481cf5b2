/*
 * Runs a loaded program package on an on-screen grid and shows its elapsed time and hit and miss
 * counts. LoadProgram rewrites ProgramType to the single lowercase letter "t", "x" or "n". Every
 * later dispatch switches on that letter, so presses, releases and timer ticks reach either the
 * script interpreter ("t") or the program object ("x"). Page_Loaded and btnRestart_Click load the
 * program. Page_Unloaded, a restart, or an exception in a timer event unloads it. Each input and
 * timer handler ends with meltatro.ProcessMessages, even when the event went to no program.
 */
using Multimedia;
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using belvezo.Controls;
using belvezo.Programs;
using belvezo.twl;

namespace belvezo.Pages;

public partial class ProgramSimulatorPage : Page
{
    /// <summary>
    /// Created once in the constructor with this page and shared with the rating, LED score
    /// display, interpreter and program objects built later; interpreter is set only for type "t"
    /// and xtwpProgram only for type "x".
    /// </summary>
    private MeltaTroInterface meltatro;
    private Interpreter interpreter;
    private XTWProgram xtwpProgram;

    /// <summary>
    /// Ten status text blocks, created in the constructor and added to spStatus in index order.
    /// </summary>
    public TextBlock[] Lines { get; private set; }
    public ProgramPackage ProgramPackage { get; private set; }
    /// <summary>
    /// Builds the page-side objects only; the program itself is not started until Page_Loaded calls
    /// LoadProgram.
    /// </summary>
    public ProgramSimulatorPage(string programDir)
    {
        InitializeComponent();
        lbHitsValue.Content = "";
        lbMissesValue.Content = "";

        Lines = new TextBlock[10];
        for (int i = 0; i < 10; i++)
        {
            TextBlock tb = new TextBlock();
            spStatus.Children.Add(tb);
            Lines[i] = tb;
        }

        meltatro = new MeltaTroInterface(this);
        var meltatroProgramRating = new MeltaTroProgramRating(meltatro, this);

        ProgramPackage = new ProgramPackage(programDir, meltatroProgramRating);
    }

   

    /// <summary>
    /// x and y are the grid column and row. The clicked cell is highlighted whether or not it lies
    /// inside the playing field, and the program receives field-relative coordinates: with
    /// MarginLeft 2, column 5 gives fieldX 3.
    /// </summary>
    private void meltatroButtonPressed(int x, int y)
    {
        try
        {
            meltatroArea.SetPressed(x, y, true);
            // The 250 ms delay runs on a pool thread so the UI stays responsive, and the
            // un-highlight is marshalled back through Dispatcher.Invoke because it touches a
            // control.
            _ = Task.Run(() =>
            {
                Thread.Sleep(250);
                Dispatcher.Invoke(() =>
                {
                    meltatroArea.SetPressed(x, y, false);
                });
            });
            int fieldX = x - meltatro.MarginLeft;
            int fieldY = y - meltatro.MarginTop;
            // Clicks in the margin around the playing field reach no program.
            if (fieldX >= 0 && fieldX < meltatro.Width && fieldY >= 0 && fieldY < meltatro.Height)
            {
                switch (ProgramPackage.ProgramType)
                {
                    case "t":
                        // A script that does not define button_pressed simply ignores presses.
                        if (interpreter.FunctionExists("button_pressed"))
                        {
                            interpreter.Eval("button_pressed", new TwlData[] { new TwlInt(fieldX), new TwlInt(fieldY) });
                        }
                        break;
                    case "x":
                        xtwpProgram?.ButtonPressed(fieldX, fieldY);
                        break;
                }
            }
            meltatro.ProcessMessages();
        }
        catch (Exception ex)
        {
            App.ShowExceptionTrace("_canInterface_ButtonPressed", ex);
        }
    }
    /// <summary>
    /// Press and release are mapped on their own, so a mouse released over another cell reports
    /// that cell, or nothing if it lies outside the field. Releases are not highlighted.
    /// </summary>
    private void meltatroButtonReleased(int x, int y)
    {
        try
        {
            int fieldX = x - meltatro.MarginLeft;
            int fieldY = y - meltatro.MarginTop;
            if (fieldX >= 0 && fieldX < meltatro.Width && fieldY >= 0 && fieldY < meltatro.Height)
            {
                switch (ProgramPackage.ProgramType)
                {
                    case "t":
                        if (interpreter.FunctionExists("button_released"))
                        {
                            interpreter.Eval("button_released", new TwlData[] { new TwlInt(fieldX), new TwlInt(fieldY) });
                        }
                        break;
                    case "x":
                        xtwpProgram?.ButtonReleased(fieldX, fieldY);
                        break;
                }
            }
           meltatro.ProcessMessages();
        }
        catch (Exception ex)
        {
            App.ShowExceptionTrace("_canInterface_ButtonReleased", ex);
        }
    }

    /// <summary>
    /// Gives Dispatcher.Invoke a concrete delegate type for re-entering PerformTimerFunction with
    /// the timer as its argument.
    /// </summary>
    private delegate void PerformTimerFunctionDelegate(Multimedia.Timer t);
    public void PerformTimerFunction(Multimedia.Timer t)
    {
        // Timer callbacks may arrive on another thread; the call is re-run synchronously on the UI
        // thread and the original call returns, so the body below only runs there.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(new PerformTimerFunctionDelegate(PerformTimerFunction), [t]);
            return;
        }
        try
        {
            switch (ProgramPackage.ProgramType)
            {
                case "t":
                    if (interpreter.FunctionExists("timer_event"))
                    {
                        // The timer object itself is handed to the script, wrapped as a TwlObject.
                        interpreter.Eval("timer_event", new TwlData[] { new TwlObject(t) });
                    }
                    break;
                case "x":
                    xtwpProgram?.TimerEvent(t);
                    break;
            }
            meltatro.ProcessMessages();
        }
        catch (Exception ex)
        {
            // Unlike the button handlers, a failing timer event also unloads the program.
            App.ShowExceptionTrace("PerformTimerFunction", ex);

            UnloadProgram();
        }
    }

    /// <summary>
    /// Throws NoPackageLoaded when no package exists; that exception is not caught here. Load
    /// errors inside the switch are shown by the local catch, and ProcessMessages still runs
    /// afterwards.
    /// </summary>
    private void LoadProgram()
    {
        if (ProgramPackage != null)
        {
            meltatro.ResetProgramState();
            meltatroArea.AreaWidth = Properties.Settings.Default.DefaultMeltaTroWidth;
            meltatroArea.AreaHeight = Properties.Settings.Default.DefaultMeltaTroHeight;
            meltatro.SetMargin(ProgramPackage.PlayingField);
            try
            {
                // Types match case-insensitively in long or short form and are then replaced by
                // the short lowercase letter. For example "TWL" becomes "t", so a restart sees
                // "t", which ToUpper turns into "T", and it still matches.
                switch (ProgramPackage.ProgramType.ToUpper())
                {
                    case "TWL":
                    case "T":
                        VirtualLedScoreDisplay virtualLedScoreDisplay = new VirtualLedScoreDisplay();
                        MeltaTroLedScoreDisplay meltatroLedScoreDisplay = new MeltaTroLedScoreDisplay(meltatro, ProgramPackage, virtualLedScoreDisplay);
                        interpreter = new Interpreter(ProgramPackage, meltatro, meltatroLedScoreDisplay);

                        ProgramPackage.ProgramType = "t";
                        break;
                    case "XTWP":
                    case "X":
                        xtwpProgram = new XTWProgram(meltatro, ProgramPackage);
                        xtwpProgram.Start();

                        ProgramPackage.ProgramType = "x";
                        break;
                    // The type is set to "n" before throwing, so later dispatches match neither
                    // case and do nothing.
                    default:
                        string unknownType = ProgramPackage.ProgramType;
                        ProgramPackage.ProgramType = "n";
                        throw new Exception("Unbekannter Programmtyp: " + unknownType);
                }
            }
            catch (Exception ex)
            {
                App.ShowExceptionTrace("Controller.LoadProgramFromPackage()", ex);
            }

            meltatro.ProcessMessages();
        }
        else
        {
            throw new Exception("NoPackageLoaded");
        }
    }

    /// <summary>
    /// Aborts first, then releases the type-specific object, then unloads the package. The
    /// playing-field margin is reset and the grid cleared in every case.
    /// </summary>
    public void UnloadProgram()
    {
        // Programm ggf. entladen, Spielfeldgröße zurücksetzen
        if (ProgramPackage != null)
        {
            meltatro.ProgramAbort();

            switch (ProgramPackage.ProgramType)
            {
                case "t":
                    interpreter.UnloadProgram();
                    break;
                case "x":
                    xtwpProgram = null;
                    break;
            }

            ProgramPackage.Unload();

        }
        // The reset field is centered, with relative size 100 of the default width and height from
        // the settings.
        meltatro.SetMargin(new PlayingField(
                    ProgramPackage,
                    true,
                    PlayingFieldAlignment.Center,
                    new RelativePlayingFieldSize(100, Properties.Settings.Default.DefaultMeltaTroWidth),
                    new RelativePlayingFieldSize(100, Properties.Settings.Default.DefaultMeltaTroHeight))
                   );
        meltatro.Clear();
    }

    /// <summary>
    /// Formats the time as mm:ss.t: 125430 ms gives 2 minutes, 5430 ms left, 5 seconds, 430 ms,
    /// giving tenth 4, so "02:05.4".
    /// </summary>
    public void UpdateProgramState()
    {
        int milliseconds = meltatro.ProgramMilliseconds;
        lbTime.Content = $"{milliseconds / 60000:d2}:{(milliseconds % 60000) / 1000:d2}.{(milliseconds % 1000) / 100:d1}";
        // Only with exactly two players are both counters shown; otherwise only player 0's counts
        // appear.
        if (meltatro.NumPlayers == 2)
        {
            lbHitsValue.Content = $"Sp.1: {meltatro.TargetsHit[0]}, Sp.2: {meltatro.TargetsHit[1]}";
            lbMissesValue.Content = $"Sp.1: {meltatro.TargetsMissed[0]}, Sp.2: {meltatro.TargetsMissed[1]}";
        }
        else
        {
            lbHitsValue.Content = meltatro.TargetsHit[0];
            lbMissesValue.Content = meltatro.TargetsMissed[0];
        }
        ProgramPackage.ProgramRating.UpdateProgramState();
        if (ProgramPackage.ProgramType == "t")
            interpreter?.MeltaTroLedScoreDisplay.UpdateProgramState();
    }

    #region Event handling
    private void NavigationBar_BackButtonClicked(object sender, EventArgs e)
    {
        NavigationService.GoBack();
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        LoadProgram();
    }

    /// <summary>
    /// Unloads first and then resets the program state of meltatro.
    /// </summary>
    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        UnloadProgram();
        meltatro.ResetProgramState();
    }

    /// <summary>
    /// Column is passed as x and Row as y.
    /// </summary>
    private void meltatroArea_AreaMouseDown(object sender, MeltaTroArea.Position e)
    {
        meltatroButtonPressed(e.Column, e.Row);
    }

    private void meltatroArea_AreaMouseUp(object sender, MeltaTroArea.Position e)
    {
        meltatroButtonReleased(e.Column, e.Row);
    }

    #endregion

    /// <summary>
    /// Unload followed by load restarts the same package; this works because the stored type letter
    /// still matches in LoadProgram.
    /// </summary>
    private void btnRestart_Click(object sender, RoutedEventArgs e)
    {
        UnloadProgram();
        LoadProgram();
    }
}
