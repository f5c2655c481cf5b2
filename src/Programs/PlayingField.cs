/*
 * Holds a program's playing-field dimensions and keeps them between a minimum the package requires
 * and a maximum taken from application settings. Sizes are objects that expose an absolute value;
 * the relative kind stores a percentage of a maximum and converts on each read and write. The
 * field clamps sizes when it is built and in SetSize, but the Width and Height setters reject
 * out-of-range values instead.
 */
using System;

namespace belvezo.Programs
{
    public abstract class PlayingFieldSize
    {
        protected PlayingFieldSize()
        {
        }

        public int Value { get; set; }

        public abstract int AbsoluteValue
        {
            get;
            set;
        }
    }

    public class RelativePlayingFieldSize : PlayingFieldSize
    {
        public RelativePlayingFieldSize(int v, int max)
        {
            Value = v;
            MaxSize = max;
        }

        public int MaxSize
        {
            get;
            set;
        }

        /// <summary>
        /// Value is a percent of MaxSize: 50% of 640 reads as 320, and writing 321 stores
        /// round(50.16) = 50.
        /// </summary>
        public override int AbsoluteValue
        {
            get
            {
                return (int)Math.Round(Value * MaxSize / 100.0);
            }
            set
            {
                Value = (int)Math.Round(value * 100.0 / MaxSize);
            }
        }

        public override string ToString()
        {
            return String.Format("{0}%", Value);
        }
    }


    public class PlayingField
    {
        ProgramPackage programPackage = null;

        PlayingFieldSize _w;
        PlayingFieldSize _h;

        private PlayingField()
        {
        }


        /// <summary>
        /// Bounds are clamped here even when CanResize is false, so the size objects passed in may
        /// be changed.
        /// </summary>
        public PlayingField(ProgramPackage package, bool canResize, PlayingFieldAlignment  align , PlayingFieldSize w, PlayingFieldSize h)
        {

            programPackage = package;
            CanResize = canResize;
            Alignment = align;
            _w = w;
            _h = h;

            CheckBounds();
        }
        public bool CanResize { get; private set; }
        public PlayingFieldAlignment Alignment { get; set; }

        public int MinWidth
        {
            // Without a package, the minimum falls back to 1.
            get { if (programPackage != null) return programPackage.RequiredWidth; return 1; }
        }

        public int MinHeight
        {
            get { if (programPackage != null) return programPackage.RequiredHeight; return 1; }
        }

        public int MaxWidth
        {
            get { return Properties.Settings.Default.DefaultMeltaTroWidth; }
        }

        public int MaxHeight
        {
            get { return Properties.Settings.Default.DefaultMeltaTroHeight; }
        }

        public PlayingFieldSize Width
        {
            get { return _w; }
            set
            {
                // The assignment is silently ignored when resizing is off or when the new absolute
                // value lies outside the min–max range.
                if(CanResize) 
                    if(value.AbsoluteValue >= MinWidth && value.AbsoluteValue <= MaxWidth)
                        _w = value;
            }
        }

        public PlayingFieldSize Height
        {
            get { return _h; }
            set
            {
                if (CanResize)
                    if (value.AbsoluteValue >= MinHeight && value.AbsoluteValue <= MaxHeight)
                        _h = value;
            }
        }

        public void  SetSize(PlayingFieldAlignment align, PlayingFieldSize w, PlayingFieldSize h)
        {
            // When resizing is off, the whole call is ignored, including the alignment.
            if (CanResize)
            {
                Alignment = align;
                _w = w;
                _h = h;

                CheckBounds();
            }
        }

        /// <summary>
        /// Clamping writes through each size's AbsoluteValue setter. The maximum checks run last,
        /// so if a minimum exceeds its maximum, the maximum wins.
        /// </summary>
        private void CheckBounds()
        {
            if (_w.AbsoluteValue < MinWidth)
                _w.AbsoluteValue = MinWidth;
            if (_h.AbsoluteValue < MinHeight)
                _h.AbsoluteValue = MinHeight;
            if (_w.AbsoluteValue > MaxWidth)
                _w.AbsoluteValue = MaxWidth;
            if (_h.AbsoluteValue > MaxHeight)
                _h.AbsoluteValue = MaxHeight;
        }
    }
}
