/*
 * Tracks a product's evaluation or registration state and persists it as a flat binary record. The
 * byte-array constructor reads fields in exactly the order Write emits them, so the two must
 * change together. Update is the periodic check: it restarts the evaluation for a newer product
 * version, counts down usage days or compares against an expiration date, and flags registrations
 * whose date predates the release or has passed. ResetEvaluation, RemoveRegistration and
 * ExpireRegistration move between states and blank out registration and activation fields.
 */
using System;
using System.IO;

namespace GaltaVan.Licensing {
	internal sealed class RegistrationStatus {

		/// <summary>
		/// UTC day number, counted from RegistrationData.BaseTime, on which a usage day was last
		/// charged; compared with today so a day is charged at most once.
		/// </summary>
		private Int32 m_lastUsageDay;

		public EvaluationType EvaluationType {
			get;
			set;
		}
		public RegistrationState State {
			get;
			set;
		}
		public ActivationState ActivationState {
			get;
			set;
		}
		public String RegistrationName {
			get;
			set;
		}

		public String RegistrationKey {
			get;
			set;
		}

		public String ActivationName {
			get;
			set;
		}

		public String ActivationEmail {
			get;
			set;
		}
		public Int32 ActivationUserId {
			get;
			set;
		}
		public Int32 Quantity {
			get;
			set;
		}
		public LicenseType LicenseType {
			get;
			set;
		}
		public RegistrationFlags RegFlags {
			get;
			set;
		}

		public Boolean RegistrationExpired {
			get;
			set;
		}

		public Boolean SubscriptionExpired {
			get;
			set;
		}

		public Boolean RegistrationRevoked {
			get;
			set;
		}


		public Int32 UsageDaysLeft { get; set; }

		public DateTime? ExpirationDate {
			get;
			set;
		}

		public Boolean SuppressSubscriptionExpiryMessage {
			get;
			set;
		}

		public DateTime? EvaluationExpirationDate { get; set; }

		public DateTime? LastLicenseServiceUpdate { get; set; }

		public Version EvaluationVersion { get; private set; }

		/// <summary>
		/// EvaluationExpired counts as neither registered nor evaluating.
		/// </summary>
		public Boolean IsRegistered {
			get {
				return !this.RegistrationExpired && !this.RegistrationRevoked
				&& (this.State == RegistrationState.RegisteredEnterprise
				|| this.State == RegistrationState.RegisteredProfessional
				|| this.State == RegistrationState.RegisteredStandard);
			}
		}

		public Boolean IsEvaluating {
			get {
				return this.State == RegistrationState.EvaluatingEnterprise
					|| this.State == RegistrationState.EvaluatingProfessional
					|| this.State == RegistrationState.EvaluatingStandard;
			}
		}

		/// <summary>
		/// EvaluationVersion is still null here, so ResetEvaluation takes its full fresh-evaluation
		/// branch.
		/// </summary>
		public RegistrationStatus(ProductLicenseInfo evaluationInfo) {
			ResetEvaluation(evaluationInfo);
		}

		/// <summary>
		/// BinaryReader raises EndOfStreamException if the array is shorter than Write produced; a
		/// stored date of 0 means no date.
		/// </summary>
		public RegistrationStatus(Byte[] data) {
			using (BinaryReader reader = new BinaryReader(new MemoryStream(data))) {
				this.State = (RegistrationState) reader.ReadInt32();

				this.RegistrationName = reader.ReadString();
				this.RegistrationKey = reader.ReadString();
				this.UsageDaysLeft = reader.ReadInt32();
				Int64 expiration = reader.ReadInt64();
				if (expiration != 0) {
					this.ExpirationDate = DateTime.FromFileTimeUtc(expiration);
				}

				Int64 evalExp = reader.ReadInt64();
				if (evalExp != 0) {
					this.EvaluationExpirationDate = DateTime.FromFileTimeUtc(evalExp);
				}

				Int64 licUpdate = reader.ReadInt64();
				if (licUpdate != 0) {
					this.LastLicenseServiceUpdate = DateTime.FromFileTimeUtc(licUpdate);
				}

				this.m_lastUsageDay = reader.ReadInt32();

				// Only major and minor are stored, so build and revision of the evaluated version
				// are lost.
				Int32 major = reader.ReadInt32();
				Int32 minor = reader.ReadInt32();
				this.EvaluationVersion = new Version(major, minor);

				this.EvaluationType = (EvaluationType) reader.ReadInt32();

				this.ActivationState = (ActivationState) reader.ReadInt32();
				this.ActivationUserId = reader.ReadInt32();
				this.ActivationName = reader.ReadString();
				this.ActivationEmail = reader.ReadString();
				
				this.Quantity = reader.ReadInt32();

				// The low byte holds RegFlags; the upper 24 bits are read as client flags, of
				// which only SuppressExpiryMessage is used.
				Int32 rawFlags = reader.ReadInt32();

				this.RegFlags = (RegistrationFlags) (Byte) (rawFlags & 0xff);
				ClientRegistrationFlags clientFlags = (ClientRegistrationFlags) (rawFlags & unchecked((Int32) 0xffffff00));
				if ((clientFlags & ClientRegistrationFlags.SuppressExpiryMessage) != 0) {
					this.SuppressSubscriptionExpiryMessage = true;
				}

				this.LicenseType = (LicenseType) reader.ReadInt32();
			}
		}

