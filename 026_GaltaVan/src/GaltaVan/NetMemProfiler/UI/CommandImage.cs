/*
 * Pairs a profiler command with the image shown for it. Both values are set once in the
 * constructor and exposed read-only, with no null checks.
 */
using System.Drawing;

namespace GaltaVan.NetMemProfiler.UI
{
    public class CommandImage
    {
        private ProfilerCommand command;
        private Image image;

        public CommandImage( ProfilerCommand command, Image image )
        {
            this.command = command;
            this.image = image;
        }

        public ProfilerCommand Command
        {
            get
            {
                return command;
            }
        }

        public Image Image
        {
            get
            {
                return image;
            }
        }
    }
}
