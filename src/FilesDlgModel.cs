/*
 * Reads the script definitions that FilesDlg offers and holds the file list it shows. Definitions
 * come from FilesScriptsDef.xml in a FilesScripts folder beside the executable; each item element
 * becomes one entry, and a missing attribute reads as an empty string. FilesDlgModel loads them
 * once at construction, and assigning FileItemList raises PropertyChanged so that bindings
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace PictureSetViewLite
{
	public class FilesScriptItem
	{
		public string Name { get; set; }
		public string command = "";
		public string param = "";
		public string encoding = "";

		static private string GetSettingDirPath()
		{
			var roamingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string folderPath = Path.Combine(roamingPath, "IXRAVIK");
			return folderPath;
		}

		static public string GetFilesScriptsPath()
		{
			// This folder is also the working directory FilesDlg uses when running a script
			// command.
			string exePath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
			return Path.Combine(exePath, "FilesScripts");
		}

		static private string GetFilesScriptsDefPath()
		{
			return Path.Combine(GetFilesScriptsPath(), "FilesScriptsDef.xml");
		}

		static public List<FilesScriptItem> LoadFilesScriptsDef()
		{
			List<FilesScriptItem> items = new List<FilesScriptItem>();
			string path = GetFilesScriptsDefPath();
			// A missing definitions file gives an empty list.
			if (File.Exists(path))
			{
				XmlDocument xmlDoc = new XmlDocument();
				// A null resolver keeps the loader from fetching external DTDs or entities.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(path);
				XmlElement root = xmlDoc.DocumentElement;
				if (root != null)
				{
					XmlNodeList nodeList = root.GetElementsByTagName("item");
					foreach (var node in nodeList)
					{
						FilesScriptItem item = new FilesScriptItem();
						XmlElement xe = (XmlElement)node;
						item.Name = xe.GetAttribute("name");
						item.command = xe.GetAttribute("command");
						item.param = xe.GetAttribute("param");
						item.encoding = xe.GetAttribute("encoding");
						items.Add(item);
					}
				}
			}
			return items;
		}
	}

	public class FileItem
	{
		public string Name { get; set; }
		public string path = null;
	}

	public class FilesDlgModel : System.ComponentModel.INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		private List<FileItem> fileItemList = new List<FileItem>();
		public List<FileItem> FileItemList
		{
			set
			{
				// Only assigning a whole list announces a change; adding to the current list
				// raises nothing.
				fileItemList = value;
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("FileItemList"));
			}
			get { return fileItemList; }
		}
		public List<FilesScriptItem> FilesScriptList { get; set; }

		public FilesDlgModel()
		{
			FilesScriptList = FilesScriptItem.LoadFilesScriptsDef();
		}
	}
}