		public Byte[] GetRawData() {
			// Disposing the writer before ToArray puts its buffered output in the stream;
			// MemoryStream.ToArray still works once the stream is closed.
			using (MemoryStream stream = new MemoryStream()) {
				using (BinaryWriter writer = new BinaryWriter(stream)) {
					this.Write(writer);
				}
				stream.Flush();
				return stream.ToArray();
			}
		}

		public Boolean Update(ProductLicenseInfo evaluationInfo) {
			DateTime utcNow = DateTime.UtcNow;
			switch (this.State) {
				case RegistrationState.EvaluatingProfessional:
				case RegistrationState.EvaluatingStandard:
				case RegistrationState.EvaluationExpired:
				case RegistrationState.EvaluatingEnterprise:

					// A newer product version restarts the evaluation, even from
					// EvaluationExpired.
					if (evaluationInfo.CurrentVersion > this.EvaluationVersion) {
						this.ResetEvaluation(evaluationInfo);
						return true;
					} else if (this.State != RegistrationState.EvaluationExpired) {
						// For a date-based evaluation a missing date counts as expired; a date not
						// yet reached falls through to return false.
						if (this.EvaluationType == EvaluationType.ExpirationDate) {
							DateTime? expDate = this.EvaluationExpirationDate;
							if (!expDate.HasValue || utcNow > expDate.GetValueOrDefault()) {
								this.State = RegistrationState.EvaluationExpired;
								return true;
							}
						} else {
							Boolean changed = false;
							// Charges one day whenever the UTC day number differs from the last
							// one, forward or back. Example: last day 100, today 101, one day
							// left: the count drops to 0, the state becomes EvaluationExpired and
							// true is returned.
							Int32 currDay = (Int32) Math.Floor((utcNow - RegistrationData.BaseTime).TotalDays);
							if (this.m_lastUsageDay != currDay) {
								this.m_lastUsageDay = currDay;
								this.UsageDaysLeft -= 1;
								changed = true;
							}

							if (this.UsageDaysLeft <= 0) {
								if (this.State != RegistrationState.EvaluationExpired) {
									this.State = RegistrationState.EvaluationExpired;
									changed = true;
								}
							}

							return changed;
						}
					}

					break;
				case RegistrationState.RegisteredProfessional:
				case RegistrationState.RegisteredStandard:
				case RegistrationState.RegisteredEnterprise:

					// Both flags are recomputed on each call, and this branch always returns
					// false.
					this.RegistrationExpired = false;
					this.SubscriptionExpired = false;

					// An expiration earlier than this build's ReleaseDate means the license does
					// not cover this version; otherwise a past expiration only ends the
					// subscription.
					if (ExpirationDate == null || this.ExpirationDate < evaluationInfo.ReleaseDate) {
						this.RegistrationExpired = true;
					} else if (ExpirationDate != null && this.ExpirationDate < utcNow) {
						this.SubscriptionExpired = true;
					}
					break;
				default:
					// This should never happen, revert to expired evaluation
					this.State = RegistrationState.EvaluationExpired;
					return true;
			}

			return false;
		}

