/*
 * Holds one licensing record and moves its State between the values IsEvaluating and IsRegistered
 * group and HJ.J. The byte[] constructor and Serialize read and write the same fixed field order
 * with BinaryReader and BinaryWriter, so a new field must be added at the same position in both.
 * Depending on State, Update counts down evaluation days, restarts the evaluation for a newer
 * version, or sets the registration expiry flags. It returns true when it changed State, the day
 * count or the evaluation, but not when it only set the expiry flags. SetLicensingState starts or
 * resumes an evaluation, and SetExpired and ResetRegistration clear the registration details.
 */
using System;
using System.IO;

namespace GaltaVan.Licensing
{
    internal class LicensingState
    {
        /// <summary>
        /// Number of whole days between RegistrationData.BaseDate and the last day an evaluation
        /// day was counted; Update compares it with today so it counts at most one day per UTC day.
        /// </summary>
        private int lastUsageDay;
        private XJ evaluationType;
        private HJ state;
        private EJ activationState;
        private string registrationName;
        private string registrationKey;
        private string activationName;
        private string activationEmail;
        private int activationUserId;
        private int quantity;
        private FJ licenseType;
        private OJ regFlags;
        /// <summary>
        /// These three flags are not part of the serialized layout, so a deserialized record starts
        /// with them false until Update or a setter sets them.
        /// </summary>
        private bool registrationExpired;
        private bool subscriptionExpired;
        private bool registrationRevoked;
        private int usageDaysLeft;
        private DateTime? expirationDate;
        private bool suppressSubscriptionExpiryMessage;
        private DateTime? evaluationExpirationDate;
        private DateTime? lastLicenseServiceUpdate;
        private Version evaluationVersion;

        /// <summary>
        /// A new instance has a null EvaluationVersion, so SetLicensingState takes its first branch
        /// and starts a fresh evaluation.
        /// </summary>
        public LicensingState(DefaultLicensingData defaultData)
        {
            this.SetLicensingState(defaultData);
        }

        /// <summary>
        /// Reads the fields in exactly the order Write emits them; strings are length-prefixed, and
        /// data that ends early makes the reader throw instead of returning a partial record.
        /// </summary>
        public LicensingState(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            using (var br = new BinaryReader(ms))
            {
                this.State = (HJ)br.ReadInt32();
                this.RegistrationName = br.ReadString();
                this.RegistrationKey = br.ReadString();
                this.UsageDaysLeft = br.ReadInt32();
                // Dates are stored as UTC FILETIME ticks, and 0 means no date, so the property
                // stays null.
                var expiration = br.ReadInt64();
                if (expiration != 0)
                    this.ExpirationDate = DateTime.FromFileTimeUtc(expiration);
                var evaluationExpiration = br.ReadInt64();
                if (evaluationExpiration != 0)
                    this.EvaluationExpirationDate = DateTime.FromFileTimeUtc(evaluationExpiration);
                var lastUpdate = br.ReadInt64();
                if (lastUpdate != 0)
                    this.LastLicenseServiceUpdate = DateTime.FromFileTimeUtc(lastUpdate);
                this.lastUsageDay = br.ReadInt32();
                // Only major and minor are stored, so a restored version of 5.7 compares equal to
                // new Version(5, 7) in Update.
                int eMajor = br.ReadInt32();
                int eMinor = br.ReadInt32();
                this.EvaluationVersion = new Version(eMajor, eMinor);
                this.EvaluationType = (XJ)br.ReadInt32();
                this.ActivationState = (EJ)br.ReadInt32();
                this.ActivationUserId = br.ReadInt32();
                this.ActivationName = br.ReadString();
                this.ActivationEmail = br.ReadString();
                this.Quantity = br.ReadInt32();
                // The low 8 bits hold RegFlags and bit 31 holds the suppress flag; the other bits
                // are ignored. For example, 0x80000005 gives RegFlags 5 and
                // SuppressSubscriptionExpiryMessage true.
                int regAndFlags = br.ReadInt32();
                this.RegFlags = (OJ)(byte)(regAndFlags & 255);
                if ((regAndFlags & ~255 & int.MinValue) != 0)
                    this.SuppressSubscriptionExpiryMessage = true;

                this.LicenseType = (FJ)br.ReadInt32();
            }
        }

