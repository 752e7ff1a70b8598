/*
 * Loads, resizes, crops, thumbnails and saves GDI+ bitmaps, and checks file extensions and MIME
 * types against fixed lists of image formats. A static constructor looks up the JPEG encoder and
 * builds quality settings once, and the save methods share them. The file-path overloads open a
 * Bitmap, pass it to the matching Bitmap overload and dispose it afterwards. RecalcImageSize
 * supplies the fitted size that SaveResize and CreateThumbnail use, and CreateSquareThumbnail
 * crops the centre square through CropBitmap before scaling. The save and thumbnail methods catch
 * exceptions and return false or null, some after logging them, while CropBitmap and
 * MakeBlackAndWhite let exceptions through.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace SelnoVan
{
    public class ImageUtils
    {
        /// <summary>
        /// JPEG encoder found in the static constructor and used by every JPEG save here; it stays
        /// null if GDI+ lists no encoder with the image/jpeg MIME type.
        /// </summary>
        public static ImageCodecInfo ICIEncJpeg;
        /// <summary>
        /// Quality 60 settings that CreateSquareThumbnail uses when it writes its JPEG file.
        /// </summary>
        public static EncoderParameters _DefThumbEP;
        /// <summary>
        /// Ready-made single-parameter JPEG quality settings for 50, 60, 70, 80 and 90, each built
        /// once in the static constructor.
        /// </summary>
        public static EncoderParameters EPQuality50;
        public static EncoderParameters EPQuality60;
        public static EncoderParameters EPQuality70;
        public static EncoderParameters EPQuality80;
        public static EncoderParameters EPQuality90;

        static ImageUtils()
        {
            // Every encoder is checked, so if more than one reported image/jpeg, the last one
            // listed would be kept.
            ImageCodecInfo[] ices = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo ice in ices)
            {
                if (ice.MimeType == "image/jpeg")
                    ICIEncJpeg = ice;
            }

            _DefThumbEP = new EncoderParameters(1);
            _DefThumbEP.Param[0] = new EncoderParameter(Encoder.Quality, 60L);

            EPQuality50 = new EncoderParameters(1);
            EPQuality50.Param[0] = new EncoderParameter(Encoder.Quality, 50L);
            EPQuality60 = new EncoderParameters(1);
            EPQuality60.Param[0] = new EncoderParameter(Encoder.Quality, 60L);
            EPQuality70 = new EncoderParameters(1);
            EPQuality70.Param[0] = new EncoderParameter(Encoder.Quality, 70L);
            EPQuality80 = new EncoderParameters(1);
            EPQuality80.Param[0] = new EncoderParameter(Encoder.Quality, 80L);
            EPQuality90 = new EncoderParameters(1);
            EPQuality90.Param[0] = new EncoderParameter(Encoder.Quality, 90L);
        }

        public static bool IsKnownImageExtension(string fileExt)
        {
            // A null result from TrimLower counts as not an image.
            fileExt = StringUtils.TrimLower(fileExt);
            if (fileExt == null)
                return false;

            // Only one leading dot is dropped, so ".jpg" and "jpg" both match while "..jpg" does
            // not.
            if (fileExt.StartsWith("."))
                fileExt = fileExt.Substring(1);

            switch (fileExt)
            {
                case "jpg":
                case "jpeg":
                case "jpe":
                case "jp2":
                case "png":
                case "bmp":
                case "gif":
                case "tif":
                case "tiff":
                    {
                        return true;
                    }
            }

            return false;
        }

        public static bool IsKnownImageMIMEType(string contentType)
        {
            contentType = StringUtils.TrimLower(contentType);
            if (contentType == null)
                return false;

            // The list includes nonstandard aliases such as image/jpg, image/x-png and
            // image/pjpeg; parameters are not stripped, so "image/png; q=1" does not match.
            switch (contentType)
            {
                case "image/jpg":
                case "image/jpeg":
                case "image/bmp":
                case "image/x-ms-bmp":
                case "image/png":
                case "image/x-png":
                case "image/pjpeg":
                case "image/tif":
                case "image/tiff":
                case "image/gif":
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the metadata property items of bmOrig onto bmTarget one at a time.
        /// </summary>
        public static void CopyExif(Bitmap bmOrig, Bitmap bmTarget)
        {
            if (bmOrig.PropertyItems == null || bmOrig.PropertyItems.Length == 0)
                return;

            // copy exif
            foreach (PropertyItem piOrig in bmOrig.PropertyItems)
            {
                // A property that the target rejects is logged with its id, length, type and
                // value, and the loop goes on with the next one.
                try
                {
                    bmTarget.SetPropertyItem(piOrig);
                }
                catch (Exception error)
                {
                    Log.Exception(error, piOrig.Id, piOrig.Len, piOrig.Type, piOrig.Value);
                }
            }
        }

        /// <summary>
        /// Saves bmOrig to newFile, scaled down to fit within maxWidth by maxHeight while keeping
        /// its aspect ratio. On return, maxWidth and maxHeight hold the size that was written. It
        /// returns false if anything throws, and bmOrig stays with the caller.
        /// </summary>
        public static bool SaveResize(Bitmap bmOrig, string newFile,
                ref int maxWidth, ref int maxHeight, ImageFormat imageFormat, int quality)
        {
            int width = bmOrig.Width;
            int height = bmOrig.Height;
            EncoderParameters parameters;
            // RecalcImageSize shrinks width and height in place only when a side exceeds its
            // limit; a false result means the original is written at its own size.
            if (!RecalcImageSize(ref width, ref height, maxWidth, maxHeight))
            {
                // no resize needed
                try
                {
                    maxWidth = bmOrig.Width;
                    maxHeight = bmOrig.Height;
                    // With no format given, Image.Save(string) chooses the encoder itself.
                    if (imageFormat == null)
                    {
                        bmOrig.Save(newFile);
                    }
                    else if (imageFormat.Guid == ImageFormat.Jpeg.Guid)
                    {
                        // JPEG quality is clamped to 50..100, so 30 becomes 50 and 120 becomes
                        // 100; other formats ignore quality.
                        if (quality < 50)
                            quality = 50;
                        else if (quality > 100)
                            quality = 100;

                        parameters = new EncoderParameters(1);
                        parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                        // The original bitmap keeps its own property items, so this path needs no
                        // CopyExif.
                        bmOrig.Save(newFile, ICIEncJpeg, parameters);
                    }
                    else
                    {
                        bmOrig.Save(newFile, imageFormat);
                    }
                }
                catch
                {
                    return false;
                }
                return true;
            }

            // resize image
            maxWidth = width;
            // maxWidth and maxHeight are overwritten with the scaled size before drawing, so they
            // hold it even when saving below fails.
            maxHeight = height;
            Bitmap bmNew = null;
            Graphics gfx = null;
            try
            {
                // A bitmap created from a size alone has no property items, which is why each save
                // below calls CopyExif first.
                bmNew = new Bitmap(width, height);
                gfx = Graphics.FromImage(bmNew);
                gfx.DrawImage(bmOrig, 0, 0, width, height);
                gfx.PixelOffsetMode = PixelOffsetMode.HighQuality; // visually better, but performance?
                gfx.CompositingQuality = CompositingQuality.HighQuality;
                gfx.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gfx.DrawImage(bmOrig, 0, 0, width, height);
                if (imageFormat != null)
                {
                    if (imageFormat.Guid == ImageFormat.Jpeg.Guid)
                    {
                        if (quality < 50)
                            quality = 50;
                        else if (quality > 100)
                            quality = 100;

                        parameters = new EncoderParameters(1);
                        parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                        CopyExif(bmOrig, bmNew);
                        bmNew.Save(newFile, ICIEncJpeg, parameters);
                    }
                    else
                    {
                        CopyExif(bmOrig, bmNew);
                        bmNew.Save(newFile, imageFormat);
                    }
                }
                else
                {
                    CopyExif(bmOrig, bmNew);
                    bmNew.Save(newFile);
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                // Both GDI+ objects are disposed whether saving worked or not; bmOrig belongs to
                // the caller and is left alone.
                if (bmNew != null)
                    bmNew.Dispose();
                bmNew = null;
                if (gfx != null)
                    gfx.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Opens origFile, hands it to the Bitmap overload and always disposes it; a file that
        /// cannot be opened gives false, and in that case the ref sizes are not changed.
        /// </summary>
        public static bool SaveResize(string origFile, string newFile, ref int maxWidth, ref int maxHeight, ImageFormat imageFormat, int quality)
        {
            Bitmap bmOrig = null;
            try
            {
                bmOrig = new Bitmap(origFile);
                return SaveResize(bmOrig, newFile, ref maxWidth, ref maxHeight, imageFormat, quality);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (bmOrig != null)
                    bmOrig.Dispose();
                bmOrig = null;
            }
        }

        /// <summary>
        /// Returns a new bitmap scaled to fit within maxWidth by maxHeight, or null after logging
        /// any failure; the caller owns the result and must dispose it.
        /// </summary>
        public static Bitmap CreateThumbnail(string origFile, int maxWidth, int maxHeight)
        {
            Bitmap bmOrig = null;
            try
            {
                bmOrig = new Bitmap(origFile);

                int width = bmOrig.Width;
                int height = bmOrig.Height;
                // The return value is ignored: when no shrink is needed, width and height keep the
                // original size, so the thumbnail comes out full size.
                RecalcImageSize(ref width, ref height, maxWidth, maxHeight);

                // GetThumbnailImage returns a separate image, so disposing bmOrig in the finally
                // block leaves the result usable.
                return (Bitmap)bmOrig.GetThumbnailImage(width, height, null, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return null;
            }
            finally
            {
                if (bmOrig != null)
                    bmOrig.Dispose();
                bmOrig = null;
            }
        }

        /// <summary>
        /// Returns a width-by-width bitmap of the centred square of bmOrig, or null after logging a
        /// failure. bmOrig is not changed and stays with the caller, and the result belongs to the
        /// caller.
        /// </summary>
        public static Bitmap CreateSquareThumbnail(Bitmap bmOrig, int width)
        {
            Bitmap bmCopy = null;
            Bitmap bmThumb = null;
            Bitmap bmTemp = null;
            try
            {
                // An image that is already square is scaled directly, with no crop.
                if (bmOrig.Width == bmOrig.Height)
                {
                    bmCopy = (Bitmap)bmOrig.GetThumbnailImage(width, width, null, IntPtr.Zero);
                    // Moving the result into bmTemp and clearing bmCopy keeps the finally block
                    // from disposing the bitmap being returned.
                    bmTemp = bmCopy;
                    bmCopy = null;
                    return bmTemp;
                }

                int x1, x2, y1, y2;
                // Landscape example: 800x600 gives dx 200, so columns 100 to 700 and all rows are
                // kept; 801x600 gives x1 100 and x2 700, so the odd extra column is dropped on the
                // right.
                if (bmOrig.Width > bmOrig.Height)
                {
                    y1 = 0;
                    y2 = bmOrig.Height;

                    int dx = bmOrig.Width - bmOrig.Height;
                    x1 = dx / 2;
                    x2 = x1 + bmOrig.Height;
                }
                else
                {
                    // Portrait works the same way on the vertical axis, so 600x800 keeps rows 100
                    // to 700.
                    x1 = 0;
                    x2 = bmOrig.Width;
                    
                    int dy = bmOrig.Height - bmOrig.Width;
                    y1 = dy / 2;
                    y2 = y1 + bmOrig.Width; 
                }

                // make a copy of the original so we don't do bad thing to client that passed over the original
                bmCopy = new Bitmap(bmOrig);
                // CropBitmap disposes the bitmap it is given and stores the cropped one back in
                // bmCopy, so the finally block disposes the cropped copy.
                CropBitmap(ref bmCopy, x1, y1, x2, y2);
                bmThumb = (Bitmap)bmCopy.GetThumbnailImage(width, width, null, IntPtr.Zero);

                // Same handoff as the square case, so the finally block does not dispose the
                // returned thumbnail.
                bmTemp = bmThumb;
                bmThumb = null;
                return bmTemp;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                return null;
            }
            finally
            {
                if (bmCopy != null)
                    bmCopy.Dispose();
                bmCopy = null;
                if (bmThumb != null)
                    bmThumb.Dispose();
                bmThumb = null;
            }
        }

        /// <summary>
        /// Writes the square thumbnail as a quality 60 JPEG to thumbFile. It returns false if the
        /// thumbnail could not be made, or if saving threw, in which case the error is logged with
        /// the file name.
        /// </summary>
        public static bool CreateSquareThumbnail(Bitmap bmOrig, string thumbFile, int width)
        {
            Bitmap bmThumb = null;
            try
            {
                bmThumb = CreateSquareThumbnail(bmOrig, width);
                if (bmThumb == null)
                    return false;

                bmThumb.Save(thumbFile, ICIEncJpeg, _DefThumbEP);
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, thumbFile);
                return false;
            }
            finally
            {
                if (bmThumb != null)
                    bmThumb.Dispose();
                bmThumb = null;
            }
        }

        /// <summary>
        /// Opens origFile and disposes it after the Bitmap overload has written the thumbnail; an
        /// unreadable file gives false without logging.
        /// </summary>
        public static bool CreateSquareThumbnail(string origFile, string thumbFile, int width)
        {
            Bitmap bmOrig = null;
            try
            {
                bmOrig = new Bitmap(origFile);
                return CreateSquareThumbnail(bmOrig, thumbFile, width);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (bmOrig != null)
                    bmOrig.Dispose();
                bmOrig = null;
            }
        }

        /// <returns>true if resize needed, false otherwise</returns>
        public static bool RecalcImageSize(ref int width, ref int height, int maxWidth, int maxHeight)
        {
            // Scales both sides by the smaller ratio among the sides that exceed their limit,
            // keeping the aspect ratio. For example, 1600x1200 into 800x800 gives ratios 0.5 and
            // 0.667; 0.5 is kept, giving 800x600. A side equal to its limit does not count as too
            // large.
            double rat = 1;
            if (width > maxWidth)
            {
                rat = ((double)maxWidth) / width;
                if (height > maxHeight)
                {
                    double rat2 = ((double)maxHeight) / height;
                    if (rat > rat2)
                        rat = rat2;
                }
            }
            else
            {
                if (height > maxHeight)
                {
                    rat = ((double)maxHeight) / height;
                }
                else
                {
                    return false;
                }
            }

            // Casting truncates, so 1000x333 fitted to a width of 500 gives 0.5 * 333 = 166.5,
            // stored as 166.
            width = (int)(rat * width);
            height = (int)(rat * height);
            return true;
        }

        /// <summary>
        /// Crops bmOrig to columns x1..x2 and rows y1..y2, with x2 and y2 exclusive; the corners
        /// may come in either order and are clamped to the image. On success the caller's bitmap is
        /// disposed and replaced through ref. It returns false, leaving bmOrig untouched, when the
        /// box is empty or covers the whole image. Exceptions are not caught.
        /// </summary>
        public static bool CropBitmap(ref Bitmap bmOrig, int x1, int y1, int x2, int y2)
        {
            if (x1 == x2 || y1 == y2)
                return false;

            // x2 and y2 lie just past the crop, so they may reach Width and Height.
            int max_x = bmOrig.Width;
            int max_y = bmOrig.Height;
            int temp;
            // Swapping puts the corners in order, so (10, 0, 2, 5) becomes columns 2 to 10.
            if (x1 > x2)
            {
                temp = x1;
                x1 = x2;
                x2 = temp;
            }
            if (y1 > y2)
            {
                temp = y1;
                y1 = y2;
                y2 = temp;
            }
            // Clamping keeps the source rectangle inside the image, so a negative x1 becomes 0 and
            // an x2 past the edge becomes Width.
            if (x1 < 0)
                x1 = 0;
            if (x2 > max_x)
                x2 = max_x;
            if (y1 < 0)
                y1 = 0;
            if (y2 > max_y)
                y2 = max_y;

            if (x1 <= 0 && y1 <= 0 && x2 >= max_x && y2 >= max_y) 	// don't do anything if the crop matches the full image
                return false;

            int width = x2 - x1;
            int height = y2 - y1;

            Rectangle srcRect = new Rectangle(x1, y1, width, height);
            Rectangle dstRect = new Rectangle(0, 0, width, height);

            Bitmap bmCropped = null;
            Graphics gfx = null;
            try
            {
                // Keeps the source pixel format, except an indexed one, which Graphics cannot draw on.
                bmCropped = new Bitmap(width, height, (bmOrig.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : bmOrig.PixelFormat);
                gfx = Graphics.FromImage(bmCropped);
                gfx.DrawImage(bmOrig, dstRect, srcRect, GraphicsUnit.Pixel);

                // The old bitmap is disposed here and the cropped one moves into the caller's
                // variable; clearing bmCropped keeps the finally block from disposing it.
                bmOrig.Dispose();
                bmOrig = null;
                bmOrig = bmCropped;
                bmCropped = null;
            }
            finally
            {
                if (bmCropped != null)
                    bmCropped.Dispose();
                bmCropped = null;
                if (gfx != null)
                    gfx.Dispose();
                gfx = null;
            }
            return true;
        }

        /// <summary>
        /// Turns bm gray in place, one pixel at a time through GetPixel and SetPixel.
        /// </summary>
        public static void MakeBlackAndWhite(Bitmap bm)
        {
            for (int x = 0; x < bm.Width; x++)
            {
                for (int y = 0; y < bm.Height; y++)
                {
                    Color clr = bm.GetPixel(x, y);
                    // GetBrightness is the HSL lightness, (max + min) / 2 of the channels on a
                    // 0..1 scale; for (200, 100, 0) it is about 0.392, giving val 100.
                    int val = (int)(255 * clr.GetBrightness());
                    // The three-argument FromArgb sets alpha to 255, so transparent pixels become
                    // opaque.
                    clr = Color.FromArgb(val, val, val);
                    bm.SetPixel(x, y, clr);
                }
            }
        }

    }
}