		internal void ResetEvaluation(ProductLicenseInfo evaluationInfo) {
			// Three cases: no evaluation yet or a newer version gives a full new evaluation; the
			// same or an older version with usage days left continues it, charging today if not
			// yet charged; anything else ends expired.
			if (this.EvaluationVersion == null || evaluationInfo.CurrentVersion > this.EvaluationVersion) {
				// Reset evaluation
				this.State = evaluationInfo.InitialState;
                this.EvaluationType = EvaluationType.UsageDays;
				this.UsageDaysLeft = evaluationInfo.DefaultEvaluationUsageDays;
				this.EvaluationVersion = evaluationInfo.CurrentVersion;
				this.UsageDaysLeft = evaluationInfo.DefaultEvaluationUsageDays;
				// Marking today as already charged means the first day costs nothing on the next
				// Update.
				this.m_lastUsageDay = (Int32) Math.Floor((DateTime.UtcNow - RegistrationData.BaseTime).TotalDays);
			} else if (this.UsageDaysLeft > 0 && this.EvaluationType == EvaluationType.UsageDays) {
				this.State = evaluationInfo.InitialState;
				this.EvaluationVersion = evaluationInfo.CurrentVersion;
				
				// Simulate use
				Int32 currDay = (Int32) Math.Floor((DateTime.UtcNow - RegistrationData.BaseTime).TotalDays);
				// Charges a day only when today differs from the last charged day, expiring at
				// zero.
				if (currDay != this.m_lastUsageDay) {
					this.UsageDaysLeft -= 1;
					if (this.UsageDaysLeft <= 0) {
						this.State = RegistrationState.EvaluationExpired;
					}
				}
			} else {
				this.State = RegistrationState.EvaluationExpired;
			}

			// In every branch registration and activation data is cleared, while Quantity,
			// LicenseType, RegFlags, ActivationUserId and SuppressSubscriptionExpiryMessage keep
			// their values.
			this.ExpirationDate = null;
			this.EvaluationExpirationDate = null;
			this.LastLicenseServiceUpdate = null;
			this.RegistrationName = "";
			this.RegistrationKey = "";
			this.ActivationState = ActivationState.NotActivated;
			this.ActivationName = "";
			this.ActivationEmail = "";
		}

		internal void RemoveRegistration(ProductLicenseInfo evaluationInfo) {
			// Expired or revoked registrations are left unchanged; otherwise the state falls back
			// to InitialState and Update then applies its checks for that state.
			if (this.IsRegistered) {
				this.State = evaluationInfo.InitialState;
				this.RegistrationName = "";
				this.RegistrationKey = "";
				this.ActivationState = ActivationState.NotActivated;
				this.ActivationName = "";
				this.ActivationEmail = "";
				this.Update(evaluationInfo);
			}
		}

		/// <summary>
		/// Unlike ResetEvaluation, this leaves EvaluationExpirationDate, usage days and
		/// EvaluationVersion untouched.
		/// </summary>
		internal void ExpireRegistration() {
			this.State = RegistrationState.EvaluationExpired;
			this.ExpirationDate = null;
			this.LastLicenseServiceUpdate = null;
			this.RegistrationName = "";
			this.RegistrationKey = "";
			this.ActivationState = ActivationState.NotActivated;
			this.ActivationName = "";
			this.ActivationEmail = "";
		}

		/// <summary>
		/// BinaryWriter throws on null strings, so the four string properties must be non-null and
		/// EvaluationVersion must be set; missing dates are written as 0.
		/// </summary>
		private void Write(BinaryWriter writer) {
			writer.Write((Int32) this.State);
			writer.Write(this.RegistrationName);
			writer.Write(this.RegistrationKey);
			writer.Write(this.UsageDaysLeft);
			writer.Write(this.ExpirationDate != null ? this.ExpirationDate.Value.ToFileTimeUtc() : 0L);
			writer.Write(this.EvaluationExpirationDate != null ? this.EvaluationExpirationDate.Value.ToFileTimeUtc() : 0L);
			writer.Write(this.LastLicenseServiceUpdate != null ? this.LastLicenseServiceUpdate.Value.ToFileTimeUtc() : 0L);
			writer.Write(this.m_lastUsageDay);
			writer.Write(this.EvaluationVersion.Major);
			writer.Write(this.EvaluationVersion.Minor);
			writer.Write((Int32) this.EvaluationType);
			writer.Write((Int32) this.ActivationState);
			writer.Write(this.ActivationUserId);
			writer.Write(this.ActivationName);
			writer.Write(this.ActivationEmail);
			writer.Write(this.Quantity);

			// RegFlags fills the low byte and SuppressSubscriptionExpiryMessage sets the top bit.
			Int32 flags = (Byte) this.RegFlags;
			if (this.SuppressSubscriptionExpiryMessage) {
				flags |= unchecked((Int32) 0x80000000);
			}

			writer.Write(flags);
			writer.Write((Int32) this.LicenseType);
		}
	}
}
