/*
 * Loads pictures from a folder, optionally with its subfolders, or from a ZIP or CBZ archive, and
 * caches decoded bitmaps around the one being viewed. Two Actor threads divide the work: the
 * loader owns the sorted path list and any open archive, and the images actor owns the
 * index-to-bitmap cache. Public methods become loader messages, using Send where a result or
 * completion is needed and Post otherwise, and the loader in turn reads and updates the cache
 * through its own messages. Join stops both threads, the loader first because it still sends to
 * the images actor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;

namespace PictureSetViewLite
{
	public class BitmapPool
	{
		private const int POOL_COUNT = 3;

		public string filePath = "";
		public ContainerType containerType;
		private Actor loaderAct;
		private Actor imagesAct;

		public enum ContainerType
		{
			NONE = 0,
			DIR,
			ZIP
		}

		public BitmapPool(string inPath, bool withSubdirectory, bool alphabetical)
		{
			// An empty or missing path returns before the actors are created; with loaderAct null,
			// every query returns 0 or null and Fill does nothing.
			if (inPath.Length == 0)
			{
				return;
			}
			filePath = inPath;

			containerType = ContainerType.NONE;
			if (Directory.Exists(filePath))
			{
				containerType = ContainerType.DIR;
			}
			else
			if (File.Exists(filePath))
			{
				if (HasZipExt(filePath))
				{
					containerType = ContainerType.ZIP;
				}
				else
				{
					// Any other existing file opens its containing folder, whatever its extension.
					containerType = ContainerType.DIR;
					filePath = Path.GetDirectoryName(filePath);
				}
			}
			else
			{
				return;
			}

			loaderAct = new Actor(LoaderActorMain);
			imagesAct = new Actor(ImagesActorMain);
			// The file scan is posted, not sent, so the constructor returns before scanning ends;
			// any later synchronous request waits behind FILES in the queue, so counts and indices
			// see the finished list.
			LoaderActFiles(withSubdirectory, alphabetical);
		}

		public void Join()
		{
			LoaderActJoin();
			ImagesActJoin();
		}

		public int GetIndexOfFiles(string path)
		{
			return LoaderActGetIndexOfFiles(path);
		}

		public void ChangeSort(bool alphabetical)
		{
			LoaderActChangeSort(alphabetical);
		}

		public void ChangeWithSubdirectory(bool withSubdirectory, bool alphabetical)
		{
			LoaderActChangeWithSubdirectory(withSubdirectory, alphabetical);
		}

		public static bool HasImageExt(string name)
		{
			string name_lc = name.ToLower();
			return name_lc.EndsWith(".jpg")
				|| name_lc.EndsWith(".jpeg")
				|| name_lc.EndsWith(".png")
				|| name_lc.EndsWith(".gif")
				|| name_lc.EndsWith(".bmp")
				|| name_lc.EndsWith(".tiff")
				|| name_lc.EndsWith(".tif");
		}

		static bool HasZipExt(string name)
		{
			string name_lc = name.ToLower();
			return name_lc.EndsWith(".zip") || name_lc.EndsWith(".cbz");
		}

		public bool IsFileExist()
		{
			if (containerType == ContainerType.DIR && Directory.Exists(filePath))
			{
				return true;
			}
			if (containerType == ContainerType.ZIP && File.Exists(filePath))
			{
				return true;
			}
			return false;
		}

		public int GetCount()
		{
			return LoaderActGetCount();
		}

		/// <summary>
		/// Runs on the caller's thread and sends GETCOUNT to the loader, so it must not be called
		/// from inside LoaderActorMain; it also checks that the source still exists.
		/// </summary>
		private bool IsEnableGet(int n)
		{
			return (n >= 0 && n < LoaderActGetCount() && IsFileExist());
		}

		public void Fill(int n)
		{
			LoaderActFill(n);
		}

		public Bitmap GetNth(int n)
		{
			return LoaderActGetNth(n);
		}

		/// <summary>
		/// One object serves as both request and reply: the loader fills index, bmp or count in the
		/// same instance and hands it back through Reply.
		/// </summary>
		private class LoaderMessage
		{
			public enum Method
			{
				NONE = 0,

				FILES,

				GETNTH,		// IN:index OUT:bmp
				FILL,		// IN:index
				GETCOUNT,

				GETINDEXOFFILES,
				CHANGESORT,
				CHANGEWITHSUBDIRECTORY,
			}
			public Method method;
			public int index;               
			public Bitmap bmp;
			public int count;
			public bool alphabetical;
			public bool withSubdirectory;
			public string filePath = "";
		}

		private void LoaderActFiles(bool s, bool a)
		{
			if (loaderAct != null)
			{
				LoaderMessage msg = new LoaderMessage();
				msg.method = LoaderMessage.Method.FILES;
				msg.withSubdirectory = s;
				msg.alphabetical = a;
				loaderAct.Post(msg);
			}
		}

		private int LoaderActGetCount()
		{
			if (loaderAct != null)
			{
				LoaderMessage msg = new LoaderMessage();
				msg.method = LoaderMessage.Method.GETCOUNT;
				LoaderMessage res = (LoaderMessage)loaderAct.Send(msg);
				return res.count;
			}
			return 0;
		}

		private int LoaderActGetIndexOfFiles(string p)
		{
			if (loaderAct != null)
			{
				LoaderMessage msg = new LoaderMessage();
				msg.method = LoaderMessage.Method.GETINDEXOFFILES;
				msg.filePath = p;
				LoaderMessage res = (LoaderMessage)loaderAct.Send(msg);
				return res.index;
			}
			return 0;
		}

		private void LoaderActChangeSort(bool a)
		{
			if (loaderAct != null)
			{
				LoaderMessage msg = new LoaderMessage();
				msg.method = LoaderMessage.Method.CHANGESORT;
				msg.alphabetical = a;
				loaderAct.Send(msg);
			}
		}

		private void LoaderActChangeWithSubdirectory(bool s, bool a)
		{
			if (loaderAct != null)
			{
				LoaderMessage msg = new LoaderMessage();
				msg.method = LoaderMessage.Method.CHANGEWITHSUBDIRECTORY;
				msg.withSubdirectory = s;
				msg.alphabetical = a;
				loaderAct.Send(msg);
			}
		}

		private void LoaderActFill(int n)
		{
			if (loaderAct != null && IsEnableGet(n))
			{
				// The stop flag is set first so that a FILL the loader is running breaks out of
				// its loading loop and this request is reached sooner; Receive clears the flag
				// when it dequeues the next message.
				loaderAct.StopRequest();
				LoaderMessage msg = new LoaderMessage();
				msg.method = LoaderMessage.Method.FILL;
				msg.index = n;
				loaderAct.Post(msg);
			}
		}

		private Bitmap LoaderActGetNth(int n)
		{
			if (loaderAct != null && IsEnableGet(n))
			{
				loaderAct.StopRequest();
				LoaderMessage msg = new LoaderMessage();
				msg.method = LoaderMessage.Method.GETNTH;
				msg.index = n;
				LoaderMessage res = (LoaderMessage)loaderAct.Send(msg);
				return res.bmp;
			}
			return null;
		}

		private void LoaderActJoin()
		{
			if (loaderAct != null)
			{
				loaderAct.Quit();
				loaderAct.Join();
				loaderAct = null;
			}
		}

		/// <summary>
		/// Recursion lists a folder's own images before those of each subfolder, in the order
		/// Directory returns them; the caller sorts afterwards.
		/// </summary>
		private List<string> FetchFilePathList(string inPath, bool withSubdirectory)
		{
			List<string> files = new List<string>();

			try
			{
				foreach (string f in Directory.GetFiles(inPath))
				{
					if (HasImageExt(f))
					{
						files.Add(f);
					}
				}
				if (withSubdirectory)
				{
					foreach (string d in Directory.GetDirectories(inPath))
					{
						files.AddRange(FetchFilePathList(d, withSubdirectory));
					}
				}
			}
			catch (Exception)
			{
				// An unreadable folder adds no more pictures; the rest of the list stays.
			}
			return files;
		}

		private List<string> LoaderActorMain_Files(bool withSubdirectory)
		{
			List<string> files = new List<string>();
			if (containerType == ContainerType.DIR)
			{
				files = FetchFilePathList(filePath, withSubdirectory);
			}
			else
			if (containerType == ContainerType.ZIP)
			{
				// Code page 932 decodes entry names stored in the archive's legacy encoding; the
				// same encoding is used when loading, so names match for GetEntry. A damaged archive
				// gives an empty list.
				try
				{
					using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
					using (ZipArchive za = new ZipArchive(fs, ZipArchiveMode.Read, false, Encoding.GetEncoding(932)))
					{
						foreach (ZipArchiveEntry zae in za.Entries)
						{
							if (HasImageExt(zae.FullName))
							{
								files.Add(zae.FullName);
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return files;
		}

		/// <summary>
		/// Sorts the list in place and returns the same object. Alphabetical order is ordinal and
		/// ignores case; otherwise the Windows shell's logical comparison puts runs of digits in
		/// numeric order, so img2 comes before img10.
		/// </summary>
		private List<string> LoaderActorMain_ChangeSort(List<string> files, bool alphabetical)
		{
			if (alphabetical)
			{
				files.Sort(StringComparer.OrdinalIgnoreCase);
			}
			else
			{
				files.Sort(new NaturalOrderStringComparer());
			}
			return files;
		}

		/// <summary>
		/// Body of the loader thread. The file list and, for a ZIP, the lazily opened archive are
		/// touched only on this thread. It runs until Quit posts null, then disposes whatever
		/// archive is still open.
		/// </summary>
		private void LoaderActorMain(object arg)
		{
			Actor actor = (Actor)arg;
			FileStream fs = null;
			ZipArchive za = null;
			List<string> files = new List<string>();

			object obj;
			while ((obj = actor.Receive()) != null)
			{
				LoaderMessage req = (LoaderMessage)obj;

				if (req.method == LoaderMessage.Method.FILES)
				{
					files = LoaderActorMain_ChangeSort(
						LoaderActorMain_Files(req.withSubdirectory), req.alphabetical);
				}
				else
				if (req.method == LoaderMessage.Method.GETCOUNT)
				{
					req.count = files.Count;
					actor.Reply(req);
				}
				else
				if (req.method == LoaderMessage.Method.GETINDEXOFFILES)
				{
					// A path not found in the list, compared without regard to case, yields index
					// 0.
					req.index = 0;
					for (int i = 0; i < files.Count; i++)
					{
						if (string.Compare(files[i], req.filePath, true) == 0)
						{
							req.index = i;
							break;
						}
					}
					actor.Reply(req);
				}
				else
				if (req.method == LoaderMessage.Method.CHANGESORT)
				{
					files = LoaderActorMain_ChangeSort(files, req.alphabetical);
					// Cached bitmaps are keyed by index, and resorting moves files to other
					// indices, so the cache is dropped.
					ImagesActClear();
					actor.Reply(null);
				}
				else
				if (req.method == LoaderMessage.Method.CHANGEWITHSUBDIRECTORY)
				{
					// For a ZIP the entry list does not change, but the cache is still cleared.
					if (containerType == ContainerType.DIR)
					{
						files = LoaderActorMain_ChangeSort(
							FetchFilePathList(filePath, req.withSubdirectory), req.alphabetical);
					}
					ImagesActClear();
					actor.Reply(null);
				}
				else
				if (req.method == LoaderMessage.Method.GETNTH || req.method == LoaderMessage.Method.FILL)
				{
					// Indices are loaded in this order: the requested one first, then, for FILL
					// only, up to POOL_COUNT following and up to POOL_COUNT preceding. For
					// example, FILL 10 of 20 files gives 10, 11, 12, 13, 9, 8, 7, and FILL 0 of 5
					// gives 0, 1, 2, 3.
					List<int> hope = new List<int>();
					hope.Add(req.index);
					if (req.method == LoaderMessage.Method.FILL)
					{
						for (int i = 0, j = req.index + 1; i < POOL_COUNT && j < files.Count; i++, j++)
						{
							hope.Add(j);
						}
						for (int i = 0, j = req.index - 1; i < POOL_COUNT && j >= 0; i++, j--)
						{
							hope.Add(j);
						}
					}

					Bitmap bmp = null;
					foreach (int n in hope)
					{
						if (req.method == LoaderMessage.Method.FILL)
						{
							// Only FILL can be interrupted; a GETNTH always finishes, so its
							// waiting caller gets a reply.
							if (actor.IsStopRequested())
							{
								break;
							}
						}
						// The cache is queried synchronously; an ADD posted earlier for the same
						// index is handled first because the images actor processes messages in
						// order.
						bmp = ImagesActGetNth(n);
						if (bmp == null)
						{
							Trace.WriteLine(files[n]);
							try
							{
								if (containerType == ContainerType.DIR)
								{
									if (File.Exists(files[n]))
									{
										bmp = new Bitmap(files[n]);
									}
								}
								else
								if (containerType == ContainerType.ZIP)
								{
									// The archive is opened on first use and reused across
									// requests until a FILL finds the queue empty.
									if (za == null)
									{
										fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
										za = new ZipArchive(fs, ZipArchiveMode.Read, false, Encoding.GetEncoding(932));
									}
									ZipArchiveEntry zae = za.GetEntry(files[n]);
									if (zae != null)
									{
										using (Stream s = zae.Open())
										{
											bmp = new Bitmap(s);
										}
									}
								}
							}
							catch(Exception)
							{
							}
							// A failed load is stored as null, which GETNTH reads as missing, so
							// the file is tried again on the next request.
							ImagesActAdd(n, bmp);
						}
					}
					if (req.method == LoaderMessage.Method.GETNTH)
					{
						// For GETNTH the only index loaded is the requested one, so bmp holds that
						// bitmap or null.
						req.bmp = bmp;
						actor.Reply(req);
					}
					else
					if (req.method == LoaderMessage.Method.FILL)
					{
						// The kept window is twice as wide as the loaded one: the index plus up to
						// 2*POOL_COUNT on each side. For example, 10 of 20 keeps 4 through 16, and
						// cached bitmaps outside that range are disposed.
						List<int> keep = new List<int>();
						keep.Add(req.index);
						for (int i = 0, j = req.index + 1; i < POOL_COUNT * 2 && j < files.Count; i++, j++)
						{
							keep.Add(j);
						}
						for (int i = 0, j = req.index - 1; i < POOL_COUNT * 2 && j >= 0; i++, j--)
						{
							keep.Add(j);
						}
						ImagesActKeep(keep);

						// The archive is closed once no request is waiting.
						if (!actor.HasQueue())
						{
							if (za != null)
							{
								za.Dispose();
								za = null;
							}
							if (fs != null)
							{
								fs.Dispose();
								fs = null;
							}
						}
					}
				}
			}

			if (za != null)
			{
				za.Dispose();
			}
			if (fs != null)
			{
				fs.Dispose();
			}
		}

		private class ImagesMessage
		{
			public enum Method
			{
				NONE = 0,

				ADD,
				GETNTH,
				KEEP,
				CLEAR,
			}
			public Method method;
			public int index;               
			public Bitmap bmp;
			public List<int> keep;
		}

		private void ImagesActClear()
		{
			if (imagesAct != null)
			{
				ImagesMessage msg = new ImagesMessage();
				msg.method = ImagesMessage.Method.CLEAR;
				imagesAct.Send(msg);
			}
		}

		private Bitmap ImagesActGetNth(int n)
		{
			if (imagesAct != null)
			{
				ImagesMessage msg = new ImagesMessage();
				msg.method = ImagesMessage.Method.GETNTH;
				msg.index = n;
				ImagesMessage res = (ImagesMessage)imagesAct.Send(msg);
				return res.bmp;
			}
			return null;
		}

		private void ImagesActAdd(int n, Bitmap bm)
		{
			if (imagesAct != null)
			{
				ImagesMessage msg = new ImagesMessage();
				msg.method = ImagesMessage.Method.ADD;
				msg.index = n;
				msg.bmp = bm;
				imagesAct.Post(msg);
			}
		}

		private void ImagesActKeep(List<int> kp)
		{
			if (imagesAct != null)
			{
				ImagesMessage msg = new ImagesMessage();
				msg.method = ImagesMessage.Method.KEEP;
				msg.keep = kp;
				imagesAct.Post(msg);
			}
		}

		private void ImagesActJoin()
		{
			if (imagesAct != null)
			{
				imagesAct.Quit();
				imagesAct.Join();
				imagesAct = null;
			}
		}

		/// <summary>
		/// Body of the images thread; the dictionary lives only here. ADD and KEEP are posted
		/// without waiting, while GETNTH and CLEAR reply to a waiting Send.
		/// </summary>
		private void ImagesActorMain(object arg)
		{
			Actor actor = (Actor)arg;
			Dictionary<int, Bitmap> images = new Dictionary<int, Bitmap>();

			object obj;
			while ((obj = actor.Receive()) != null)
			{
				ImagesMessage req = (ImagesMessage)obj;

				switch (req.method)
				{
					case ImagesMessage.Method.ADD:
						// Indexer assignment replaces an existing entry for the index rather than
						// throwing on a duplicate key.
						images[req.index] = req.bmp;
						break;
					case ImagesMessage.Method.GETNTH:
						req.bmp = (images.ContainsKey(req.index)) ? images[req.index] : null;
						actor.Reply(req);
						break;
					case ImagesMessage.Method.KEEP:
						// The keys are copied first because removing entries while enumerating the
						// dictionary's keys throws.
						List<int> idxs = new List<int>();
						foreach (int n in images.Keys)
						{
							idxs.Add(n);
						}
						foreach (int n in idxs)
						{
							if (!req.keep.Contains(n))
							{
								// Entries added for failed loads are null, hence the
								// null-conditional Dispose.
								images[n]?.Dispose();
								images.Remove(n);
							}
						}
						break;
					case ImagesMessage.Method.CLEAR:
						images.Clear();
						actor.Reply(null);
						break;
				}
			}
		}
	}

	/// <summary>
	/// Uses the Windows shell's logical string comparison through P/Invoke, so it depends on
	/// shlwapi.dll being present.
	/// </summary>
	public sealed class NaturalOrderStringComparer : IComparer<string>
	{
		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
		private static extern int StrCmpLogicalW(string s1, string s2);

		public int Compare(string s1, string s2)
		{
			return StrCmpLogicalW(s1, s2);
		}
	}
}
