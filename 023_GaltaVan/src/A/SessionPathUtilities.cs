/*
 * Builds the full path for a new session file. It expands launch properties, replaces the %date%,
 * %time% and %project% tokens regardless of case, adds the .prfsession extension, cleans up
 * invalid characters, resolves the result against outputDir, and lets CreateUniqueFilePath pick a
 * unique name.
 */
using System;
using System.IO;
using GaltaVan.Collections;
using GaltaVan.IO;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Settings;

namespace A
{
    internal static class SessionPathUtilities
    {
        internal static string CreateSessionPath(string sessionFileName, string projectName, string outputDir,
            IPropertiesProvider? launchConfigurationProvider)
        {
            // Without a provider, or when it returns null, the raw file name is used.
            string expandedPath = launchConfigurationProvider?.ExpandProperties(sessionFileName) ?? sessionFileName;

            string sessionPath = expandedPath;

            // Handle & expand special build properties
            string lower = sessionPath.ToLower();

            // DateTime.Now is read once, so the date and time tokens come from the same moment.
            // "hh" is a 12-hour clock with no AM/PM marker, so 14:05 becomes "02_05".
            DateTime currentTime = DateTime.Now;
            string dateString = currentTime.ToString("yyyy-MM-dd");
            dateString = FileUtilities.MakeValidFileName(dateString, '-');
            string timeString = currentTime.ToString("hh_mm");
            timeString = FileUtilities.MakeValidFileName(timeString, '_');

            #region Date_Token check

            int idIndex;
            do
            {
                // The search restarts from the start after each replacement until no token is
                // left. 6 is the length of "%date%". For example, "Run_%DATE%_%date%" gets both
                // tokens replaced.
                idIndex = lower.IndexOf("%date%", 0);
                if (idIndex >= 0)
                {
                    lower = lower.Substring(0, idIndex) + dateString + lower.Substring(idIndex + 6);
                    sessionPath = sessionPath.Substring(0, idIndex) + dateString + sessionPath.Substring(idIndex + 6);
                }
            } while (idIndex >= 0);

            #endregion Date_Token check

            #region Time_Token check

            int dtIndex;
            do
            {
                dtIndex = lower.IndexOf("%time%", 0);
                if (dtIndex >= 0)
                {
                    lower = lower.Substring(0, dtIndex) + timeString + lower.Substring(dtIndex + 6);
                    sessionPath = sessionPath.Substring(0, dtIndex) + timeString + sessionPath.Substring(dtIndex + 6);
                }
            } while (dtIndex >= 0);

            #endregion Time_Token check

            #region Project_Token check

            int prjIndex;
            do
            {
                // 9 is the length of "%project%". The project name is inserted into both strings.
                prjIndex = lower.IndexOf("%project%", 0);
                if (prjIndex >= 0)
                {
                    lower = lower.Substring(0, prjIndex) + projectName + lower.Substring(prjIndex + 9);
                    sessionPath = sessionPath.Substring(0, prjIndex) + projectName + sessionPath.Substring(prjIndex + 9);
                }
            } while (prjIndex >= 0);

            #endregion Project_Token check

            // The check uses the lowercased copy, so ".PrfSession" already counts as present.
            if (!lower.EndsWith(".prfsession"))
                sessionPath += ".prfsession";

            sessionPath = FileUtilities.MakeValidFilePath(sessionPath, '-');

            // Path.Combine returns sessionPath unchanged when it is rooted, so an absolute session
            // path ignores outputDir.
            string fullPath = Path.GetFullPath(Path.Combine(outputDir, sessionPath));

            return FileUtilities.CreateUniqueFilePath(fullPath);
        }
    }
}
