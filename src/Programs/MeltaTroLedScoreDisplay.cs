/*
 * Draws a program's running time and target counts onto an LED score display each time
 * UpdateProgramState is called. The layout depends on the package's rating mode and on the
 * display's row and column counts. Each call reads the elapsed milliseconds, the player count and
 * the per-player hit and miss arrays from the interface object, then writes formatted strings with
 * SetText. The class keeps nothing between calls except its three references. Narrow layouts
 * switch their content by the wall clock, so what appears depends on when the method is called.
 */
using System;

namespace belvezo.Programs
{
    public class MeltaTroLedScoreDisplay
    {
        private ProgramPackage pkg = null;
        private MeltaTroInterface meltatro;

        private LedScoreDisplay _display;

        public MeltaTroLedScoreDisplay(MeltaTroInterface intf, ProgramPackage package, LedScoreDisplay display)
        {
            meltatro = intf;
            pkg = package;
            _display = display;
        }

        public LedScoreDisplay Display { get { return _display; } }


        public void UpdateProgramState()
        {
            // Drawing happens only when a display and a package exist, the display reports a
            // connection and it is set to default drawing; otherwise the call does nothing.
            if (_display != null && pkg != null && _display.IsConnected && _display.UseDefaultDrawing)
            {
                int ms;
                // Time strings show minutes, seconds and tenths: 83456 ms gives 1, 23 and 4,
                // printed as 01:23.4.
                ms = meltatro.ProgramMilliseconds;
                switch (pkg.ProgramRating.RatingMode)
                {
                    // With no rating mode, nothing is written to the display.
                    case RatingMode.None:
                        break;
                    case RatingMode.Time:
                    case RatingMode.Hits:
                        {
                            _display.SetTextAlignment(0, TextAlignment.Center);
                            // With two or more rows, the time goes on row 0 and a line of three
                            // counts goes on row 1.
                            if (_display.TextRows >= 2)
                            {
                                _display.SetText(0, 0, string.Format("{0:d2}:{1:d2}.{2:d1}",ms / 60000, ms % 60000 / 1000, ms % 1000 / 100));
                                _display.SetTextAlignment(1, TextAlignment.Center);

                                // Two players show player one's hits, the target count and player
                                // two's hits; the second slot of TargetsHit is read only in this
                                // case.
                                if (meltatro.NumPlayers == 2)
                                {
                                    _display.SetText(1, 0, string.Format("{0:d3} {1:d3} {2:d3}", meltatro.TargetsHit[0], meltatro.NumTargets, meltatro.TargetsHit[1]));
                                }
                                else
                                {
                                    // One player shows the target count, hits and misses.
                                    _display.SetText(1, 0, string.Format("{0:d3} {1:d3} {2:d3}", meltatro.NumTargets, meltatro.TargetsHit[0], meltatro.TargetsMissed[0]));
                                }
                            }
                            else
                            {
                                // A single row of at least 15 columns fits hits, time and a third
                                // number; 012 01:23.4 045 is exactly 15 characters.
                                if (_display.TextColumns >= 15)
                                {
                                    // The right-hand number is the second player's hits. Otherwise
                                    // it is the misses when there are no targets, and the target
                                    // count in all other cases.
                                    int opponent = 0;
                                    if (meltatro.NumPlayers == 2)
                                    {
                                        opponent = meltatro.TargetsHit[1];
                                    }
                                    else if (meltatro.NumTargets == 0)
                                    {
                                        opponent = meltatro.TargetsMissed[0];
                                    }
                                    else
                                    {
                                        opponent = meltatro.NumTargets;
                                    }

                                    _display.SetText(0, 0, string.Format("{0:d3} {1:d2}:{2:d2}.{3:d1} {4:d3}",
                                        meltatro.TargetsHit[0],
                                        ms / 60000, ms % 60000 / 1000, ms % 1000 / 100, 
                                        opponent));
                                }
                                else
                                {
                                    // Narrow displays alternate: Second / 2 % 2 flips every two
                                    // seconds, so seconds 0–1 show the time and seconds 2–3 show
                                    // the scores.
                                    if (DateTime.Now.Second / 2 % 2 == 0)
                                    {
                                        _display.SetText(0, 0, string.Format("{0:d2}:{1:d2}.{2:d1}", ms / 60000, ms % 60000 / 1000, ms % 1000 / 100));
                                    }
                                    else
                                    {
                                        if (meltatro.NumPlayers == 2)
                                        {
                                            _display.SetText(0, 0, string.Format("{0:d3} - {1:d3}",
                                            meltatro.TargetsHit[0],
                                            meltatro.TargetsHit[1]));
                                        }
                                        else
                                        {
                                            _display.SetText(0, 0, string.Format("{0:d3} - {1:d3}",
                                            meltatro.TargetsHit[0],
                                            meltatro.TargetsMissed[0]));
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // Misses mode uses the same layouts but compares misses between two players,
                    // and it has no 15-column single-row case.
                    case RatingMode.Misses:
                        {
                            _display.SetTextAlignment(0, TextAlignment.Center);
                            if (_display.TextRows >= 2)
                            {
                                _display.SetText(0, 0, string.Format("{0:d2}:{1:d2}.{2:d1}", ms / 60000, ms % 60000 / 1000, ms % 1000 / 100));
                                _display.SetTextAlignment(1, TextAlignment.Center);

                                if (meltatro.NumPlayers == 2)
                                {
                                    _display.SetText(1, 0, string.Format("{0:d3} {1:d3} {2:d3}",
                                        meltatro.TargetsMissed[0],meltatro.NumTargets,meltatro.TargetsMissed[1]
                                        ));
                                }
                                else
                                {
                                    // The single-player line is the same as in the hit-based
                                    // modes.
                                    _display.SetText(1, 0, string.Format("{0:d3} {1:d3} {2:d3}",
                                        meltatro.NumTargets,meltatro.TargetsHit[0],                                        meltatro.TargetsMissed[0]
                                        ));
                                }
                            }
                            else
                            {
                                // Here the narrow display switches every second instead: even
                                // seconds show the time and odd seconds show the scores.
                                if (DateTime.Now.Second % 2 == 0)
                                {
                                    _display.SetText(0, 0, string.Format("{0:d2}:{1:d2}.{2:d1}", ms / 60000, ms % 60000 / 1000, ms % 1000 / 100));
                                }
                                else
                                {
                                    if (meltatro.NumPlayers == 2)
                                    {
                                        _display.SetText(0, 0, string.Format("{0:d3} - {1:d3}",
                                        meltatro.TargetsMissed[0],
                                        meltatro.TargetsMissed[1]));
                                    }
                                    else
                                    {
                                        _display.SetText(0, 0, string.Format("{0:d3} - {1:d3}",
                                        meltatro.TargetsHit[0],
                                        meltatro.TargetsMissed[0]));
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }
    }
}
