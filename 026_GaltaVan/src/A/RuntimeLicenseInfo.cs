/*
 * Holds the runtime license and evaluation state and round-trips it through a fixed binary layout.
 * The byte-array constructor and Write must read and write the same fields in the same order.
 * Update moves the state forward against the current UTC time and the settings: it counts
 * evaluation usage days, ends expired evaluations, and flags expired registrations.
 * ResetEvaluation, ClearRegistration and Invalidate return the object to evaluation or expired
 * states and blank the registration and activation fields.
 */
using System;
using GaltaVan.NetMemProfiler.LicensingService;
using System.IO;

namespace A
{
    class RuntimeLicenseInfo
    {
        #region Constructors

        /// <summary>
        /// EvaluationVersion starts as null, so ResetEvaluation takes its fresh-evaluation branch
        /// and sets State, the usage days and the version from the settings.
        /// </summary>
        public RuntimeLicenseInfo(JF settings)
        {
            ResetEvaluation(settings);
        }

        /// <summary>
        /// Reads the fields in exactly the order Write emits them; a change to one layout must be
        /// mirrored in the other. Data that is too short throws EndOfStreamException.
        /// </summary>
        public RuntimeLicenseInfo(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                State = (SV)reader.ReadInt32();
                RegistrationName = reader.ReadString();
                RegistrationKey = reader.ReadString();
                UsageDaysLeft = reader.ReadInt32();

                // Dates are stored as UTC file times, with 0 meaning "no date", so those
                // properties stay null.
                long expDate = reader.ReadInt64();
                if (expDate != 0)
                    ExpirationDate = DateTime.FromFileTimeUtc(expDate);

                long evalExpDate = reader.ReadInt64();
                if (evalExpDate != 0)
                    EvaluationExpirationDate = DateTime.FromFileTimeUtc(evalExpDate);

                long lastUpdateDate = reader.ReadInt64();
                if (lastUpdateDate != 0)
                    LastLicenseServiceUpdate = DateTime.FromFileTimeUtc(lastUpdateDate);

                this.lastUsageDay = reader.ReadInt32();
                int evalVersionMajor = reader.ReadInt32();
                int evalVersionMinor = reader.ReadInt32();

                this.EvaluationVersion = new System.Version(evalVersionMajor, evalVersionMinor);
                EvaluationType = (NV)reader.ReadInt32();
                ActivationState = (CV)reader.ReadInt32();
                ActivationUserId = reader.ReadInt32();
                ActivationName = reader.ReadString();
                ActivationEmail = reader.ReadString();
                Quantity = reader.ReadInt32();
                // The low byte holds the registration flags and bit 31 holds the suppress flag.
                // For example, a stored 0x80000005 gives RegFlags 5 and
                // SuppressSubscriptionExpiryMessage true.
                int regFlags = reader.ReadInt32();
                RegFlags = (BV)(regFlags & 0xFF);

                if ((regFlags & ~0xFF & Int32.MinValue) != 0)
                {
                    SuppressSubscriptionExpiryMessage = true;
                }
                LicenseType = (PV)reader.ReadInt32();
            }
        }


        #endregion

        #region Properties


        public NV EvaluationType
        {
            get { return this.evaluationType; }
            set
            {

                this.evaluationType = value;
            }
        }

        public SV State
        {
            get { return this.state; }
            set
            {

                this.state = value;
            }
        }

        public CV ActivationState
        {
            get { return this.activationState; }
            set
            {

                this.activationState = value;
            }
        }

        public string RegistrationName
        {
            get { return this.registrationName; }
            set
            {

                this.registrationName = value;
            }
        }

        public string RegistrationKey
        {
            get { return this.registrationKey; }
            set
            {

                this.registrationKey = value;
            }
        }


        public string ActivationName
        {
            get { return this.activationName; }
            set
            {

                this.activationName = value;
            }
        }

        public string ActivationEmail
        {
            get { return this.activationEmail; }
            set
            {

                this.activationEmail = value;
            }
        }

        public int ActivationUserId
        {
            get { return this.activationUserId; }
            set
            {

                this.activationUserId = value;
            }
        }

        public int Quantity
        {
            get { return this.quantity; }
            set
            {

                this.quantity = value;
            }
        }

        public PV LicenseType
        {
            get { return this.licenseType; }
            set
            {

                this.licenseType = value;
            }
        }

        public BV RegFlags
        {
            get { return this.regFlags; }
            set
            {

                this.regFlags = value;
            }
        }


        /// <summary>
        /// Recomputed by Update for the registered states: true when there is no expiration date or
        /// it falls before the settings' ReleaseDate.
        /// </summary>
        public bool RegistrationExpired
        {
            get { return this.registrationExpired; }
            set
            {

                this.registrationExpired = value;
            }

        }

