/*
 * Carries just the name of an image. Nothing here loads or validates it, and a null name is stored
 * as given.
 */
namespace GaltaVan.NetMemProfiler.Visualization
{
    public class CanvasImage
    {
        private string m_imageName;

        public CanvasImage(string imageName)
        {
            this.m_imageName = imageName;
        }

        public string ImageName
        {
            get { return this.m_imageName; }
        }
    }
}
