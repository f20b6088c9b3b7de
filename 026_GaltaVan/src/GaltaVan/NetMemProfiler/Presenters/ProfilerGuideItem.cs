/*
 * Pairs a profiler guide with an image. Both are set once by the constructor, with no null checks,
 * and are exposed through read-only properties.
 */
using GaltaVan.NetMemProfiler.Guides;
using System.Drawing;

namespace GaltaVan.NetMemProfiler.Presenters
{
	public class ProfilerGuideItem
	{
		private IProfilerGuide m_guide;
		private Image m_image;

		public ProfilerGuideItem(IProfilerGuide guide, Image image)
		{
			this.m_guide = guide;
			this.m_image = image;
		}

		public IProfilerGuide Guide { get { return m_guide; } }

		public Image Image { get { return m_image; } }
	}
}
