/*
 * Holds the settings for snapshot capture and looks up GDI+ image encoders. SnapperSettings stores
 * an encoder choice, size limits, a millisecond delay and a JPEG quality, and Clone gives an
 * independent copy of them. ImageEncoders finds the JPEG and PNG codecs by MIME type on first use
 * and keeps them in static fields for later reads.
 */
using System;
using System.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Welmetia.Core;

namespace SolneLio.DesktopSharing
{
    /// <summary>
    /// Marked serializable so the private fields below can be written out and read back by a
    /// serialization formatter.
    /// </summary>
    [Serializable]
    public class SnapperSettings : ICloneable
    {
        /// <summary>
        /// Defaults: JPEG encoding at quality 60, a 1024 by 768 size limit and a delay of 2000
        /// milliseconds.
        /// </summary>
        SnapperEncoder encoder = SnapperEncoder.Jpeg;
        int maxWidth = 1024;
        int maxHeight = 768;
        int millisecondDelay = 2000;
        int jpegQuality = 60;

        public SnapperSettings()
        {

        }

        public SnapperEncoder Encoder
        {
            get { return encoder; }
            set { encoder = value; }
        }

        public int MaxWidth
        {
            get { return maxWidth; }
            set { maxWidth = value; }
        }

        public int MaxHeight
        {
            get { return maxHeight; }
            set { maxHeight = value; }
        }

        public int MillisecondDelay
        {
            get { return millisecondDelay; }
            set { millisecondDelay = value; }
        }

        public int JpegQuality
        {
            get { return jpegQuality; }
            set { jpegQuality = value; }
        }

        /// <summary>
        /// Copies all five fields straight into a new instance, so later setter calls on either
        /// object leave the other unchanged.
        /// </summary>
        public object Clone()
        {
            SnapperSettings settings = new SnapperSettings();

            settings.encoder = encoder;
            settings.maxWidth = maxWidth;
            settings.maxHeight = maxHeight; 
            settings.millisecondDelay = millisecondDelay;
            settings.jpegQuality = jpegQuality;

            return settings;
        }
    }

    public class ImageEncoders
    {
        /// <summary>
        /// Each field is null until a lookup finds a matching codec.
        /// </summary>
        static ImageCodecInfo s_jpegEncoder = null;
        static ImageCodecInfo s_pngEncoder = null;


        public static ImageCodecInfo JpegEncoder
        {
            get
            {
                // If no installed encoder matches, null is stored and returned, so the search runs
                // again on the next read.
                if (s_jpegEncoder == null)
                {
                    string mimeType = "image/jpeg";
                    ImageCodecInfo info = null;

                    foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
                    {
                        // The string equality test is exact and case-sensitive.
                        if (codec.MimeType == mimeType)
                        {
                            info = codec;
                            break;
                        }
                    }

                    s_jpegEncoder = info;
                }

                return s_jpegEncoder;
            }
        }

        public static ImageCodecInfo PngEncoder
        {
            get
            {
                // Same lazy lookup as JpegEncoder, keyed on the PNG MIME type.
                if (s_pngEncoder == null)
                {
                    string mimeType = "image/png";
                    ImageCodecInfo info = null;

                    foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
                    {
                        if (codec.MimeType == mimeType)
                        {
                            info = codec;
                            break;
                        }
                    }

                    s_pngEncoder = info;
                }

                return s_pngEncoder;
            }
        }
    }
}
