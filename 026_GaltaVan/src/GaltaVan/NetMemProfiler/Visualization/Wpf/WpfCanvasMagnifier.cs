/*
 * Draws a lens over the canvas in a 3D viewport. The canvas region under the lens is rendered into
 * an off-screen DrawingVisual, and several meshes textured with VisualBrushes of that visual show
 * it at different magnifications. UpdateMagnifier drives each refresh: it creates the viewport on
 * first use, rebuilds the meshes when the zoom settings change, re-renders the source region,
 * points each brush's Viewbox at a suitably sized part of it and moves the lens. Hiding the
 * magnifier drops the viewport and meshes, which are rebuilt on the next visible update. The
 * ToMagnifiedCanvas overloads map canvas coordinates with the same relative zoom.
 */
using System;
using System.Windows.Controls;

using GaltaVan.NetMemProfiler.Visualization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using GaltaVan.NetMemProfiler.Visualization.Magnifier;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    internal class WpfCanvasMagnifier : CanvasMagnifier
    {
        private IWpfMagnifierView m_magnifierView;
        private WpfAnimatedCanvas m_canvas;


        private System.Windows.UIElement m_magnifierElement;
        private System.Windows.Controls.Viewport3D m_magnifierViewport;
        /// <summary>
        /// One mesh per ZoomMapper texture; null until built and after the viewport is destroyed,
        /// which forces a rebuild.
        /// </summary>
        private Mesh[] m_meshes;
        private System.Windows.Media.Media3D.OrthographicCamera m_camera;

        /// <summary>
        /// Off-screen visual the canvas layers are rendered into; every mesh brush samples it.
        /// </summary>
        private System.Windows.Media.DrawingVisual m_magnifierVisual = new System.Windows.Media.DrawingVisual();
        private System.Windows.Media.Media3D.ModelVisual3D m_lightVisual;
        private double m_meshRadius;
        /// <summary>
        /// Settings the meshes were built with; CreateMeshes compares against them to decide
        /// whether to rebuild.
        /// </summary>
        private double m_meshInnerRatio;
        private double m_meshNormPower;
        private double m_meshZoomFactor;
        /// <summary>
        /// One viewport extent per mesh; the last entry is the reference when sizing each mesh's
        /// source area.
        /// </summary>
        private double[] m_vpExtents;

        internal WpfCanvasMagnifier( WpfAnimatedCanvas canvas )
            : base( canvas )
        {
            this.m_canvas = canvas;

            this.m_magnifierView = canvas.Container.MagnifierView;
            if( m_magnifierView == null )
                throw new InvalidOperationException( "Must have a magnifier view" );

            // Orthographic camera above (0.5, 0.5), looking down the negative Z axis with a view
            // width of 1, matching the background ring centered on that point.
            this.m_camera = new System.Windows.Media.Media3D.OrthographicCamera(
                    new System.Windows.Media.Media3D.Point3D( 0.5, 0.5, 5 ),
                    new System.Windows.Media.Media3D.Vector3D( 0, 0, -1 ),
                    new System.Windows.Media.Media3D.Vector3D( 0, 1, 0 ),
                    1.0 );

            // Ambient light only, so diffuse materials show the brush colors without shading.
            AmbientLight lightModel = new AmbientLight( Colors.White );
            m_lightVisual = new ModelVisual3D();
            m_lightVisual.Content = lightModel;
        }

        public override void UpdateMagnifier()
        {
            if( Visible )
            {
                CreateMagnifierViewport();
                double magRadius = this.Radius;
                ((Border)m_magnifierElement).Width = magRadius * 2;
                ((Border)m_magnifierElement).Height = magRadius * 2;
                CreateMeshes();

                // Converts the lens radius from container pixels to canvas units. Example: Radius
                // 100 at canvas zoom 2 gives pixRadius 50, and a 100-unit square is rendered
                // around the center.
                double pixRadius = magRadius / m_canvas.ZoomFactor;
                double renderRadiusX = pixRadius * 2;
                double renderRadiusY = pixRadius * 2;

                PointD canvasCenter = CenterPoint;
                PointD magnifierCenter = m_canvas.ToContainer( canvasCenter );

                // The background layer is rendered before the contents layer into the same visual.
                m_magnifierView.RenderVisual( m_magnifierVisual,
                    new RectangleD( canvasCenter.X - pixRadius, canvasCenter.Y - pixRadius, pixRadius * 2, pixRadius * 2 ),
                    CanvasLayer.Background );

                m_magnifierView.RenderVisual( m_magnifierVisual,
                    new RectangleD( canvasCenter.X - pixRadius, canvasCenter.Y - pixRadius, pixRadius * 2, pixRadius * 2 ),
                    CanvasLayer.Contents );

                for( int i = 0; i < m_meshes.Length; i++ )
                {
                    // Each mesh samples a square scaled by its extent relative to the last one.
                    // Example: a last extent of 1, an entry of 0.25 and renderRadiusX 100 give a
                    // 25 by 25 Viewbox around the canvas center; sizes are truncated to whole
                    // units.
                    double currentZoomFactor = m_vpExtents[i] / m_vpExtents[m_vpExtents.Length - 1];
                    Size renderSize = new Size( (int)(renderRadiusX * currentZoomFactor), (int)(renderRadiusY * currentZoomFactor) );

                    Rect sourceRect = new Rect(
                        canvasCenter.X - renderSize.Width / 2,
                        canvasCenter.Y - renderSize.Height / 2,
                        renderSize.Width,
                        renderSize.Height );

                    Mesh mesh = m_meshes[i];
                    mesh.Brush.Viewbox = sourceRect;
                }
                // Places the lens so its center sits over the canvas center in container
                // coordinates.
                m_magnifierView.SetMagnifierLocation( m_magnifierElement, new Point( magnifierCenter.X - magRadius, magnifierCenter.Y - magRadius ) );
            }
            else
            {
                DestroyMagnifierViewport();
            }
        }

        private void CreateMeshes()
        {
            // Magnification relative to the current canvas zoom; for example, settings zoom 8 at
            // canvas zoom 2 gives 4.
            double maxZoomValue = this.Settings.ZoomFactor / m_canvas.ZoomFactor;
            double innerRatio = Settings.InnerRatio;
            double normPower = Settings.NormPower;

            // Meshes are kept until the inner ratio, norm power or relative zoom changes, or until
            // they have been released.
            if( m_meshes == null || innerRatio != this.m_meshInnerRatio || normPower != this.m_meshNormPower
                || maxZoomValue != this.m_meshZoomFactor )
            {
                double outerRadius = 1.0;

                // Example: innerRatio 0.5 and maxZoomValue 4 give an inner radius of 0.125 of the
                // outer radius.
                double innerRadius = outerRadius * innerRatio / maxZoomValue;
                m_vpExtents = ZoomMapper.CalculateViewportExtents( innerRadius, outerRadius, 4 );

                // The mapper works in the camera's unit square, so its outer radius is 0.5 and its
                // inner radius is half the inner ratio.
                ZoomMapper zoomMapper = new ZoomMapper( new GaltaVan.NetMemProfiler.Visualization.Magnifier.SmoothStepFunction( 1000 ).Evaluate,
                    innerRatio * 0.5, 0.5, m_vpExtents, ZoomMapMode.Opaque );

                ModelVisual3D backgroundVisual = GenerateBackground( normPower, WpfAnimatedCanvas.ToWpfColor( m_canvas.DefaultAppearance.BackgroundColor ) );
                // Children are re-added in a fixed order: background, one mesh per texture, then
                // the light.
                m_magnifierViewport.Children.Clear();
                m_magnifierViewport.Children.Add( backgroundVisual );

                double magWidth = m_canvas.Container.TargetContainerBounds.Width;
                Visual roVisual = this.m_magnifierVisual;

                m_meshes = new Mesh[zoomMapper.NumTextures];
                for( int i = 0; i < m_meshes.Length; i++ )
                {
                    Mesh mesh = GenerateMesh( zoomMapper, i, magWidth, roVisual, normPower );
                    m_magnifierViewport.Children.Add( mesh.Visual3D );
                    m_meshes[i] = mesh;
                }

                m_magnifierViewport.Children.Add( m_lightVisual );
                m_magnifierViewport.Camera = this.m_camera;
                m_meshRadius = Radius;
                m_meshInnerRatio = innerRatio;
                m_meshNormPower = normPower;
                m_meshZoomFactor = maxZoomValue;
            }
        }

        private static ModelVisual3D GenerateBackground( double normPower, System.Windows.Media.Color backgroundColor )
        {
            // A ring centered on the camera's view point (0.5, 0.5), filled with a solid brush of
            // the canvas background color.
            RingBuilder ringBuilder = new RingBuilder( new Point( 0.5, 0.5 ), new Point( 0.5, 0.5 ), normPower );

            MeshData mesh = ringBuilder.CreateRing( 0, 0, .5, .5 );

            MeshBuilder meshBuilder = new MeshBuilder();
            meshBuilder.AddMesh( mesh );

            MeshGeometry3D mg3d = meshBuilder.CreateGeometry();
            DiffuseMaterial material = new DiffuseMaterial( new SolidColorBrush( backgroundColor ) );

            GeometryModel3D geoModel3D = new GeometryModel3D( mg3d, material );
            return new ModelVisual3D { Content = geoModel3D };
        }

        private static Mesh GenerateMesh( ZoomMapper zoomMapper, int indexTexture, double viewPortPixExtent, System.Windows.Media.Visual sourceVisual, double normPower )
        {
            MagnifierMeshBuilder meshBuilder = new MagnifierMeshBuilder( zoomMapper, normPower );
            double halfWidth = viewPortPixExtent * 0.5;

            double normalizingFactor = zoomMapper.OuterRadius / halfWidth; // Factor to normalize to -1 to +1
            MeshGeometry3D mg3d = MeshBuilder.CreateGeometry( meshBuilder.GenerateMesh( indexTexture ) );

            // Absolute units let UpdateMagnifier set the Viewbox in the source visual's own
            // coordinates; this initial Viewbox is replaced on every update.
            VisualBrush visualBrush = new VisualBrush( sourceVisual )
            {
                ViewboxUnits = BrushMappingMode.Absolute,
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect( 30, 4, 200, 200 ),
            };

            DiffuseMaterial material = new DiffuseMaterial( visualBrush );

            GeometryModel3D geoModel3D = new GeometryModel3D( mg3d, material );
            ModelVisual3D ret = new ModelVisual3D();
            ret.Content = geoModel3D;
            return new Mesh( visualBrush, ret );
        }

        /// <summary>
        /// Keeps the brush with its 3D visual so later updates can move the brush's Viewbox without
        /// rebuilding geometry.
        /// </summary>
        private class Mesh
        {
            internal readonly VisualBrush Brush;
            internal readonly ModelVisual3D Visual3D;

            internal Mesh( VisualBrush brush, ModelVisual3D visual3D )
            {
                this.Brush = brush;
                this.Visual3D = visual3D;
            }
        }

        /// <summary>
        /// Created on the first visible update. The zero-thickness Border is the element that gets
        /// sized to the lens diameter and positioned by the view.
        /// </summary>
        private void CreateMagnifierViewport()
        {
            if( m_magnifierViewport == null )
            {
                m_magnifierViewport = new System.Windows.Controls.Viewport3D();

                Border bdr = new Border();
                bdr.BorderBrush = Brushes.Black;
                bdr.BorderThickness = new Thickness( 0.0 );

                bdr.Child = m_magnifierViewport;
                m_magnifierElement = bdr;

                m_magnifierView.AddMagnifierVisual( m_magnifierElement );
            }
        }

        private void DestroyMagnifierViewport()
        {
            if( m_magnifierViewport != null )
            {
                m_magnifierViewport.Children.Clear();
                m_magnifierView.RemoveMagnifierVisual( m_magnifierElement );
                // Clearing m_meshes makes the next CreateMeshes rebuild into the new viewport.
                m_meshes = null; // Release textures
                m_magnifierViewport = null;
            }
        }

        /// <summary>
        /// Scales the rectangle's offset from the lens center and its size by the relative zoom;
        /// the result is never null.
        /// </summary>
        public override RectangleD? ToMagnifiedCanvas( RectangleD canvasRect )
        {
            PointD center = CenterPoint;
            double x = canvasRect.X - center.X;
            double y = canvasRect.Y - center.Y;

            double zoomFactor = Settings.ZoomFactor / m_canvas.ZoomFactor;

            return new RectangleD( center.X + x * zoomFactor, center.Y + y * zoomFactor, canvasRect.Width * zoomFactor, canvasRect.Height * zoomFactor );
        }

        /// <summary>
        /// Example: center (100, 100), point (110, 95), settings zoom 4 at canvas zoom 2 give
        /// factor 2 and the point (120, 90).
        /// </summary>
        public override PointD? ToMagnifiedCanvas( PointD canvasPt )
        {
            PointD center = CenterPoint;
            double x = canvasPt.X - center.X;
            double y = canvasPt.Y - center.Y;

            double zoomFactor = Settings.ZoomFactor / m_canvas.ZoomFactor;

            return new PointD( center.X + x * zoomFactor, center.Y + y * zoomFactor );
        }
    }
}
