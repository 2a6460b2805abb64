/*
 * Tests how BitmapPool builds its picture list from a folder, from a picture inside a folder, and
 * from a zip. Also checks how the list reorders under Alphabetical and With Subdirectory, and how
 * missing, damaged or unreadable inputs leave the pool empty or still working. List names each
 * picture by its size. Save and the zip test set that size through the width, and the pictures
 * listed here are all 10 pixels high.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Text;
using PictureSetViewLite;
using Xunit;

public class BitmapPoolTests
{
	static string[] List(BitmapPool pool)
	{
		string[] names = new string[pool.GetCount()];
		for (int i = 0; i < names.Length; i++)
		{
			// The pool keeps and disposes the bitmaps it hands out.
			Bitmap bmp = pool.GetNth(i);
			// Width 10 and height 10 give "10010", so a test can name a picture by the width it
			// was saved with.
			names[i] = (bmp.Width * 1000 + bmp.Height).ToString();
		}
		return names;
	}

	static void Save(string path, int width)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		using (Bitmap bmp = Pictures.Make(0, width, 10))
		{
			bmp.Save(path, ImageFormat.Png);
		}
	}

	[Fact]
	public void PictureInFolder_OpensItsFolderAtThatPicture_PicturesOnlyInNaturalOrder()
	{
		string dir = Pictures.NewFolder();
		Save(Path.Combine(dir, "10.png"), 10);
		Save(Path.Combine(dir, "2.JPG"), 2);
		Save(Path.Combine(dir, "b1.gif"), 11);
		File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a picture");
		string picture = Path.Combine(dir, "b1.gif");

		BitmapPool pool = new BitmapPool(picture, false, false);
		Assert.Equal(BitmapPool.ContainerType.DIR, pool.containerType);
		Assert.Equal(dir, pool.filePath);
		// Natural order puts 2.JPG (width 2) before 10.png and b1.gif. notes.txt is left out, and
		// the upper-case extension still counts.
		Assert.Equal(new[] { "2010", "10010", "11010" }, List(pool));
		// Opening a picture rather than its folder still lists the whole folder, and the opened
		// picture sits at index 2.
		Assert.Equal(2, pool.GetIndexOfFiles(picture));
		Assert.Equal(1, pool.GetIndexOfFiles(Path.Combine(dir, "10.png")));
		pool.Join();
	}

	[Fact]
	public void Zip_EntryNamesInCodePage932_AreListedAndLoadedByName()
	{
		// Entries are written under ASCII names as long as the Shift-JIS names, which then take
		// their place, so the archive stores code page 932 names without the UTF-8 flag.
		Encoding sjis = Encoding.GetEncoding(932), latin1 = Encoding.GetEncoding(28591);
		string[] names = { "第10話.png", "第2話.png", "説明.txt" };
		string zip = Path.Combine(Pictures.NewFolder(), "set.cbz");
		using (ZipArchive za = ZipFile.Open(zip, ZipArchiveMode.Create))
		{
			for (int i = 0; i < names.Length; i++)
			{
				// Entry i is named with the letter 'A' + i repeated, so each name is unique and
				// the later Replace finds only it. The bitmap width is the name's length: 8 for
				// 第10話.png and 7 for 第2話.png.
				using (Stream s = za.CreateEntry(new string((char)('A' + i), sjis.GetByteCount(names[i]))).Open())
				using (Bitmap bmp = Pictures.Make(0, names[i].Length, 10))
				{
					bmp.Save(s, ImageFormat.Png);
				}
			}
		}
		// Latin-1 maps each byte to one char and back, so replacing text here edits the raw bytes.
		// With equal lengths, every offset in the archive stays valid.
		string bytes = latin1.GetString(File.ReadAllBytes(zip));
		for (int i = 0; i < names.Length; i++)
		{
			bytes = bytes.Replace(new string((char)('A' + i), sjis.GetByteCount(names[i])), latin1.GetString(sjis.GetBytes(names[i])));
		}
		File.WriteAllBytes(zip, latin1.GetBytes(bytes));

		BitmapPool pool = new BitmapPool(zip, true, false);
		Assert.Equal(BitmapPool.ContainerType.ZIP, pool.containerType);
		// The .txt entry is dropped, and natural order puts 第2話 (7010) before 第10話 (8010).
		Assert.Equal(new[] { "7010", "8010" }, List(pool));
		// For a zip, GetIndexOfFiles takes the entry name rather than a path.
		Assert.Equal(1, pool.GetIndexOfFiles("第10話.png"));

		// Alphabetical order sorts the entry names; With Subdirectory leaves a zip's list as it is.
		pool.ChangeSort(true);
		// Compared as text, '1' sorts before '2', so 第10話.png moves to index 0.
		Assert.Equal(0, pool.GetIndexOfFiles("第10話.png"));
		pool.ChangeWithSubdirectory(false, true);
		Assert.Equal(new[] { "8010", "7010" }, List(pool));
		pool.Join();
	}

	[Fact]
	public void MissingEmptyOrBrokenSet_HasNoContentAndNothingToDraw()
	{
		// An empty path and a path that does not exist both give an empty pool.
		foreach (string path in new[] { "", Path.Combine(Pictures.NewFolder(), "gone") })
		{
			BitmapPool pool = new BitmapPool(path, false, false);
			Assert.False(pool.IsFileExist());
			Assert.Equal(0, pool.GetCount());
			Assert.Null(pool.GetNth(0));
			Assert.Null(new PageBitmap(0, PageType.NONE).GetPageBitmapStream(pool, PageTurnRequest.CURRENT, 800, 600, false, false));
			pool.Join();
		}

		// A damaged archive opens with no pictures rather than ending the program.
		string broken = Path.Combine(Pictures.NewFolder(), "broken.zip");
		File.WriteAllText(broken, "not an archive");
		BitmapPool bad = new BitmapPool(broken, false, false);
		Assert.Equal(0, bad.GetCount());
		Assert.Null(bad.GetNth(0));
		bad.Join();
	}

	[Fact]
	public void AlphabeticalOrder_And_WithSubdirectory_RebuildTheFolderList()
	{
		string dir = Pictures.NewFolder();
		Save(Path.Combine(dir, "2.png"), 2);
		Save(Path.Combine(dir, "10.png"), 10);
		Save(Path.Combine(dir, "sub", "5.png"), 5);

		BitmapPool pool = new BitmapPool(dir, false, false);
		Assert.Equal(new[] { "2010", "10010" }, List(pool));
		pool.ChangeSort(true);
		Assert.Equal(new[] { "10010", "2010" }, List(pool));
		// The second argument sets the order again, here natural, and the subfolder's picture
		// comes after the folder's own.
		pool.ChangeWithSubdirectory(true, false);
		Assert.Equal(new[] { "2010", "10010", "5010" }, List(pool));
		pool.ChangeWithSubdirectory(false, false);
		Assert.Equal(new[] { "2010", "10010" }, List(pool));
		pool.Join();
	}

	[Fact]
	public void UnreadablePicture_TurnedPastTheCache_KeepsWorking()
	{
		// Folder(new int[20]) writes twenty portraits, 00.png to 19.png, since P is 0. 01.png is
		// then overwritten with text.
		string dir = Pictures.Folder(new int[20]);
		File.WriteAllText(Path.Combine(dir, "01.png"), "not a picture");
		Viewer v = new Viewer(dir, 600, 800) { single = true };
		Assert.NotNull(v.Turn(PageTurnRequest.CURRENT));
		// The unreadable picture draws nothing, yet the following NEXT shows picture 2, so the
		// page still moved on to 1.
		Assert.Null(v.Turn(PageTurnRequest.NEXT));
		for (int i = 2; i <= 9; i++)
		{
			Assert.Equal(i + "L", v.Show(PageTurnRequest.NEXT));
		}
		// After turning to picture 9, the list still holds all 20, and picture 15, beyond those
		// shown, loads.
		Assert.Equal(20, v.pool.GetCount());
		Assert.NotNull(v.pool.GetNth(15));
		v.pool.Join();
	}
}
