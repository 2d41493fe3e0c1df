/*
 * Models a mix of eight paints, each an amount from 0 to 255, and derives an RGB colour and a
 * total volume from those amounts. The colour is cached and marked stale by setting its alpha to
 * 0. Every setter and factory does this, and Color, Volume and IsBlank recompute on demand.
 * CalculatePaintsFromColor and GetCloserTo run a greedy search that nudges one paint by one unit
 * whenever that lowers a weighted RGB distance to a target colour. The amounts also pack into one
 * long for storage and hashing.
 */
using System;
using System.Diagnostics;
using System.Windows.Media;

namespace ReminderTiles
{
    [DebuggerDisplay("{_redPaint}.{_greenPaint}.{_bluePaint}.{_cyanPaint}.{_magentaPaint}.{_yellowPaint}.{_blackPaint}.{_whitePaint}")]
    public struct PaintMixture
    {
        /// <summary>
        /// Index positions used by Paints and FromPaints(byte[]), and the values that
        /// excludePaintIndex is compared against.
        /// </summary>
        public const int RedIndex = 0;
        public const int GreenIndex = 1;
        public const int BlueIndex = 2;
        public const int CyanIndex = 3;
        public const int MagentaIndex = 4;
        public const int YellowIndex = 5;
        public const int BlackIndex = 6;
        public const int WhiteIndex = 7;
        public const int PaintCount = 8;

        byte _redPaint;
        byte _greenPaint;
        byte _bluePaint;
        byte _cyanPaint;
        byte _magentaPaint;
        byte _yellowPaint;
        byte _blackPaint;
        byte _whitePaint;

        /// <summary>
        /// Cached colour. Alpha 0 means stale, because a computed colour always has alpha 255.
        /// _volume is valid only while the colour is fresh.
        /// </summary>
        Color _color;
        short _volume;

        /// <summary>
        /// The default value has every amount at 0 and a stale cache, so its Color resolves to
        /// white and IsBlank is true.
        /// </summary>
        public static readonly PaintMixture Blank = new PaintMixture();

        /// <summary>
        /// Builds a new array in index order on each call, so changing the array does not change
        /// the mixture.
        /// </summary>
        public byte[] Paints
        {
            get { return new[] { _redPaint, _greenPaint, _bluePaint, _cyanPaint, _magentaPaint, _yellowPaint, _blackPaint, _whitePaint }; }
        }

        /// <summary>
        /// Each ShiftInByte moves the value left 8 bits and ORs in the next amount, so red ends in
        /// the highest byte and white in the lowest. For example, red = 1 with every other paint 0
        /// gives 0x0100000000000000. A red amount above 127 makes the long negative.
        /// </summary>
        public long PaintsAsInt64
        {
            get {
                long value = 0;
                Util.ShiftInByte(ref value, _redPaint);
                Util.ShiftInByte(ref value, _greenPaint);
                Util.ShiftInByte(ref value, _bluePaint);
                Util.ShiftInByte(ref value, _cyanPaint);
                Util.ShiftInByte(ref value, _magentaPaint);
                Util.ShiftInByte(ref value, _yellowPaint);
                Util.ShiftInByte(ref value, _blackPaint);
                Util.ShiftInByte(ref value, _whitePaint);
                return value;
            }
        }

        /// <summary>
        /// Each setter clears the cached alpha, so the next read of Color, Volume or IsBlank
        /// recomputes.
        /// </summary>
        public byte RedPaint
        {
            get { return _redPaint; }

            set
            {
                _redPaint = value;
                _color.A = 0;
            }
        }

        public byte GreenPaint
        {
            get { return _greenPaint; }

            set
            {
                _greenPaint = value;
                _color.A = 0;
            }
        }

        public byte BluePaint
        {
            get { return _bluePaint; }

            set
            {
                _bluePaint = value;
                _color.A = 0;
            }
        }

        public byte CyanPaint
        {
            get { return _cyanPaint; }

            set
            {
                _cyanPaint = value;
                _color.A = 0;
            }
        }

        public byte MagentaPaint
        {
            get { return _magentaPaint; }

            set
            {
                _magentaPaint = value;
                _color.A = 0;
            }
        }

        public byte YellowPaint
        {
            get { return _yellowPaint; }

            set
            {
                _yellowPaint = value;
                _color.A = 0;
            }
        }

        public byte BlackPaint
        {
            get { return _blackPaint; }

            set
            {
                _blackPaint = value;
                _color.A = 0;
            }
        }

        public byte WhitePaint
        {
            get { return _whitePaint; }

            set
            {
                _whitePaint = value;
                _color.A = 0;
            }
        }

        /// <summary>
        /// The getter can write the cache fields of this struct instance. Volume and IsBlank use
        /// the same staleness check.
        /// </summary>
        public Color Color
        {
            get
            {
                if (_color.A == 0) { CalculateColorAndVolume(); }
                return _color;
            }
        }

        public int Volume
        {
            get
            {
                if (_color.A == 0) { CalculateColorAndVolume(); }
                return _volume;
            }
        }