        /// <summary>
        /// Recomputed by Update for the registered states: true when the expiration is on or after
        /// ReleaseDate but already past the current time.
        /// </summary>
        public bool SubscriptionExpired
        {
            get { return this.subscriptionExpired; }
            set
            {

                this.subscriptionExpired = value;
            }

        }

        public bool RegistrationRevoked
        {
            get { return this.registrationRevoked; }
            set
            {

                this.registrationRevoked = value;
            }
        }

        public int UsageDaysLeft
        {
            get { return this.usageDaysLeft; }
            set
            {

                this.usageDaysLeft = value;
            }
        }

        public DateTime? ExpirationDate
        {
            get { return this.expirationDate; }
            set
            {

                this.expirationDate = value;
            }
        }

        public bool SuppressSubscriptionExpiryMessage
        {
            get { return this.suppressSubscriptionExpiryMessage; }
            set
            {

                this.suppressSubscriptionExpiryMessage = value;
            }
        }

        public DateTime? EvaluationExpirationDate
        {
            get { return this.evaluationExpirationDate; }
            set
            {

                this.evaluationExpirationDate = value;
            }
        }

        public DateTime? LastLicenseServiceUpdate
        {
            get { return this.lastLicenseServiceUpdate; }
            set
            {
                this.lastLicenseServiceUpdate = value;
            }
        }

        #endregion Properties

        public System.Version EvaluationVersion { get; private set; }

