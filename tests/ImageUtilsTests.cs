/*
 * Checks the size arithmetic of ImageUtils with worked numbers, then saving resized, square
 * thumbnails, cropping with corners in any order, and the lists of known image types.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using NUnit.Framework;

namespace SelnoVan.Tests
{
	[TestFixture]
	public class ImageUtilsTests
	{
		private static Size Recalc(int width, int height, int maxWidth, int maxHeight, bool resize)
		{
			// The return value says whether the size had to change; width and height come back
			// through ref.
			Assert.AreEqual(resize, ImageUtils.RecalcImageSize(ref width, ref height, maxWidth, maxHeight));
			return new Size(width, height);
		}

		[Test]
		public void RecalcImageSizeKeepsTheAspectWithinBothBounds()
		{
			// 1024 / 4000 = 0.256, which scales 3000 to 768.
			Assert.AreEqual(new Size(1024, 768), Recalc(4000, 3000, 1024, 1024, true));
			// Height is the tighter bound here: 400 / 4000 = 0.1, so the width becomes 300.
			Assert.AreEqual(new Size(300, 400), Recalc(3000, 4000, 1000, 400, true));
			// 1000 / 3000 scales 100 to 33.3, which is kept as 33.
			Assert.AreEqual(new Size(33, 1000), Recalc(100, 3000, 1000, 1000, true));
			// A size that sits exactly on both bounds is left alone and reports false.
			Assert.AreEqual(new Size(500, 400), Recalc(500, 400, 500, 400, false));
		}

		[Test]
		public void SaveResizeWritesWithinTheBounds()
		{
			string file = Path.Combine(Site.TempDir(), "r.png");
			int maxWidth = 100, maxHeight = 100;
			using (Bitmap bm = new Bitmap(400, 200))
				Assert.IsTrue(ImageUtils.SaveResize(bm, file, ref maxWidth, ref maxHeight, ImageFormat.Png, 0));

			// The ref bounds come back as the size actually written: 400 × 200 scaled by a quarter
			// to fit 100 wide gives 100 × 50.
			Assert.AreEqual(new Size(100, 50), new Size(maxWidth, maxHeight));
			using (Image saved = Image.FromFile(file))
				Assert.AreEqual(new Size(100, 50), saved.Size);
		}

		[Test]
		public void SquareThumbnailIsWidthByWidth()
		{
			// Wide and tall sources alike must give a 50 × 50 thumbnail.
			foreach (Size size in new Size[] { new Size(400, 300), new Size(300, 400) })
			{
				using (Bitmap bm = new Bitmap(size.Width, size.Height))
				using (Bitmap thumb = ImageUtils.CreateSquareThumbnail(bm, 50))
					Assert.AreEqual(new Size(50, 50), thumb.Size);
			}
		}

		[Test]
		public void CropBitmapTakesCornersInAnyOrderAndRefusesTheWholeImage()
		{
			Bitmap bm = new Bitmap(100, 100);
			// Corners past every edge reach the whole image, which is refused with false and
			// leaves the bitmap as it was.
			Assert.IsFalse(ImageUtils.CropBitmap(ref bm, -5, 200, 200, -5));
			Assert.AreEqual(new Size(100, 100), bm.Size);

			// The corners (80,70) and (10,20), given largest first, still span 70 × 50.
			Assert.IsTrue(ImageUtils.CropBitmap(ref bm, 80, 70, 10, 20));
			Assert.AreEqual(new Size(70, 50), bm.Size);
			bm.Dispose();

			Bitmap indexed = new Bitmap(20, 20, PixelFormat.Format8bppIndexed);
			// An indexed 8-bit bitmap can be cropped as well.
			Assert.IsTrue(ImageUtils.CropBitmap(ref indexed, 0, 0, 10, 10));
			Assert.AreEqual(new Size(10, 10), indexed.Size);
			indexed.Dispose();
		}

		[Test]
		public void KnownImageTypesIgnoreCaseAndDot()
		{
			Assert.IsTrue(ImageUtils.IsKnownImageExtension(".JPG"));
			Assert.IsTrue(ImageUtils.IsKnownImageExtension("tiff"));
			Assert.IsFalse(ImageUtils.IsKnownImageExtension(".txt"));
			Assert.IsFalse(ImageUtils.IsKnownImageExtension(null));
			Assert.IsTrue(ImageUtils.IsKnownImageMIMEType(" Image/PJPEG "));
			Assert.IsFalse(ImageUtils.IsKnownImageMIMEType("text/plain"));
			Assert.IsFalse(ImageUtils.IsKnownImageMIMEType(null));
		}
	}
}
