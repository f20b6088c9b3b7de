/*
 * Builds the full path of a profiler session file from a name template. The template first goes
 * through the optional properties provider. Its %date%, %time% and %project% variables are then
 * replaced, in any letter case, with the current local date, the current time and the project
 * name. A ".prfsession" extension is added when missing, and the name is passed through the
 * file-path cleaner. The result is resolved against the base directory before the final
 * unique-path step.
 */
namespace A
{
    using System;
    using System.IO;

    internal static class SessionFilePathResolver
    {
        internal static string ResolveSessionFilePath(
                                           string sessionFileTemplate,
                                           string projectName,
                                           string baseDirectory,
                                           GaltaVan.Collections.IPropertiesProvider propertiesProvider)
        {
            //Expands the session file template into a full session file path, replacing the
            //%date%, %time% and %project% variables.
            string profilerSessionOutputfileTemplate = propertiesProvider != null ? propertiesProvider.ExpandProperties(sessionFileTemplate) : null;
            // When no provider is given or it returns null, the raw template is used unchanged.
            if (profilerSessionOutputfileTemplate == null)
            {
                profilerSessionOutputfileTemplate = sessionFileTemplate;
            }

            string templateLower = profilerSessionOutputfileTemplate.ToLower();

            DateTime dateNow = DateTime.Now;

            string dateString = dateNow.ToString("yyyy-MM-dd");
            dateString = GaltaVan.IO.FileUtilities.MakeValidFileName(dateString, '-');
            // "hh" is the 12-hour clock, so 14:05 gives "02_05", the same text as 02:05.
            string timeString = dateNow.ToString("hh_mm");
            timeString = GaltaVan.IO.FileUtilities.MakeValidFileName(timeString, '_');


            //Search in the lower case copy of the template, so that the
            //variables are found regardless of their case.
            int vindex;
            // Each loop replaces one occurrence per pass and repeats until IndexOf finds none;
            // both copies get the same replacement at the same index, so an index found in the
            // lowercase copy stays valid for the original-case string.
            do
            {
                vindex = templateLower.IndexOf("%date%");
                if (vindex >= 0)
                {
                    templateLower = templateLower.Substring(0, vindex) + dateString + templateLower.Substring(vindex + 6);
                    profilerSessionOutputfileTemplate = profilerSessionOutputfileTemplate.Substring(0, vindex) + dateString + profilerSessionOutputfileTemplate.Substring(vindex + 6);
                }
            } while (vindex >= 0);

            do
            {
                vindex = templateLower.IndexOf("%time%");
                if (vindex >= 0)
                {
                    templateLower = templateLower.Substring(0, vindex) + timeString + templateLower.Substring(vindex + 6);
                    profilerSessionOutputfileTemplate = profilerSessionOutputfileTemplate.Substring(0, vindex) + timeString + profilerSessionOutputfileTemplate.Substring(vindex + 6);
                }
            } while (vindex >= 0);

            do
            {
                vindex = templateLower.IndexOf("%project%");
                if (vindex >= 0)
                {
                    templateLower = templateLower.Substring(0, vindex) + projectName + templateLower.Substring(vindex + 9);
                    profilerSessionOutputfileTemplate = profilerSessionOutputfileTemplate.Substring(0, vindex) + projectName + profilerSessionOutputfileTemplate.Substring(vindex + 9);
                }
            } while (vindex >= 0);

            // Checked on the lowercase copy, so ".PRFSESSION" also counts as present.
            if (!templateLower.EndsWith(".prfsession"))
                profilerSessionOutputfileTemplate = profilerSessionOutputfileTemplate + ".prfsession";

            profilerSessionOutputfileTemplate = GaltaVan.IO.FileUtilities.MakeValidFilePath(profilerSessionOutputfileTemplate, '-');

            // Path.Combine returns the template alone if it is already rooted, so baseDirectory
            // only applies to relative templates.
            return GaltaVan.IO.FileUtilities.CreateUniqueFilePath(Path.GetFullPath(Path.Combine(baseDirectory, profilerSessionOutputfileTemplate)));
        }
    }
}