        /// <summary>
        /// True only for states F, T and R, and only when the registration is neither expired nor
        /// revoked.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                return !this.RegistrationExpired && !this.RegistrationRevoked &&
                    (this.State == SV.F || this.State == SV.T || this.State == SV.R);
            }
        }

        /// <summary>
        /// The writer is disposed before ToArray so that everything it buffered reaches the stream.
        /// ToArray still works on the closed MemoryStream.
        /// </summary>
        public byte[] ToByteArray()
        {
            using (var stream = new System.IO.MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    this.Write(writer);
                }
                stream.Flush();

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Returns true from the evaluation branches when they change State or the usage count, and
        /// from the default branch. The registered branch updates its expiry flags but falls
        /// through to false.
        /// </summary>
        public bool Update(JF settings)
        {
            System.DateTime now = System.DateTime.UtcNow;

            switch (State)
            {
                case A.SV.S:
                case A.SV.P:
                case A.SV.L:
                case A.SV.K:
                    // A newer product version than the one being evaluated restarts the evaluation
                    // from the settings.
                    if (settings.CurrentVersion > this.EvaluationVersion)
                    {
                        this.ResetEvaluation(settings);
                        return true;
                    }

                    if (this.State != SV.L)
                    {

                        // This evaluation type ends by date: a missing or passed
                        // EvaluationExpirationDate moves the state to L.
                        if (this.EvaluationType == NV.P)
                        {
                            if (this.EvaluationExpirationDate == null || now > this.EvaluationExpirationDate)
                            {
                                this.State = SV.L;
                                return true;
                            }
                        }
                        else
                        {
                            bool changed = false;
                            // Usage is counted per UTC day since BaseDate. If lastUsageDay is 100
                            // and today is 102, UsageDaysLeft drops by one only, for example from
                            // 5 to 4, however many days were skipped. Repeat calls on the same day
                            // change nothing.
                            int totalDays = (int)Math.Floor((now - RegistrationCode.BaseDate).TotalDays);
                            if (this.lastUsageDay != totalDays)
                            {
                                this.lastUsageDay = totalDays;
                                UsageDaysLeft--;
                                changed = true;
                            }

                            if (UsageDaysLeft <= 0 && this.State != SV.L)
                            {
                                this.State = SV.L;
                                changed = true;
                            }
                            return changed;
                        }
                    }
                    break;
                case A.SV.T:
                case A.SV.R:
                case A.SV.F:
                    // Both flags are cleared before being recomputed, so at most one of them is
                    // set after this block.
                    this.RegistrationExpired = false;
                    this.SubscriptionExpired = false;
                    if (this.ExpirationDate == null || this.ExpirationDate.Value < settings.ReleaseDate)
                    {
                        this.RegistrationExpired = true;
                    }
                    else if (this.ExpirationDate.Value < now)
                    {
                        this.SubscriptionExpired = true;
                    }

                    break;
                // Any state not listed above is treated as expired evaluation.
                default:
                    this.State = SV.L;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Three outcomes. A first run or a newer version starts a fresh evaluation. The same
        /// version of evaluation type S with days left keeps its count, losing one day if today
        /// differs from lastUsageDay. Anything else ends in L. In every case the registration,
        /// activation and date fields are then cleared.
        /// </summary>
        internal void ResetEvaluation(JF settings)
        {
            if (this.EvaluationVersion == null || settings.CurrentVersion > this.EvaluationVersion)
            {
                this.State = settings.InitialState;
                EvaluationType = NV.S;
                UsageDaysLeft = settings.DefaultEvaluationUsageDays;
                EvaluationVersion = settings.CurrentVersion;
                this.UsageDaysLeft = settings.DefaultEvaluationUsageDays;
                this.lastUsageDay = (int)Math.Floor((System.DateTime.UtcNow - RegistrationCode.BaseDate).TotalDays);
            }
            else if (this.UsageDaysLeft > 0 && this.EvaluationType == NV.S)
            {
                // Only the version and State are refreshed; the remaining days carry over and drop
                // to L when they reach zero.
                this.State = settings.InitialState;
                this.EvaluationVersion = settings.CurrentVersion;
                int totalDays = (int)Math.Floor((System.DateTime.UtcNow - RegistrationCode.BaseDate).TotalDays);
                if (this.lastUsageDay != totalDays)
                {
                    UsageDaysLeft--;
                    if (UsageDaysLeft <= 0)
                    {
                        this.State = SV.L;
                    }
                }
            }
            else
            {
                this.State = SV.L;
            }

            // Quantity, LicenseType, RegFlags and ActivationUserId are left as they were.
            this.ExpirationDate = null;
            this.EvaluationExpirationDate = null;
            this.LastLicenseServiceUpdate = null;
            this.RegistrationName = "";
            this.RegistrationKey = "";
            this.ActivationState = CV.S;

            this.ActivationName = "";
            this.ActivationEmail = "";
        }

        /// <summary>
        /// Does nothing unless IsRegistered is true. Otherwise it returns to the settings' initial
        /// state, blanks the registration and activation fields, and runs Update so the new state
        /// is checked against the clock at once.
        /// </summary>
        internal void ClearRegistration(JF settings)
        {
            if (this.IsRegistered)
            {
                this.State = settings.InitialState;
                this.RegistrationName = "";
                this.RegistrationKey = "";
                this.ActivationState = CV.S;
                this.ActivationName = "";
                this.ActivationEmail = "";

                this.Update(settings);
            }
        }

        /// <summary>
        /// Forces state L and blanks the registration and activation fields. The evaluation
        /// counters and EvaluationExpirationDate are kept.
        /// </summary>
        internal void Invalidate()
        {
            this.State = SV.L;
            this.ExpirationDate = null;
            this.LastLicenseServiceUpdate = null;
            this.RegistrationName = "";
            this.RegistrationKey = "";
            this.ActivationState = CV.S;
            this.ActivationName = "";
            this.ActivationEmail = "";
        }


        /// <summary>
        /// Writes the field order the byte-array constructor reads.
        /// </summary>
        void Write(BinaryWriter writer)
        {
            writer.Write((int)this.State);
            writer.Write(this.RegistrationName);
            writer.Write(this.RegistrationKey);
            writer.Write(this.UsageDaysLeft);
            writer.Write(this.ExpirationDate.HasValue ? this.ExpirationDate.Value.ToFileTimeUtc() : 0);
            writer.Write(this.EvaluationExpirationDate.HasValue ? this.EvaluationExpirationDate.Value.ToFileTimeUtc() : 0);
            writer.Write(this.LastLicenseServiceUpdate.HasValue ? this.LastLicenseServiceUpdate.Value.ToFileTimeUtc() : 0);
            writer.Write(this.lastUsageDay);
            // EvaluationVersion is non-null here, because both constructors set it.
            writer.Write(this.EvaluationVersion.Major);
            writer.Write(this.EvaluationVersion.Minor);
            writer.Write((int)this.EvaluationType);
            writer.Write((int)this.ActivationState);
            writer.Write(this.ActivationUserId);
            writer.Write(this.ActivationName);
            writer.Write(this.ActivationEmail);
            writer.Write(this.Quantity);
            // Only the low 8 bits of the flags are stored; bit 31 carries the suppress flag.
            int pf = (byte)this.RegFlags;
            if (this.SuppressSubscriptionExpiryMessage)
            {
                pf |= Int32.MinValue;
            }
            writer.Write(pf);
            writer.Write((int)this.LicenseType);
        }

        /// <summary>
        /// Covers the active evaluation states K, S and P; an ended evaluation in L does not count.
        /// </summary>
        public bool IsEvaluation
        {
            get
            {
                return State == A.SV.K || State == A.SV.S || State == A.SV.P;
            }
        }
        #region Private Fields

        /// <summary>
        /// Days since RegistrationCode.BaseDate on which usage was last counted; it stops the same
        /// day from being counted twice.
        /// </summary>
        int lastUsageDay;

        NV evaluationType;
        SV state;
        CV activationState;
        string registrationName;
        string registrationKey;
        string activationName;
        string activationEmail;
        int activationUserId;
        int quantity;
        PV licenseType;
        BV regFlags;
        bool registrationExpired;
        bool subscriptionExpired;
        bool registrationRevoked;
        int usageDaysLeft;
        DateTime? expirationDate;
        bool suppressSubscriptionExpiryMessage;
        DateTime? evaluationExpirationDate;
        DateTime? lastLicenseServiceUpdate;

        #endregion

    }
}