        /// <summary>
        /// Blank means a total volume of 0, even though such a mixture reports white as its Color.
        /// </summary>
        public bool IsBlank
        {
            get
            {
                if (_color.A == 0) { CalculateColorAndVolume(); }
                return _volume == 0;
            }
        }

        /// <summary>
        /// Reads indices 0 to 7, so an array shorter than PaintCount throws
        /// IndexOutOfRangeException; any extra elements are ignored.
        /// </summary>
        public static PaintMixture FromPaints(byte[] paints)
        {
            var result = new PaintMixture
            {
                _redPaint = paints[PaintMixture.RedIndex],
                _greenPaint = paints[PaintMixture.GreenIndex],
                _bluePaint = paints[PaintMixture.BlueIndex],
                _cyanPaint = paints[PaintMixture.CyanIndex],
                _magentaPaint = paints[PaintMixture.MagentaIndex],
                _yellowPaint = paints[PaintMixture.YellowIndex],
                _blackPaint = paints[PaintMixture.BlackIndex],
                _whitePaint = paints[PaintMixture.WhiteIndex]
            };

            result._color.A = 0;
            return result;
        }

        /// <summary>
        /// Pulls bytes from the low end first, so white comes out first and red last, mirroring the
        /// order used by PaintsAsInt64.
        /// </summary>
        public static PaintMixture FromPaints(long encodedPaints)
        {
            var result = new PaintMixture();
            result._whitePaint = Util.ShiftOutByte(ref encodedPaints);
            result._blackPaint = Util.ShiftOutByte(ref encodedPaints);
            result._yellowPaint = Util.ShiftOutByte(ref encodedPaints);
            result._magentaPaint = Util.ShiftOutByte(ref encodedPaints);
            result._cyanPaint = Util.ShiftOutByte(ref encodedPaints);
            result._bluePaint = Util.ShiftOutByte(ref encodedPaints);
            result._greenPaint = Util.ShiftOutByte(ref encodedPaints);
            result._redPaint = Util.ShiftOutByte(ref encodedPaints);
            result._color.A = 0;
            return result;
        }

        /// <summary>
        /// Starts every paint at half of maxPaint, rounded down (for example, 255 gives 127 each).
        /// It then repeats full passes over all eight paints until a pass leaves the error
        /// unchanged or 1000 passes have run. Every accepted step strictly lowers the error, so an
        /// unchanged error means no single ±1 change to any paint improves the match. The result is
        /// a local minimum, not necessarily the closest reachable colour.
        /// </summary>
        public static PaintMixture CalculatePaintsFromColor(Color targetColor, byte maxPaint)
        {
            var result = new PaintMixture();
            result._redPaint = result._greenPaint = result._bluePaint = result._cyanPaint = result._magentaPaint = result._yellowPaint = result._blackPaint = result._whitePaint = (byte)(maxPaint >> 1);
            result._color.A = 0;
            
            var error = result.CalculateError(targetColor);

            const int maxIterations = 1000;
            var iteration = 0;
            while (iteration++ < maxIterations)
            {
                // -1 matches no index, so every paint takes part.
                var newError = result.GetCloserTo(targetColor, maxPaint, -1, error);
                if (newError == error) { break; }
                error = newError;
            }

            return result;
        }

        /// <summary>
        /// Runs one pass over the paints and reports whether any paint moved. excludePaintIndex
        /// keeps one paint fixed; for example, BlackIndex leaves black untouched. A call moves each
        /// paint by at most one unit, so reaching a minimum can take many calls.
        /// </summary>
        public bool GetCloserTo(Color targetColor, byte maxPaint, int excludePaintIndex = -1)
        {
            var currentError = CalculateError(targetColor);
            var newError = GetCloserTo(targetColor, maxPaint, excludePaintIndex, currentError);
            return newError != currentError;
        }

