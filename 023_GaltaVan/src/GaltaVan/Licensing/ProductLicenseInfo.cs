/*
 * Product facts, set once at construction, that RegistrationStatus uses: evaluation length in
 * usage days, the current version compared with the evaluated one, the release date checked
 * against expirations, and the starting state.
 */
using System;
namespace GaltaVan.Licensing {
	internal sealed class ProductLicenseInfo {

		internal ProductLicenseInfo(int defaultEvaluationUsageDays, Version currentVersion, DateTime releaseDate, RegistrationState initialState) {
			DefaultEvaluationUsageDays = defaultEvaluationUsageDays;
			CurrentVersion = currentVersion;
			ReleaseDate = releaseDate;
			InitialState = initialState;
		}

		internal Int32 DefaultEvaluationUsageDays { get; private set; }

		internal Version CurrentVersion { get; private set; }

		internal DateTime ReleaseDate { get; private set; }

		internal RegistrationState InitialState { get; private set; }

	}
}
