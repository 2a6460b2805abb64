/*
 * Renders the current view of a picture set into a BMP memory stream and tracks which page and
 * layout are showing. GetPageBitmapStream first moves the page index as the turn request asks,
 * then chooses a layout. In single mode it shows one page. In a portrait target it shows either a
 * whole portrait page or one half of a landscape page (START or END). In a landscape target it
 * pairs two portrait pages side by side, or else shows one page. Static helpers crop, scale to fit
 * and join bitmaps, and ltor decides which side counts as the start.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using System.Drawing.Imaging;

namespace PictureSetViewLite
{
	/// <summary>
	/// page and pageType carry state between calls, and each GetPageBitmapStream call updates them.
	/// </summary>
	public class PageBitmap
	{
		public int page;
		public PageType pageType;

		public PageBitmap(int page, PageType pageType)
		{
			this.page = page;
			this.pageType = pageType;
		}

		private bool isPortrait(int width, int height)
		{
			return height > width;
		}

		/// <summary>
		/// width and height are the target area, and its shape picks the mode. Returns null when
		/// there is no pool or file, or when the turn would pass either end.
		/// </summary>
		public MemoryStream GetPageBitmapStream(BitmapPool pool, PageTurnRequest turn, int width, int height, bool ltor, bool single)
		{
			if (pool == null || pool.IsFileExist() == false)
				return null;
			if (single) {
				// In single mode NEXT and NEXT_ONE both step one page, and CURRENT keeps the page.
				if (turn == PageTurnRequest.NEXT ||
					turn == PageTurnRequest.NEXT_ONE) {
					if (page + 1 >= pool.GetCount())
						return null;
					page++;
				} else if (turn == PageTurnRequest.PREV ||
					turn == PageTurnRequest.PREV_ONE) {
					if (page - 1 < 0)
						return null;
					page--;
				}
				Bitmap bitmap = pool.GetNth(page);
				pageType = PageType.ONE;
				return GetOneBitmapStream(bitmap, width, height);
			}
			if (isPortrait(width, height)) {
				// From a START half (or NONE), NEXT keeps the page, so the END half of the same
				// page is shown below.
				if (turn == PageTurnRequest.NEXT) {
					if (pageType == PageType.ONE ||
						pageType == PageType.TWO ||
						pageType == PageType.END) {
						if (page + 1 >= pool.GetCount())
							return null;
						page++;
					}
				} else if(turn == PageTurnRequest.NEXT_ONE) {
					if (page + 1 >= pool.GetCount())
						return null;
					page++;
				} else if (turn == PageTurnRequest.PREV) {
					// From an END half, PREV keeps the page, so the START half is shown.
					if (pageType == PageType.ONE ||
						pageType == PageType.TWO ||
						pageType == PageType.START) {
						if (page - 1 < 0)
							return null;
						page--;
					}
				} else if (turn == PageTurnRequest.PREV_ONE) {
					if (page - 1 < 0)
						return null;
					page--;
				}
				Bitmap bitmap = pool.GetNth(page);
				if (bitmap == null) {
					pageType = PageType.ONE;
					return null;
				}
				if (isPortrait(bitmap.Size.Width, bitmap.Size.Height)) {
					pageType = PageType.ONE;
					return GetOneBitmapStream(bitmap, width, height);
				} else {
					// CURRENT keeps an END half. Any other state, including the NONE set by a
					// jump, shows START.
					if (turn == PageTurnRequest.CURRENT) {
						if (pageType == PageType.END) {
							pageType = PageType.END;
							return GetEndBitmapStream(bitmap, width, height, ltor);
						} else {
							pageType = PageType.START;
							return GetStartBitmapStream(bitmap, width, height, ltor);
						}
					} else if (turn == PageTurnRequest.NEXT || turn == PageTurnRequest.NEXT_ONE) {
						// Example: START on a landscape page, NEXT gives END on the same page;
						// NEXT again moves on and gives START of the next page. NEXT_ONE always
						// lands on START.
						if (pageType == PageType.START && turn != PageTurnRequest.NEXT_ONE) {
							pageType = PageType.END;
							return GetEndBitmapStream(bitmap, width, height, ltor);
						} else {
							pageType = PageType.START;
							return GetStartBitmapStream(bitmap, width, height, ltor);
						}

					} else {
						// PREV from START moves back and shows the END half of a landscape page,
						// while PREV_ONE always shows START.
						if (pageType == PageType.END || turn == PageTurnRequest.PREV_ONE) {
							pageType = PageType.START;
							return GetStartBitmapStream(bitmap, width, height, ltor);
						} else {
							pageType = PageType.END;
							return GetEndBitmapStream(bitmap, width, height, ltor);
						}
					}
				}
			} else {
				bool singlePage = false;
				// After a pair, NEXT skips both pages: showing 3 and 4 moves to 5.
				if (turn == PageTurnRequest.NEXT) {
					if (pageType == PageType.TWO) {
						if (page + 2 >= pool.GetCount())
							return null;
						page += 2;
					} else {
						if (page + 1 >= pool.GetCount())
							return null;
						page++;
					}
				} else if(turn == PageTurnRequest.NEXT_ONE) {
					if (page + 1 >= pool.GetCount())
						return null;
					page++;
				} else if (turn == PageTurnRequest.PREV) {
					// Steps back two only when both earlier pages are portrait, so a landscape
					// page is never paired. Example from page 6: pages 5 and 4 portrait give page
					// 4 (paired later), and page 4 landscape gives page 5 alone.
					if (page - 2 >= 0) {
						Bitmap bitmap = pool.GetNth(page - 1);
						if (bitmap == null) {
							return null;
						}
						if (!isPortrait(bitmap.Width, bitmap.Height)) {
							page--;
							singlePage = true;
						} else {
							bitmap = pool.GetNth(page - 2);
							if (bitmap == null) {
								return null;
							}
							if (!isPortrait(bitmap.Width, bitmap.Height)) {
								page--;
								singlePage = true;
							} else {
								page -= 2;
							}
						}
					} else if (page - 1 >= 0) {
						page--;
						singlePage = true;
					} else {
						return null;
					}
				} else if (turn == PageTurnRequest.PREV_ONE) {
					if (page - 1 >= 0) {
						page--;
					} else if (pageType == PageType.TWO) {
						page = 0;
						singlePage = true;
					} else {
						return null;
					}
				}
				Bitmap bm = pool.GetNth(page);
				if (bm == null) {
					pageType = PageType.ONE;
					return null;
				}
				if (singlePage == false) {
					if (isPortrait(bm.Size.Width, bm.Size.Height)) {
						// A missing next page (past the end) or a landscape next page leaves the
						// current page alone.
						Bitmap bm_next = pool.GetNth(page + 1);
						if (bm_next == null) {
							pageType = PageType.ONE;
							return GetOneBitmapStream(bm, width, height);
						} else if (isPortrait(bm_next.Size.Width, bm_next.Size.Height)) {
							pageType = PageType.TWO;
							return GetTwoBitmapStream(bm, bm_next, width, height, ltor);
						} else {
							pageType = PageType.ONE;
							return GetOneBitmapStream(bm, width, height);
						}
					} else {
						pageType = PageType.ONE;
						return GetOneBitmapStream(bm, width, height);
					}
				} else {
					pageType = PageType.ONE;
					return GetOneBitmapStream(bm, width, height);
				}
			}
		}

		/// <summary>
		/// Stream is rewound to the start. With width 0, or an image already matching one side and
		/// smaller on the other, the image is saved unscaled. Otherwise it is scaled by the smaller
		/// ratio, both up and down. Example: 2000x1000 into 800x600 gives min(0.6,0.4)=0.4, so
		/// 800x400.
		/// </summary>
		static MemoryStream GetMagnifiedBitmapStream(Bitmap bm_src, int width, int height)
		{
			MemoryStream stream = new MemoryStream();
			if (null == bm_src)
				return null;
			int w = bm_src.Size.Width;
			int h = bm_src.Size.Height;
			if (width == 0 || (w == width && h < height) || (w < width && h == height)) {
				bm_src.Save(stream, ImageFormat.Bmp);
			} else {
				double rate = Math.Min((double)height / h, (double)width / w);
				h = (int)(rate * h);
				w = (int)(rate * w);

				Bitmap bitmap = new Bitmap(w, h);
				Graphics g = Graphics.FromImage(bitmap);
				g.Clear(System.Drawing.Color.LightGray);
				g.DrawImage(bm_src, 0, 0, w, h);
				g.Dispose();
				bitmap.Save(stream, ImageFormat.Bmp);
				bitmap.Dispose();
			}
			stream.Seek(0, SeekOrigin.Begin);
			return stream;
		}

		static MemoryStream GetRightBitmapStream(Bitmap bm_src, int width, int height)
		{
			if (null == bm_src)
				return null;

			// Integer halving drops the last column of an odd width: for 1001, the crop covers x
			// 500..999.
			int w = bm_src.Size.Width / 2;
			int h = bm_src.Size.Height;

			Rectangle rect = new Rectangle(new System.Drawing.Point(w, 0), new System.Drawing.Size(w, h));
			Bitmap bm_dst = bm_src.Clone(rect, System.Drawing.Imaging.PixelFormat.Undefined);
			MemoryStream stream = GetMagnifiedBitmapStream(bm_dst, width, height);
			bm_dst.Dispose();
			return stream;
		}

		static MemoryStream GetLeftBitmapStream(Bitmap bm_src, int width, int height)
		{
			if (null == bm_src)
				return null;

			int w = bm_src.Size.Width / 2;
			int h = bm_src.Size.Height;

			Rectangle rect = new Rectangle(new System.Drawing.Point(0, 0), new System.Drawing.Size(w, h));
			Bitmap bm_dst = bm_src.Clone(rect, System.Drawing.Imaging.PixelFormat.Undefined);
			MemoryStream stream = GetMagnifiedBitmapStream(bm_dst, width, height);
			bm_dst.Dispose();
			return stream;
		}

		/// <summary>
		/// START is the left half when ltor, otherwise the right half. GetEndBitmapStream is the
		/// reverse.
		/// </summary>
		static MemoryStream GetStartBitmapStream(Bitmap bm_src, int width, int height, bool ltor)
		{
			return ltor ? GetLeftBitmapStream(bm_src, width, height) : GetRightBitmapStream(bm_src, width, height);
		}

		static MemoryStream GetEndBitmapStream(Bitmap bm_src, int width, int height, bool ltor)
		{
			return ltor ? GetRightBitmapStream(bm_src, width, height) : GetLeftBitmapStream(bm_src, width, height);
		}

		static MemoryStream GetOneBitmapStream(Bitmap bm_src, int width, int height)
		{
			if (null == bm_src)
				return null;

			return GetMagnifiedBitmapStream(bm_src, width, height);
		}

		/// <summary>
		/// Scales both pages to the taller height, places them side by side, then fits the whole
		/// into the target. Example: left 600x800 and right 300x400 give rate2 2 and w_dst 1200.
		/// Into 600x600 the rate is 0.5, so both are drawn at 300x400 and the right one starts at
		/// x=300.
		/// </summary>
		static MemoryStream GetLeftRightBitmapStream(Bitmap bm_left, Bitmap bm_right, int width, int height)
		{
			if (null == bm_right || null == bm_left)
				return null;

			int h_common = Math.Max(bm_right.Size.Height, bm_left.Size.Height);
			double rate1 = (double) h_common / bm_left.Size.Height;
			double rate2 = (double) h_common / bm_right.Size.Height;
			double w_dst = bm_right.Size.Width * rate2 + bm_left.Size.Width * rate1;

			double rate = 1;
			if (width != 0) {
				rate = Math.Min((double)height / h_common, (double)width / w_dst);
				h_common = (int)(rate * h_common);
				w_dst = (int)(rate * w_dst);
			}
			Bitmap bitmap = new Bitmap((int)w_dst, h_common);
			Graphics g = Graphics.FromImage(bitmap);
			g.Clear(System.Drawing.Color.LightGray);

			int h_left = (int)(rate * rate1 * bm_left.Height);
			int h_right = (int)(rate * rate2 * bm_right.Height);
			int w_left = (int)(rate * rate1 * bm_left.Width);
			int w_right = (int)(rate * rate2 * bm_right.Width);
			g.DrawImage(bm_left, 0, 0, w_left, h_left);
			g.DrawImage(bm_right, w_left, 0, w_right, h_right);
			g.Dispose();
			MemoryStream stream = new MemoryStream();
			bitmap.Save(stream, ImageFormat.Bmp);
			stream.Seek(0, SeekOrigin.Begin);
			bitmap.Dispose();

			return stream;			
		}

		static MemoryStream GetTwoBitmapStream(Bitmap bm_start, Bitmap bm_end, int width, int height, bool ltor)
		{
			// The start page goes on the left when ltor, otherwise on the right.
			return ltor ? GetLeftRightBitmapStream(bm_start, bm_end, width, height) : GetLeftRightBitmapStream(bm_end, bm_start, width, height);
		}
	}
}