        public XJ EvaluationType
        {
            get { return this.evaluationType; }
            set { this.evaluationType = value; }
        }

        public HJ State
        {
            get { return this.state; }
            set { this.state = value; }
        }

        public EJ ActivationState
        {
            get { return this.activationState; }
            set { this.activationState = value; }
        }

        public string RegistrationName
        {
            get { return this.registrationName; }
            set { this.registrationName = value; }
        }

        public string RegistrationKey
        {
            get { return this.registrationKey; }
            set { this.registrationKey = value; }
        }

        public string ActivationName
        {
            get { return this.activationName; }
            set { this.activationName = value; }
        }

        public string ActivationEmail
        {
            get { return this.activationEmail; }
            set { this.activationEmail = value; }
        }

        public int ActivationUserId
        {
            get { return this.activationUserId; }
            set { this.activationUserId = value; }
        }

        public int Quantity
        {
            get { return this.quantity; }
            set { this.quantity = value; }
        }

        public FJ LicenseType
        {
            get { return this.licenseType; }
            set { this.licenseType = value; }
        }

        public OJ RegFlags
        {
            get { return regFlags; }
            set { regFlags = value; }
        }

        public bool RegistrationExpired
        {
            get { return this.registrationExpired; }
            set { this.registrationExpired = value; }
        }

        public bool SubscriptionExpired
        {
            get { return this.subscriptionExpired; }
            set { this.subscriptionExpired = value; }
        }

        public bool RegistrationRevoked
        {
            get { return this.registrationRevoked; }
            set { this.registrationRevoked = value; }
        }

        public int UsageDaysLeft
        {
            get { return this.usageDaysLeft; }
            set { this.usageDaysLeft = value; }
        }

        public DateTime? ExpirationDate
        {
            get { return this.expirationDate; }
            set { this.expirationDate = value; }
        }

        public bool SuppressSubscriptionExpiryMessage
        {
            get { return this.suppressSubscriptionExpiryMessage; }
            set { this.suppressSubscriptionExpiryMessage = value; }
        }

        public DateTime? EvaluationExpirationDate
        {
            get { return this.evaluationExpirationDate; }
            set { this.evaluationExpirationDate = value; }
        }

        public DateTime? LastLicenseServiceUpdate
        {
            get { return this.lastLicenseServiceUpdate; }
            set { this.lastLicenseServiceUpdate = value; }
        }

        public Version EvaluationVersion
        {
            get { return this.evaluationVersion; }
            private set { this.evaluationVersion = value; }
        }

        /// <summary>
        /// Disposing the BinaryWriter flushes it and closes the MemoryStream, and ToArray still
        /// returns the written bytes after the stream is closed.
        /// </summary>
        public byte[] Serialize()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    this.Write(bw);
                }

