/*
 * Checks which pictures PageBitmap draws for each turn. In a wide area it pairs portraits or shows
 * a wide picture alone, in a tall area it splits a wide picture into halves, and in single mode it
 * shows one picture at a time. Viewer keeps the page between turns, and Show names each drawn
 * picture and half from pixel colours, listed from the left.
 */
using System.Drawing;
using PictureSetViewLite;
using Xunit;
using static Pictures;
using static PictureSetViewLite.PageTurnRequest;

public class PageBitmapTests
{
	[Fact]
	public void WideArea_PairsPortraitPages_ShowsAWidePictureAlone()
	{
		// In 800x600, the 60x100 portraits pair up and the 200x100 picture 3 is shown alone.
		// Right-to-left order puts the later page on the left.
		Viewer v = new Viewer(Folder(P, P, P, W, P, P), 800, 600);
		Assert.Equal("1L 0L", v.Show(CURRENT));
		Assert.Equal("2L", v.Show(NEXT));
		Assert.Equal("3L", v.Show(NEXT));
		Assert.Equal("5L 4L", v.Show(NEXT));

		// NEXT past the last pair draws nothing and keeps the page.
		Assert.Null(v.Show(NEXT));
		Assert.Equal(4, v.pb.page);

		// PREV steps back two only over two portrait pages.
		Assert.Equal("3L", v.Show(PREV));
		Assert.Equal("2L 1L", v.Show(PREV));
		Assert.Equal("0L", v.Show(PREV));
		Assert.Null(v.Show(PREV));

		v.ltor = true;
		Assert.Equal("0L 1L", v.Show(CURRENT));
		Assert.Equal("2L", v.Show(NEXT));
		v.pool.Join();
	}

	[Fact]
	public void TallArea_ShowsAWidePictureInHalves_StartHalfFirst()
	{
		// In 600x800, the wide picture 1 is drawn one half at a time, the right half first when
		// reading right to left.
		Viewer v = new Viewer(Folder(P, W, P), 600, 800);
		Assert.Equal("0L", v.Show(CURRENT));
		Assert.Equal("1R", v.Show(NEXT));
		Assert.Equal(PageType.START, v.pb.pageType);
		Assert.Equal("1L", v.Show(NEXT));
		Assert.Equal("2L", v.Show(NEXT));
		Assert.Null(v.Show(NEXT));
		Assert.Equal(2, v.pb.page);
		Assert.Equal("1L", v.Show(PREV));
		Assert.Equal("1R", v.Show(PREV));
		Assert.Equal("0L", v.Show(PREV));

		// NEXT_ONE and PREV_ONE step a whole picture and show its start half.
		v.ltor = true;
		// With left-to-right reading, the start half is the left one.
		Assert.Equal("1L", v.Show(NEXT_ONE));
		Assert.Equal("2L", v.Show(NEXT_ONE));
		Assert.Equal("1L", v.Show(PREV_ONE));
		Assert.Equal("1R", v.Show(NEXT));
		v.pool.Join();
	}

	[Fact]
	public void SinglePage_StepsOnePictureAtATime_AndStopsAtBothEnds()
	{
		Viewer v = new Viewer(Folder(P, P, W), 800, 600) { single = true };
		Assert.Equal("0L", v.Show(CURRENT));
		Assert.Null(v.Show(PREV));
		Assert.Equal(0, v.pb.page);
		Assert.Equal("1L", v.Show(NEXT));
		Assert.Equal("2L", v.Show(NEXT_ONE));
		Assert.Null(v.Show(NEXT));
		Assert.Equal(2, v.pb.page);
		Assert.Equal("1L", v.Show(PREV_ONE));
		v.pool.Join();
	}

	[Fact]
	public void DrawnPicture_FitsTheArea_KeepingItsAspect()
	{
		string dir = NewFolder();
		using (Bitmap bmp = Make(0, 2000, 1000))
		{
			bmp.Save(System.IO.Path.Combine(dir, "wide.png"));
		}
		Viewer v = new Viewer(dir, 800, 600);
		Bitmap drawn = v.Turn(CURRENT);
		// Scale is the smaller of 800/2000 and 600/1000, which is 0.4, so 2000x1000 draws as
		// 800x400.
		Assert.Equal(new Size(800, 400), drawn.Size);
		v.pool.Join();
	}
}
