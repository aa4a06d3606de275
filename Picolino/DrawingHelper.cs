/*
 * Builds named-target animations for storyboards and shrinks images to a pixel budget as JPEG
 * files. The opacity helpers fade from 0 to 1 or from 1 to 0, defaulting to half a second. The
 * rotation helper sets only the target name, so the caller supplies the target property.
 * ScaleImage uses scalePixelByWidth to choose a size, decodes the image smaller when needed,
 * writes it at quality 80, and returns the file's Uri.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Media.Imaging;
using Picolino;

namespace Picolino
{
    static class DrawingHelper
    {
        public static DoubleAnimation OpacityInAnimation(string target)
        {
            return OpacityInAnimation(target, TimeSpan.FromSeconds(0.5));
        }

        public static DoubleAnimation OpacityInAnimation(string target, TimeSpan time)
        {
            var OpOut = new DoubleAnimation();
            OpOut.From = 0;
            OpOut.To = 1;
            OpOut.Duration = new Duration(time);
            // The name is resolved in the name scope when the storyboard containing this animation
            // begins.
            Storyboard.SetTargetName(OpOut, target);
            Storyboard.SetTargetProperty(OpOut, new PropertyPath(UIElement.OpacityProperty));
            return OpOut;
        }

        public static DoubleAnimation ReverseRotationAnimation(string target, TimeSpan time)
        {
            DoubleAnimation OpOut = new DoubleAnimation();
            OpOut.From = 180;
            OpOut.To = -180;
            OpOut.Duration = new Duration(time);
            Storyboard.SetTargetName(OpOut, target);
            // No target property is set here, so Storyboard.SetTargetProperty must be called
            // before the animation runs.
            return OpOut;
        }

        public static DoubleAnimation OpacityOutAnimation(string target)
        {
            return OpacityOutAnimation(target, TimeSpan.FromSeconds(0.5));
        }

        public static DoubleAnimation OpacityOutAnimation(string target, TimeSpan time)
        {
            var OpOut = new DoubleAnimation();
            OpOut.From = 1;
            OpOut.To = 0;
            OpOut.Duration = new Duration(time);
            Storyboard.SetTargetName(OpOut, target);
            Storyboard.SetTargetProperty(OpOut, new PropertyPath(UIElement.OpacityProperty));
            return OpOut;
        }

        public static Uri ScaleImage(Uri uri, string outPutFile, int maxPixel)
        {
            var bmpImage = new BitmapImage(uri);
            // The budget is maxPixel pixels; for example, 2048x1536 with 1024*768 shrinks to 1024x768.
            var scaledSize = scalePixelByWidth(bmpImage.PixelWidth, bmpImage.PixelHeight, maxPixel);
            // The image is re-decoded only when its width must shrink; images within budget are
            // encoded at their original size.
            if (bmpImage.PixelWidth > scaledSize.Width)
            {
                bmpImage = new BitmapImage();
                bmpImage.BeginInit();
                // Only the width is given, so the decoder derives the height and keeps the aspect
                // ratio.
                bmpImage.DecodePixelWidth = (int)scaledSize.Width;
                bmpImage.UriSource = uri;
                bmpImage.EndInit();
            }
            // FileMode.Create overwrites any existing file at this path.
            using (var fileStream = new System.IO.FileStream(outPutFile, System.IO.FileMode.Create))
            {
                var encoder = new JpegBitmapEncoder();
                encoder.FlipHorizontal = false;
                encoder.FlipVertical = false;
                encoder.QualityLevel = 80;
                encoder.Rotation = Rotation.Rotate0;
                encoder.Frames.Add(BitmapFrame.Create(bmpImage));
                encoder.Save(fileStream);
            }
            // The Uri constructor needs an absolute path here.
            return new Uri(outPutFile);
        }

        static Size scalePixelByWidth(double width, double height, int maxPixel)
        {
            // The ratio is fixed from the original size, so the shape is kept while width drops
            // one pixel at a time. For example, 4x3 with budget 6 goes 4x3 (12), then 3x2.25
            // (6.75), and ends at 2x1.5 (3).
            var ratio = height / width;
            // An image already within budget comes back unchanged.
            while (width * height > maxPixel)
            {
                width -= 1;
                height = width * ratio;
            }
            return new Size(width, height);
        }
    }
}
