/*
 * Maps a program's own coordinates onto the MeltaTro light area and tracks the state of a running
 * program for the simulator page. Coordinates are shifted by margins that come from the playing
 * field's alignment, so programs draw as if the field starts at (0, 0). ProgramStart resets the
 * clock and starts a periodic program timer whose ticks call UpdateProgramState, which always runs
 * the page's update on the page's dispatcher thread. ProgramHit and ProgramMiss add to per-player
 * counters and refresh the page. Timers made by CreateTimer forward their ticks to the page, and
 * ResetProgramState stops and disposes every timer and zeroes all state.
 */
using belvezo.Util;
using Multimedia;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace belvezo.Programs
{
  public class MeltaTroInterface
  {
    private delegate void UpdateProgramStateDelegate();
    private delegate void SimpleDelegate();

    private belvezo.Pages.ProgramSimulatorPage simPage = null;
    private belvezo.Controls.MeltaTroArea meltatro = null;

    /// <summary>
    /// Period in milliseconds of the program timer, and how long FlashLeds keeps the lights on.
    /// </summary>
    private const int TIME_SLICE = 100;

    /// <summary>
    /// Stopwatch ticks converted to milliseconds as timestamp * 1000 / frequency; for example, a
    /// frequency of 10,000,000 and a timestamp of 25,000,000 give 2500 ms.
    /// </summary>
    private long start_time = 1000L * System.Diagnostics.Stopwatch.GetTimestamp() / System.Diagnostics.Stopwatch.Frequency;
    
    private Multimedia.Timer programTimer = null;

    private int _numTargets = 0;
    private int _numPlayers = 0;
    /// <summary>
    /// Last program time that was read; it stays at this value once ProgramRunning turns false.
    /// </summary>
    private double _programMilliseconds = 0;
    private int lastTimerId = -1;
    private List<Multimedia.Timer> timerList = new List<Multimedia.Timer>();

    /// <summary>
    /// Set while a user timer callback runs, so t_Tick can drop ticks that overlap it.
    /// </summary>
    private bool timerBusy = false;

    public MeltaTroInterface(belvezo.Pages.ProgramSimulatorPage page)
    {
      meltatro = page.meltatroArea;
      simPage = page;

      // With a package, size and margins come from its playing field; without one, the field is
      // the whole area and every margin stays 0.
      if (page.ProgramPackage != null)
      {
        SetMargin(page.ProgramPackage.PlayingField);
      }
      else
      {
        Width = meltatro.AreaWidth;
        Height = meltatro.AreaHeight;
      }
    }

    public int MarginLeft { get; set; }

    public int MarginTop { get; set; }

    public int MarginRight { get; set; }

    public int MarginBottom { get; set; }

    public int Width { get; private set; }

    public int Height { get; private set; }

    public int CurrentMilliseconds
    {
      get
      {
        // Milliseconds since start_time, which ResetStartTime sets when a program starts.
        return (int)(1000L * System.Diagnostics.Stopwatch.GetTimestamp() / System.Diagnostics.Stopwatch.Frequency - start_time);
      }
    }

    public int ProgramMilliseconds
    {
      get
      {
        // Only a running program refreshes the cached value, so after ProgramEnd the last reading
        // is kept: a value read at 12,345 ms keeps being returned until ResetProgramState sets it
        // to 0.
        if (ProgramRunning)
        {
          _programMilliseconds = CurrentMilliseconds;
        }

        return (int)_programMilliseconds;
      }
    }

    public int NumTargets
    {
      get
      {
        return _numTargets;
      }
    }

    public int NumPlayers
    {
      get
      {
        return _numPlayers;
      }
    }

    /// <summary>
    /// Two slots, one per player, indexed by player % 2 in ProgramHit and ProgramMiss; the getters
    /// return the arrays themselves.
    /// </summary>
    private int[] _targetsHit = new int[2] {0, 0};
    public int[] TargetsHit
    {
      get
      {
        return _targetsHit;
      }
    }

    private int[] _targetsMissed = new int[2] { 0, 0 };
    public int[] TargetsMissed
    {
      get
      {
        return _targetsMissed;
      }
    }

    public bool ProgramRunning { get; private set; } = false;

    public bool ProgramActive { get; set; } = false;

    /// <summary>
    /// Width and Height become the field size, and the side away from the alignment gets all the
    /// spare space of the area. With Center, an odd spare width gives the extra pixel to the right:
    /// an area 25 wide with a field 10 wide gives MarginLeft 7 and MarginRight 8. For any other
    /// alignment value the margins keep their old values.
    /// </summary>
    public void SetMargin(PlayingField playingField)
    {
      Width = playingField.Width.AbsoluteValue;
      Height = playingField.Height.AbsoluteValue;

      switch (playingField.Alignment)
      {
        case PlayingFieldAlignment.Left:
          MarginLeft = 0;
          MarginTop = 0;
          MarginRight = meltatro.AreaWidth - playingField.Width.AbsoluteValue;
          MarginBottom = 0;
          break;
        case PlayingFieldAlignment.Top:
          MarginLeft = 0;
          MarginTop = 0;
          MarginRight = 0;
          MarginBottom = meltatro.AreaHeight - playingField.Height.AbsoluteValue;
          break;
        case PlayingFieldAlignment.Right:
          MarginLeft = meltatro.AreaWidth - playingField.Width.AbsoluteValue;
          MarginTop = 0;
          MarginRight = 0;
          MarginBottom = 0;
          break;
        case PlayingFieldAlignment.Bottom:
          MarginLeft = 0;
          MarginTop = meltatro.AreaHeight - playingField.Height.AbsoluteValue;
          MarginRight = 0;
          MarginBottom = 0;
          break;
        case PlayingFieldAlignment.Center:
          int horiMargin = (meltatro.AreaWidth - playingField.Width.AbsoluteValue) / 2;
          int vertMargin = (meltatro.AreaHeight - playingField.Height.AbsoluteValue) / 2;
          MarginLeft = horiMargin;
          MarginTop = vertMargin;
          MarginRight = meltatro.AreaWidth - playingField.Width.AbsoluteValue - horiMargin;
          MarginBottom= meltatro.AreaHeight - playingField.Height.AbsoluteValue - vertMargin;
          break;
      }
    }

    private void ResetStartTime()
    {
      start_time = 1000L * System.Diagnostics.Stopwatch.GetTimestamp() / System.Diagnostics.Stopwatch.Frequency;
    }

    /// <summary>
    /// Off the page's thread, the method queues itself on that dispatcher and returns at once, so
    /// the page update runs later on its own thread.
    /// </summary>
    public void UpdateProgramState()
    {
      if (!simPage.Dispatcher.CheckAccess())
      {
        simPage.Dispatcher.BeginInvoke(new UpdateProgramStateDelegate(UpdateProgramState));
        return;
      }

      simPage?.UpdateProgramState();
    }

    /// <summary>
    /// Only the left and top margins are added; right and bottom margins play no part in drawing.
    /// </summary>
    public void LightOn(int x, int y, Color color)
    {
      meltatro.LightOn(x + MarginLeft, y + MarginTop, color);
    }

    public void LightOff(int x, int y)
    {
      meltatro.LightOff(x + MarginLeft, y + MarginTop);
    }

    public void Clear()
    {
      meltatro.Clear();
    }

    public void Clear(Color color)
    {
      meltatro.Clear(color);
    }

    /// <summary>
    /// The playing field is split into left and right halves, player 0 on the left. Only lit cells
    /// are switched off.
    /// </summary>
    public void Clear_p(int player)
    {
      // Player 2 maps to 0 and player 3 to 1. Each half is Width / 2 columns wide, so with Width
      // 11 the halves cover columns 0–4 and 5–9.
      player %= 2;
      for (int y = 0; y < Height; y++)
      {
        for (int x = player * (Width / 2); x < (player * (Width / 2)) + (Width / 2); x++)
        {
          if (GetColorAt(x, y) != MeltaTroColors.Black)
          {
            LightOff(x, y);
          }
        }
      }
    }

    public Color GetColorAt(int x, int y)
    {
      return meltatro.GetColorAt(x + MarginLeft, y + MarginTop);
    }

    /// <summary>
    /// The new timer is periodic, with its period in milliseconds, and is not started. Adding it to
    /// timerList lets ProgramAbort and ResetProgramState stop it. All timers share t_Tick, so the
    /// page tells them apart by the sender.
    /// </summary>
    public Multimedia.Timer CreateTimer(int interval)
    {
      lastTimerId++;
      Multimedia.Timer timer = new Multimedia.Timer();
      timer.Mode = Multimedia.TimerMode.Periodic;
      timer.Period = interval;
      timer.Tick += t_Tick;
      timerList.Add(timer);
      return timer;
    }
    
    private void t_Tick(Object sender, EventArgs e)
    {
      // A tick that arrives while an earlier callback is still running is dropped, not queued. Any
      // exception from the page is discarded, which makes sure timerBusy is cleared again.
      if (timerBusy == true)
        return;
      timerBusy = true;
      try
      {
        simPage.PerformTimerFunction((Multimedia.Timer)sender);
      }
      catch { }
      timerBusy = false;
    }

    public void StartTimer(Multimedia.Timer t)
    {
      t.Start();
    }

    /// <summary>
    /// Any exception thrown by Stop is ignored.
    /// </summary>
    public void StopTimer(Multimedia.Timer t)
    {
      try
      {
        t.Stop();
      }
      catch { }
    }

    public void DestroyTimer(Multimedia.Timer t)
    {
      t.Stop();
      t.Dispose();
    }

    /// <summary>
    /// Ignored while a program is already running. The clock is reset before ProgramRunning is set,
    /// so the first ProgramMilliseconds reading is near 0. The program timer is created later
    /// through the application dispatcher, so programTimer can still be null for a short time after
    /// this returns. Once started, it refreshes the page every TIME_SLICE ms, which is ten times a
    /// second.
    /// </summary>
    public void ProgramStart(int targets, int players)
    {
      if (ProgramRunning == false)
      {
        _numTargets = targets;
        _numPlayers = players;

        ResetStartTime();

        ProgramRunning = true;
        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
          programTimer = new Multimedia.Timer();
          programTimer.Period = TIME_SLICE;
          programTimer.Tick += programTimer_Tick;
          programTimer.Start();
        }));
      }
    }

    /// <summary>
    /// The null check covers a tick that arrives after ResetProgramState has cleared the timer;
    /// the field is read once, as ResetProgramState may clear it at any moment.
    /// </summary>
    private void programTimer_Tick(object sender, EventArgs e)
    {
      var timer = programTimer;
      if (timer == null)
        return;
      lock (timer)
      {
        UpdateProgramState();
      }
    }

    /// <summary>
    /// Sends one last update while ProgramRunning is still true, then clears the flag. The program
    /// timer keeps ticking after this until ResetProgramState, but from then on the time it shows
    /// stays frozen.
    /// </summary>
    public void ProgramEnd(int player)
    {
      if (player < 0 || player > 1)
        player = 0;
      if (ProgramRunning)
      {
        UpdateProgramState();
        ProgramRunning = false;
      }
      Application.Current.Dispatcher.BeginInvoke(new SimpleDelegate(() =>
        {
        }), DispatcherPriority.SystemIdle, null);
    }

    /// <summary>
    /// Stops every user timer and empties the list without disposing the timers. The program timer
    /// is left running.
    /// </summary>
    public void ProgramAbort()
    {
      foreach (Multimedia.Timer t in timerList)
      {
        this.StopTimer(t);
      }
      this.timerList.Clear();

      if (ProgramRunning)
      {
        UpdateProgramState();
        ProgramRunning = false;
      }
      Application.Current.Dispatcher.BeginInvoke(new Action(() =>
      {
      }));
    }

    /// <summary>
    /// Counted only while a program runs; as in ProgramMiss, the player index is reduced mod 2.
    /// </summary>
    public void ProgramHit(int player, int x, int y)
    {
      if (ProgramRunning)
      {
        player %= 2;
        TargetsHit[player]++;
        UpdateProgramState();
      }
    }

    public void ProgramMiss(int player, int x, int y)
    {
      if (ProgramRunning)
      {
        player %= 2;
        TargetsMissed[player]++;
        UpdateProgramState();
      }
    }

    /// <summary>
    /// Returns the object to its state right after construction, including ProgramActive, which no
    /// other method here clears.
    /// </summary>
    public void ResetProgramState()
    {
        if (programTimer != null)
        {
          programTimer.Stop();
          programTimer.Dispose();
          programTimer = null;
        }
        foreach (Multimedia.Timer t in timerList)
        {
          this.StopTimer(t);
          t.Dispose();
        }
        timerList.Clear();
        _numTargets = 0;
        _numPlayers = 0;
        TargetsHit[0] = 0;
        TargetsHit[1] = 0;
        TargetsMissed[0] = 0;
        TargetsMissed[1] = 0;
        ProgramRunning = false;
        ProgramActive = false;

      _programMilliseconds = 0;
    }

    public void ProcessMessages()
    {
      // nothing to do here
    }

    /// <summary>
    /// Blocks the calling thread for the whole wait.
    /// </summary>
    public void WaitMilliseconds(int ms)
    {
      this.ProcessMessages();
      Thread.Sleep(ms);
    }

    /// <summary>
    /// Lights stay on for TIME_SLICE ms, and then the whole area is cleared.
    /// </summary>
    public void FlashLeds(Color c)
    {
      this.LightOn(-1, -1, c);
      this.ProcessMessages();
      Thread.Sleep(TIME_SLICE);
      this.Clear();
    }

    /// <summary>
    /// Runs three cycles of 100 ms on and 250 ms off, so it blocks the caller for about 1.05 s.
    /// Clear wipes the whole area and not just that player's half. A player value other than 0 or 1
    /// falls back to the single flash.
    /// </summary>
    public void FlashLeds(Color c, int player)
    {
      if (player == 0 || player == 1)
      {
        // flash slowly
        for (int i = 0; i < 3; i++)
        {
          for (int y = 0; y < this.Height; y++)
          {
            for (int x = 0; x < this.Width / 2; x++)
            {
              this.LightOn(x + player * (Width / 2), y, c);
            }
          }
          this.ProcessMessages();
          Thread.Sleep(TIME_SLICE);
          this.Clear();
          this.ProcessMessages();
          Thread.Sleep(250);
        }
      }
      else
        this.FlashLeds(c);
    }

    /// <summary>
    /// The font code receives this interface, so glyphs are placed in field coordinates.
    /// </summary>
    public void PrintChar(char ch, int column, int row, int font_size, Color color)
    {
      MeltaTroFont.PrintChar(this, ch, column, row, font_size, color);
    }

    public void PrintString(String str, int column, int row, int font_size, int letter_spacing, Color color)
    {
      MeltaTroFont.PrintString(this, str, column, row, font_size, letter_spacing, color);
    }

    /// <summary>
    /// Does nothing when there is no package or no sound scape. PostEvent plays an event once,
    /// BeginEvent can loop it, and EndEvent stops it.
    /// </summary>
    public void PostEvent(ProgramPackage pkg, string eventName)
    {
      if (pkg != null && pkg.SoundScape != null)
        pkg.SoundScape.Start(eventName, false);
    }

    public void BeginEvent(ProgramPackage pkg, string eventName, bool loop)
    {
      if (pkg != null && pkg.SoundScape != null)
        pkg.SoundScape.Start(eventName, loop);
    }

    public void EndEvent(ProgramPackage pkg, string eventName)
    {
      if (pkg != null && pkg.SoundScape != null)
        pkg.SoundScape.Stop(eventName);
    }
  }
}
