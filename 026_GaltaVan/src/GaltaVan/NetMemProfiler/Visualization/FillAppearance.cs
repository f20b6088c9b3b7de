/*
 * Describes a fill by an optional start colour and an optional end colour. A shared Empty instance
 * has neither colour set and is frozen. CreateGradient turns a one-colour fill into a two-stop
 * fill. Equality and hashing both compare the two colours.
 */
using System;
using System.Drawing;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class FillAppearance : CanvasAppearanceBase, IEquatable<FillAppearance>
    {
        public static readonly FillAppearance Empty;

        private Color? m_fillEnd;

        private Color? m_fillStart;

        /// <summary>
        /// Empty is frozen during type initialisation, so no code can alter the shared instance
        /// through its setters.
        /// </summary>
        static FillAppearance()
        {
            Empty = new FillAppearance();
            Empty.Freeze();
        }

        public FillAppearance(FillAppearance other)
        {
            if (other != null)
            {
                m_fillStart = other.m_fillStart;
                m_fillEnd = other.m_fillEnd;
            }
        }

        public FillAppearance(Color? fillStart, Color? fillEnd)
        {
            this.m_fillStart = fillStart;
            this.m_fillEnd = fillEnd;
        }

        /// <summary>
        /// Single-colour form: FillEnd stays null, and CreateGradient later derives the end from
        /// the start.
        /// </summary>
        public FillAppearance(Color? fill)
        {
            this.m_fillStart = fill;
        }

        public FillAppearance()
        {
        }

        public Color? FillStart
        {
            get { return this.m_fillStart; }
            set
            {
                this.CheckFrozen();
                this.m_fillStart = value;
            }
        }

        public Color? FillEnd
        {
            get { return this.m_fillEnd; }
            set
            {
                this.CheckFrozen();
                this.m_fillEnd = value;
            }
        }

        /// <summary>
        /// Returns a new instance when at most one colour is set, copying that colour to both
        /// stops. When both are set, it returns this same instance. Example: start red, end null
        /// gives (red, red). With both null, the first branch yields (null, null).
        /// </summary>
        public FillAppearance CreateGradient()
        {
            if (this.m_fillStart == null)
                return new FillAppearance(m_fillEnd, m_fillEnd);
            else if (this.m_fillEnd == null)
                return new FillAppearance(m_fillStart, m_fillStart);
            else
                return this;
        }

        public override CanvasAppearanceBase Clone()
        {
            return new FillAppearance(this);
        }

        public bool Equals(FillAppearance other)
        {
            if (other != null)
            {
                // Nullable equality is true when both values are null or both hold equal colours,
                // so two empty fills compare equal.
                if (m_fillStart == other.m_fillStart && m_fillEnd == other.m_fillEnd)
                    return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FillAppearance);
        }

        /// <summary>
        /// The hash of an empty Nullable is 0, so Empty hashes to 0. The sum uses the same two
        /// fields as Equals, so equal fills get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return m_fillStart.GetHashCode() + m_fillEnd.GetHashCode();
        }
    }
}
