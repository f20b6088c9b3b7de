/*
 * Turns each annotation series' updated samples into vertical-line chart annotations, one per
 * sample, placed at the sample's timestamp and labelled with its text. Each pass reuses the
 * annotation stored under the same (series, index) key from the previous pass when
 * UpdateAnnotation can retarget it, and otherwise creates a new one. The new dictionary then
 * replaces the old, so annotations for samples no longer present are dropped. The full list is
 * pushed into generatedAnnotations in one bulk update.
 */
using System.Collections.Generic;
using SciChart.Charting.Visuals.Annotations;
using System.Windows.Media;
using GaltaVan.Collections;
using System.Windows;
using GaltaVan.MemProfiler.RealTime.Series;
using GaltaVan.Profiler.RealTime.Series;
using GaltaVan.Threading;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    internal class SciChartAnnotationsBuilder : AnnotationsBuilder
    {
        private readonly BulkObservableCollection<AnnotationBase> generatedAnnotations;
        /// <summary>
        /// Holds the annotations from the previous pass; it is replaced wholesale at the end of
        /// each UpdateAnnotations call.
        /// </summary>
        Dictionary<AnnotationKey, AnnotationBase> annotationsDictionary = new Dictionary<AnnotationKey, AnnotationBase>();

        public SciChartAnnotationsBuilder(BulkObservableCollection<AnnotationBase> generatedAnnotations, RealTimeSeriesUpdater seriesUpdater, ISyncContextEx syncContext)
            : base(seriesUpdater, syncContext)
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(generatedAnnotations, nameof(generatedAnnotations));
            this.generatedAnnotations = generatedAnnotations;
        }

        protected override void UpdateAnnotations()
        {
            List<AnnotationBase> newAnnotations = new List<AnnotationBase>();
            Dictionary<AnnotationKey, AnnotationBase> newAnnotationsDictionary = new Dictionary<AnnotationKey, AnnotationBase>();

            foreach(AnnotationSeriesInfo seriesInfo in this.AnnotationSeries)
            {
                var series = seriesInfo.AnnotationSeries;
                
                // UpdatedCount and the samples are read inside the series' read scope, after
                // Update(false) has been called.
                using (series.EnterRead())
                {
                    series.Update(false);
                    int targetCount = series.UpdatedCount;
                    for(int i = 0; i < targetCount; i++)
                    {
                        var item = series.GetUpdatedSample(i);
                        // The key uses the sample's position, not its identity. If a series drops
                        // its first sample, the annotation at index 0 is retargeted to the sample
                        // that was at index 1.
                        var key = new AnnotationKey(seriesInfo, i);

                        if (!this.annotationsDictionary.TryGetValue(key, out AnnotationBase annotation))
                        {
                            annotation = this.CreateAnnotation(seriesInfo, item, key);
                        }
                        else if(!this.UpdateAnnotation(annotation, seriesInfo, item))
                        {
                            annotation = this.CreateAnnotation(seriesInfo, item, key);
                        }

                        newAnnotationsDictionary.Add(key, annotation);
                        newAnnotations.Add(annotation);

                    }
                }
            }

            this.annotationsDictionary = newAnnotationsDictionary;
            // The complete new list goes in at once rather than item by item.
            this.generatedAnnotations.Update(newAnnotations);
        }

        /// <summary>
        /// Only a vertical line with exactly one label, the shape CreateAnnotation builds, is
        /// updated in place; any other annotation returns false.
        /// </summary>
        protected bool UpdateAnnotation(AnnotationBase annotation, AnnotationSeriesInfo seriesInfo, TimedSample<string> item)
        {
            if(annotation is VerticalLineAnnotation line
                && line.AnnotationLabels.Count == 1)
            {
                line.X1 = line.X2 = item.TimeStamp;
                // A new brush is made only when the stroke is not a solid brush or its color
                // differs, so unchanged series keep their existing brush.
                if(!(line.Stroke is SolidColorBrush brush) || (brush.Color != seriesInfo.Color))
                {
                    line.Stroke = new SolidColorBrush(seriesInfo.Color);
                }

                // Secondary series are drawn at half opacity, matching CreateAnnotation.
                line.Opacity = seriesInfo.IsSecondary ? 0.5 : 1;
                line.AnnotationLabels[0].Text = item.Value;

                return true;
            }

            return false;
        }

        protected AnnotationBase CreateAnnotation(AnnotationSeriesInfo seriesInfo, TimedSample<string> item, AnnotationKey key)
        {
            // RelativeY with Y1 = 0 and Y2 = 1 makes the line span the full chart height, and Tag
            // keeps the key on the annotation.
            var line = new VerticalLineAnnotation
            {
                X1 = item.TimeStamp,
                X2 = item.TimeStamp,
                ShowLabel = true,
                XAxisId = seriesInfo.XAxisId,
                YAxisId = seriesInfo.YAxisId,
                Opacity = seriesInfo.IsSecondary ? 0.5 : 1,
                CoordinateMode = AnnotationCoordinateMode.RelativeY,
                Y1 = 0,
                Y2 = 1,
                Stroke = new SolidColorBrush(seriesInfo.Color),
                StrokeThickness = 2,
                AnnotationCanvas = AnnotationCanvas.AboveChart,
                Tag = key,
                FontSize = 12,
                FontWeight = FontWeights.Bold
            };
            var label = line.AddLabel();
            label.Text = item.Value;
            label.LabelPlacement = LabelPlacement.TopLeft;
            // Rotating the label by 270 degrees makes it run vertically along the line from its
            // top-left corner.
            label.RotationAngle = 270;

            return line;
        }
    }

}
