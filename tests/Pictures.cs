using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PictureSetViewLite;

/// <summary>
/// Makes small pictures for the tests and reads back what PageBitmap draws. Picture i has its
/// left half red 10 * i + 5 and its right half the same red with green 200, so a pixel of a drawn
/// page tells which picture and which half it comes from.
/// </summary>
static class Pictures
{
	public const int P = 0, W = 1;

	public static string NewFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "psvl-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static Bitmap Make(int index, int width, int height)
	{
		Bitmap bmp = new Bitmap(width, height);
		using (Graphics g = Graphics.FromImage(bmp))
		{
			g.Clear(Color.FromArgb(10 * index + 5, 0, 0));
			g.FillRectangle(new SolidBrush(Color.FromArgb(10 * index + 5, 200, 0)), width / 2, 0, width - width / 2, height);
		}
		return bmp;
	}

	/// <summary>Writes 00.png, 01.png, ... in kinds' order: P a 60x100 portrait, W a 200x100 wide picture.</summary>
	public static string Folder(params int[] kinds)
	{
		string dir = NewFolder();
		for (int i = 0; i < kinds.Length; i++)
		{
			using (Bitmap bmp = Make(i, kinds[i] == P ? 60 : 200, 100))
			{
				bmp.Save(Path.Combine(dir, i.ToString("00") + ".png"), ImageFormat.Png);
			}
		}
		return dir;
	}

	/// <summary>Which picture and half a pixel shows, as "3L" or "3R".</summary>
	public static string Probe(Bitmap drawn, double fx)
	{
		Color c = drawn.GetPixel((int)(drawn.Width * fx), drawn.Height / 2);
		return (int)Math.Round((c.R - 5) / 10.0) + (c.G > 100 ? "R" : "L");
	}
}

/// <summary>
/// Turns pages as MainWindow.DrawPicture does: the page and pageType carry over from turn to
/// turn, and the pool fills around the page shown.
/// </summary>
class Viewer
{
	public BitmapPool pool;
	public PageBitmap pb = new PageBitmap(0, PageType.NONE);
	public int width, height;
	public bool ltor, single;

	public Viewer(string path, int width, int height)
	{
		pool = new BitmapPool(path, false, false);
		this.width = width;
		this.height = height;
	}

	public Bitmap Turn(PageTurnRequest turn)
	{
		MemoryStream ms = pb.GetPageBitmapStream(pool, turn, width, height, ltor, single);
		pool.Fill(pb.page);
		return ms == null ? null : new Bitmap(ms);
	}

	/// <summary>The picture(s) of a turn, from the left: "1L 0L" for a pair, "2R" for a half or one page.</summary>
	public string Show(PageTurnRequest turn)
	{
		Bitmap drawn = Turn(turn);
		if (drawn == null)
		{
			return null;
		}
		if (pb.pageType == PageType.TWO)
		{
			return Pictures.Probe(drawn, 0.1) + " " + Pictures.Probe(drawn, 0.6);
		}
		return Pictures.Probe(drawn, 0.25);
	}
}