                ms.Flush();

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Requires the registration not to be expired or revoked, and those flags are set only by
        /// Update or the setters, so a just-deserialized record counts as registered based on State
        /// alone.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                return !this.RegistrationExpired && !this.RegistrationRevoked &&
                    (this.State == HJ.D ||
                    this.State == HJ.P ||
                    this.State == HJ.K);
            }
        }

        /// <summary>
        /// HJ.J is handled with the evaluation states in Update but is not counted here, so a
        /// record in HJ.J is neither evaluating nor registered.
        /// </summary>
        public bool IsEvaluating
        {
            get { return this.State == HJ.W || this.State == HJ.Q || this.State == HJ.R; }
        }

        public bool Update(DefaultLicensingData defaultState)
        {
            // The time is read once so every comparison in this call uses the same moment.
            var now = DateTime.UtcNow;
            switch (this.State)
            {
                case HJ.Q:
                case HJ.R:
                case HJ.J:
                case HJ.W:
                    // A newer product version restarts the evaluation. For example, a stored 5.6
                    // against a default of 5.7 makes SetLicensingState take its fresh branch and
                    // reset the day count.
                    if (defaultState.CurrentVersion > this.EvaluationVersion)
                    {
                        SetLicensingState(defaultState);
                        return true;
                    }
                    else
                    {
                        // A record already in HJ.J goes to the break below and returns false.
                        if (this.State != HJ.J)
                        {
                            // This evaluation type expires on a fixed date instead of counting
                            // days, and a missing date counts as expired.
                            if (this.EvaluationType == XJ.R)
                            {
                                if (this.EvaluationExpirationDate == null || now > this.EvaluationExpirationDate)
                                {
                                    this.State = HJ.J;
                                    return true;
                                }
                            }
                            else
                            {
                                bool restriped = false;
                                // Today is the floor of the days since BaseDate. For example, with
                                // lastUsageDay 100, today 101 and 7 days left, the count drops to
                                // 6 and the call returns true; a second call on day 101 changes
                                // nothing.
                                int todayNumber = (int)Math.Floor((now - RegistrationData.BaseDate).TotalDays);
                                if (this.lastUsageDay != todayNumber)
                                {
                                    this.lastUsageDay = todayNumber;
                                    this.UsageDaysLeft--;
                                    restriped = true;
                                }

                                // When the count reaches zero or below, the record moves to HJ.J.
                                // For example, 1 day left and a new day gives 0 and HJ.J.
                                if (this.UsageDaysLeft <= 0 && this.State != HJ.J)
                                {
                                    this.State = HJ.J;
                                    restriped = true;
                                }

                                return restriped;
                            }
                        }
                    }
                    break;
                case HJ.P:
                case HJ.K:
                case HJ.D:
                    // Both flags are cleared first so each call recomputes them from
                    // ExpirationDate instead of keeping an earlier result.
                    this.RegistrationExpired = false;
                    this.SubscriptionExpired = false;

                    // A null expiry, or one before the product release date, sets
                    // RegistrationExpired. Otherwise an expiry that has already passed sets
                    // SubscriptionExpired, so at most one of the two flags is set.
                    if (this.ExpirationDate == null || this.ExpirationDate.Value < defaultState.ReleaseDate)
                        this.RegistrationExpired = true;
                    else if (this.ExpirationDate.Value < now)
                        this.SubscriptionExpired = true;
                    break;
                default:
                    // Any State value not listed above is forced to HJ.J and reported as a change.
                    this.State = HJ.J;
                    return true;
            }

            return false;
        }

        internal void SetLicensingState(DefaultLicensingData defaultData)
        {
            // A missing or older evaluation version starts a fresh evaluation with the full
            // default day count.
            if (this.EvaluationVersion == null || (defaultData.CurrentVersion > this.EvaluationVersion))
            {
                // Wrong version, so we need to evaluate based on InitialState.
                this.State = defaultData.InitialState;
                this.EvaluationType = XJ.Q;
                this.UsageDaysLeft = defaultData.DefaultEvaluationUsageDays;
                this.EvaluationVersion = defaultData.CurrentVersion;
                this.UsageDaysLeft = defaultData.DefaultEvaluationUsageDays;
                // Counting today as already used stops the first Update on the same day from
                // taking a day off.
                this.lastUsageDay = (int)Math.Floor((DateTime.UtcNow - RegistrationData.BaseDate).TotalDays);
            }
            else if (this.UsageDaysLeft > 0 && this.EvaluationType == XJ.Q)
            {
                this.State = defaultData.InitialState;
                this.EvaluationVersion = defaultData.CurrentVersion;

                if ((int)Math.Floor((DateTime.UtcNow - RegistrationData.BaseDate).TotalDays) != this.lastUsageDay)
                {
                    this.UsageDaysLeft--;
                    if (this.UsageDaysLeft <= 0)
                    {
                        this.State = HJ.J;  // Expired
                    }
                }
            }
            else
            {
                State = HJ.J;  // Expired
            }

            // Every branch clears the dates, registration and activation details. UsageDaysLeft
            // from the branches and the ActivationUserId, Quantity, RegFlags and LicenseType
            // fields are left as they are.
            this.ExpirationDate = null;
            this.EvaluationExpirationDate = null;
            this.LastLicenseServiceUpdate = null;
            this.RegistrationName = "";
            this.RegistrationKey = "";
            this.ActivationState = EJ.Q;
            this.ActivationName = "";
            this.ActivationEmail = "";
        }

        /// <summary>
        /// Resets a valid registration back to the initial state.
        /// </summary>
        internal void ResetRegistration(DefaultLicensingData defaultData)
        {
            // Acts only on a currently registered record. With the shared defaults, InitialState
            // is HJ.W, so the following Update runs the evaluation branch with the day count and
            // version the record still holds.
            if (this.IsRegistered)
            {
                this.State = defaultData.InitialState;
                this.RegistrationName = "";
                this.RegistrationKey = "";
                this.ActivationState = EJ.Q;
                this.ActivationName = "";
                this.ActivationEmail = "";
                this.Update(defaultData);
            }
        }

        /// <summary>
        /// Unlike SetLicensingState, this keeps EvaluationExpirationDate and the evaluation fields
        /// and changes only State and the registration details.
        /// </summary>
        internal void SetExpired()
        {
            this.State = HJ.J;
            this.ExpirationDate = null;
            this.LastLicenseServiceUpdate = null;
            this.RegistrationName = "";
            this.RegistrationKey = "";
            this.ActivationState = EJ.Q;
            this.ActivationName = "";
            this.ActivationEmail = "";
        }

        /// <summary>
        /// Field order must match the byte[] constructor exactly, because the layout has no tags or
        /// version marker.
        /// </summary>
        private void Write(BinaryWriter w)
        {
            w.Write((int)this.State);
            w.Write(this.RegistrationName);
            w.Write(this.RegistrationKey);
            w.Write(this.UsageDaysLeft);
            // A null date is written as 0, which the reader treats as no date; ToFileTimeUtc
            // throws for dates before the year 1601.
            w.Write(this.ExpirationDate.HasValue ? this.ExpirationDate.Value.ToFileTimeUtc() : 0);
            w.Write(this.EvaluationExpirationDate.HasValue ? this.EvaluationExpirationDate.Value.ToFileTimeUtc() : 0);
            w.Write(this.LastLicenseServiceUpdate.HasValue ? this.LastLicenseServiceUpdate.Value.ToFileTimeUtc() : 0);
            w.Write(this.lastUsageDay);
            // EvaluationVersion must not be null here; both constructors set it.
            w.Write(this.EvaluationVersion.Major);
            w.Write(this.EvaluationVersion.Minor);
            w.Write((int)this.EvaluationType);
            w.Write((int)this.ActivationState);
            w.Write(this.ActivationUserId);
            w.Write(this.ActivationName);
            w.Write(this.ActivationEmail);
            w.Write(this.Quantity);
            // RegFlags is cut to its low byte, and bit 31 carries the suppress flag. For example,
            // flags 3 with suppression gives int.MinValue | 3, which is -2147483645.
            int regAndFlags = (int)(byte)this.RegFlags;
            if (this.SuppressSubscriptionExpiryMessage)
                regAndFlags = regAndFlags | int.MinValue;
            w.Write(regAndFlags);
            w.Write((int)this.LicenseType);
        }
    }
}