        /// <summary>
        /// Compares only the eight amounts and ignores the colour cache, so a stale copy and a
        /// fresh copy of the same mix are equal. Unboxing null throws NullReferenceException and
        /// another type throws InvalidCastException; both cases return false.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                var other = (PaintMixture)obj;
                return
                    _redPaint == other._redPaint &&
                    _greenPaint == other._greenPaint &&
                    _bluePaint == other._bluePaint &&
                    _cyanPaint == other._cyanPaint &&
                    _magentaPaint == other._magentaPaint &&
                    _yellowPaint == other._yellowPaint &&
                    _blackPaint == other._blackPaint &&
                    _whitePaint == other._whitePaint;
            }
            catch (InvalidCastException) { return false; }
            catch (NullReferenceException) { return false; }
        }

        /// <summary>
        /// Consistent with Equals, because both depend only on the eight amounts.
        /// </summary>
        public override int GetHashCode()
        {
            return PaintsAsInt64.GetHashCode();
        }

        public static bool operator ==(PaintMixture a, PaintMixture b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(PaintMixture a, PaintMixture b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// An error of exactly 0 is already an exact match, so the pass is skipped. Paints are
        /// visited red to white, and each GoalSeekPaint starts from the error the previous one
        /// left, so this order affects which local minimum is reached.
        /// </summary>
        double GetCloserTo(Color targetColor, byte maxPaint, int excludePaintIndex, double error)
        {
            if (error == 0) { return 0; }
            if (excludePaintIndex != PaintMixture.RedIndex) { error = GoalSeekPaint(ref _redPaint, targetColor, maxPaint, error); }
            if (excludePaintIndex != PaintMixture.GreenIndex) { error = GoalSeekPaint(ref _greenPaint, targetColor, maxPaint, error); }
            if (excludePaintIndex != PaintMixture.BlueIndex) { error = GoalSeekPaint(ref _bluePaint, targetColor, maxPaint, error); }
            if (excludePaintIndex != PaintMixture.CyanIndex) { error = GoalSeekPaint(ref _cyanPaint, targetColor, maxPaint, error); }
            if (excludePaintIndex != PaintMixture.MagentaIndex) { error = GoalSeekPaint(ref _magentaPaint, targetColor, maxPaint, error); }
            if (excludePaintIndex != PaintMixture.YellowIndex) { error = GoalSeekPaint(ref _yellowPaint, targetColor, maxPaint, error); }
            if (excludePaintIndex != PaintMixture.BlackIndex) { error = GoalSeekPaint(ref _blackPaint, targetColor, maxPaint, error); }
            if (excludePaintIndex != PaintMixture.WhiteIndex) { error = GoalSeekPaint(ref _whitePaint, targetColor, maxPaint, error); }
            return error;
        }

        /// <summary>
        /// Tries paint−1 and paint+1 by changing the field in place and then restoring it.
        /// Double.MaxValue stands for a step that would leave the range 0..maxPaint. The lower of
        /// the two wins, with ties going to the decrease, and it is applied only if it is strictly
        /// below the current error; the colour cache is then marked stale. For example, error 50,
        /// lessError 40 and moreError 45 lower the paint by 1 and return 40.
        /// </summary>
        double GoalSeekPaint(ref byte paint, Color targetColor, byte maxPaint, double error)
        {
            double lessError;
            if (paint > 0)
            {
                --paint;
                lessError = CalculateError(targetColor);
                ++paint;
            }
            else
            {
                lessError = Double.MaxValue;
            }
            double moreError;
            if (paint < maxPaint)
            {
                ++paint;
                moreError = CalculateError(targetColor);
                --paint;
            }
            else
            {
                moreError = Double.MaxValue;
            }
            if (lessError <= moreError)
            {
                if (error > lessError)
                {
                    --paint;
                    _color.A = 0;
                    return lessError;
                }
            }
            else if (error > moreError)
            {
                ++paint;
                _color.A = 0;
                return moreError;
            }
            return error;
        }

        /// <summary>
        /// Each channel starts full and loses the share of volume held by the paints that absorb
        /// it; for example, red is reduced by green, blue, cyan and black. With red 10 and white 10
        /// (volume 20), the result is R = 255 and G = B = 255·10/20 = 127 after integer division.
        /// Volume is at most 8·255 = 2040, which fits in a short. With no paint at all the colour
        /// is white.
        /// </summary>
        void CalculateColorAndVolume()
        {
            _volume = (short)(_redPaint + _greenPaint + _bluePaint + _cyanPaint + _magentaPaint + _yellowPaint + _blackPaint + _whitePaint);
            if (_volume > 0)
            {
                _color = Color.FromArgb(
                    255,
                    (byte)(255 * (_volume - _greenPaint - _bluePaint - _cyanPaint - _blackPaint) / _volume),
                    (byte)(255 * (_volume - _redPaint - _bluePaint - _magentaPaint - _blackPaint) / _volume),
                    (byte)(255 * (_volume - _redPaint - _greenPaint - _yellowPaint - _blackPaint) / _volume)
                );
            }
            else
            {
                _color = Colors.White;
            }
        }

        /// <summary>
        /// Uses the same channel formula as CalculateColorAndVolume, but in doubles without
        /// truncating to bytes. It reads the paint fields directly and never touches the cache,
        /// which is why GoalSeekPaint's temporary changes need no cache reset.
        /// </summary>
        double CalculateError(Color targetColor)
        {
            var volume = (double)_redPaint + _greenPaint + _bluePaint + _cyanPaint + _magentaPaint + _yellowPaint + _blackPaint + _whitePaint;
            if (volume > 0)
            {
                var red = 255 * (volume - _greenPaint - _bluePaint - _cyanPaint - _blackPaint) / volume;
                var green = 255 * (volume - _redPaint - _bluePaint - _magentaPaint - _blackPaint) / volume;
                var blue = 255 * (volume - _redPaint - _greenPaint - _yellowPaint - _blackPaint) / volume;
                return Util.GetColorDifference(targetColor, red, green, blue);
            }
            else
            {
                return Util.GetColorDifference(targetColor, 255, 255, 255);
            }
        }
    }
}
