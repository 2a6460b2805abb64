/*
 * Keeps persisted settings as public fields of Preferences and exposes one shared instance through
 * Prefs.data, which the static initializer fills by calling Load the first time Prefs is touched.
 * Load and Save both locate an XML file inside a per-user application data folder, and
 * XmlSerializer maps every public field of Preferences to and from it. Load swallows failures to
 * open or parse the file and instead hands back an instance holding the field initializers, so
 * callers get a usable object. Save is a separate call that writes the current instance back,
 * creating the folder first if needed.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Collections.Specialized;

namespace PictureSetViewLite
{
    /// <summary>
    /// 共通設定クラス
    /// </summary>
    public static class Prefs
    {
        /// <summary>
        /// 設定データ
        /// </summary>
        public static Preferences data = Preferences.Load();
    }

    /// <summary>
    /// 設定ファイルの内容をホールドするストレージクラス
    /// </summary>
    public class Preferences
    {
        /// <summary>前回起動したときのメインウインドウの位置</summary>
        public double windowTop = 0;
        /// <summary>前回起動したときのメインウインドウの位置</summary>
        public double windowLeft = 0;
        /// <summary>前回起動したときのメインウインドウの大きさ</summary>
        public double windowWidth = 0;
        /// <summary>前回起動したときのメインウインドウの大きさ</summary>
        public double windowHeight = 0;
        /// <summary>前回起動したときのメインウインドウの最小化・最大化の状態</summary>
        public WindowState windowState = WindowState.Normal;

        /// <summary>前回起動直前にディレクトリを選択したダイアログ(Directoryプロパティにディレクトリが入る)の起動ディレクトリ</summary>
        public string fileOpenDir = "";

        /// <summary>起動中(ディレクトリを参照している状態で)表示している画面の番号</summary>
        public int page = 0;

        /// <summary>前回起動したときのメインウインドウの2画面表示時に表示する左と右どちらが偶数か</summary>
        /// <remarks>前回起動したときのメインウインドウのコマンドボタンで2画面表示に切り替えた
        ///          コマンドボタン→2ページ</remarks>
        public bool full = false;

        /// <summary>前回起動したときのメインウインドウをディレクトリ参照状態でのコマンドボタンで1画面表示に切り替えると1(true)</summary>
        /// <remarks>前回起動したときのメインウインドウのコマンドボタンで2画面表示に切り替えた
        ///          コマンドボタン→単押し</remarks>
        public bool single = false;

        /// <summary>前回起動したときのメインウインドウで表示していた＊ファイルのフルパス</summary>
        public string filePath = "";

        /// <summary>前回起動したときのメインウインドウで開いていたファイルの履歴リスト</summary>
        /// <remarks>前回起動したときのファイルダイアログを5回(適当)開いていたファイル
        /// Open Recentメニューで選択するとfilePathに保存される</remarks>
        public StringCollection history;

        /// <summary>前回起動したときにLtoRで見ていたか否か</summary>
        public bool ltor = false;

        /// <summary>前回起動したときに画像を辞書順に見て(true)いたか、ファイルの取得順つまり生成時間順に見て(false)いたか</summary>
        public bool alphabetical = false;

        /// <summary>前回起動したときに画像の収集をサブディレクトリ配下を対象に行ったか(true)否か(false)</summary>
        public bool withSubdirectory = false;

        /// <summary>前回起動したときにグレースケール化したか</summary>
        public bool grayScale = false;

        /// <summary>前回起動したときの画像の表示の仕方(前回は伸縮してタイルで全面に表示した)</summary>
        /// <remarks>初期的にはStrechProperty.Uniform(伸縮、タイル、全表示)</remarks>
        public Stretch stretch = Stretch.Uniform;

        /// <summary>前回起動したときのページ番号表示をするかしないか</summary>
        /// <remarks>初期的には表示する</remarks>
        public bool pageNumber = true;

        /// <summary>前回起動したときの履歴ダイアログクローズ機能(開くと閉じる・閉じると開く)ができるようにする否か</summary>
        /// <remarks>初期的には表示する</remarks>
        public bool filesDlgClose = true;

        /// <summary>前回起動したときの履歴機能を有効にしていたか否か</summary>
        /// <remarks>初期的には有効</remarks>
        public bool enableHistory = true;

        /// <summary>前回起動したときの履歴ダイアログのスクリプトのインデックスはどこだったか</summary>
        /// <remarks>来れらのプロパティは追加された時はプリファレンスを設定する関数が未対応であえて追加時に設定していないこともあるので、
        /// 使い始める最初に都合の良いデフォルトを設定してから使うようにすること</remarks>
        public int filesScriptIndex = 0;

        /// <summary>前回起動したときの履歴ダイアログの高さはどこだったか</summary>
        public double filesDlgTop = 0;

        /// <summary>前回起動したときの履歴ダイアログの左はどこだったか</summary>
        public double filesDlgLeft = 0;

        /// <summary>前回起動したときの履歴ダイアログの幅はどのくらいだったか</summary>
        public double filesDlgWidth = 0;

        /// <summary>前回起動したときの履歴ダイアログの高さはどのくらいだったか</summary>
        public double filesDlgHeight = 0;

        /// <summary>前回起動したときの履歴ダイアログの選択がどこだったか</summary>
        public int fileItemIndex = 0;

        /// <summary>前回起動したときの履歴ダイアログの最小最大状態はどうだったのか</summary>
        public WindowState filesDlgWindowState = WindowState.Normal;

        /// <summary>設定ディレクトリの設定ディレクトリのパス</summary>
        private static string GetSettingDirPath()
        {
            // Resolves to a subfolder of the roaming per-user ApplicationData folder; Load reads
            // from it and Save creates it when absent.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IXRAVIK");
        }
        /// <summary>設定ファイルのパス</summary>
        private static string GetSettingFilePath()
        {
            // let's write version as 1_0 but not 1.0 for the reason that split in period splits an extension also
            return System.IO.Path.Combine(GetSettingDirPath(), "PictureSetViewLite_1_0.pref");
        }

        /// <summary>設定ファイルから設定情報を読み込む</summary>
        /// <returns>設定情報オブジェクト</returns>
        public static Preferences Load()
        {
            // XmlSerializer builds the object through the public parameterless constructor, so
            // fields missing from an older file keep their initializer values and newly added
            // fields load with defaults.
            XmlSerializer serializer = new XmlSerializer(typeof(Preferences));
            FileStream fs = null;
            try
            {
                // FileMode.Open throws when the file does not exist, as on first run; the catch
                // maps that and any other open failure to a null stream so the defaults are used.
                fs = new FileStream(GetSettingFilePath(), FileMode.Open);
            }
            catch
            {
                // can do nothing
                fs = null;
            }

            Preferences prefTemp = null;
            if (fs != null)
            {
                try
                {
                    // Malformed or incompatible XML makes Deserialize throw; the exception is
                    // discarded and prefTemp stays null, which selects the defaults below.
                    prefTemp = (Preferences)serializer.Deserialize(fs);
                }
                catch
                {
                    // can do nothing
                }
                // Closing here, after either outcome, releases the file handle so a later Save can
                // recreate the same file.
                fs.Close();
            }

            // preferenceに変更がおきた場合、古いものが残っていて要素を正しく読み込めなかった場合などはデフォルトの設定が得られる
            // ファイルがシリアライズできない状態の場合、以降セーブするときに新規フォルダを作成してセーブし直すように、初期設定を返す
            if (prefTemp == null)
            {
                // A new instance carries the field initializers, e.g. pageNumber true,
                // enableHistory true, stretch Uniform and history null.
                prefTemp = new Preferences();
            }
            return prefTemp;
        }

        /// <summary>前回起動した時の設定を保存する</summary>
        /// <returns>成功ならtrue</returns>
        public bool Save()
        {
            bool ret = false;

            // set folder
            string strDir = GetSettingDirPath();
            // Save can be the first write on a machine, so the folder is created before the file
            // is opened; CreateDirectory also builds any missing parent folders.
            if (!System.IO.Directory.Exists(strDir))
            {
                System.IO.Directory.CreateDirectory(strDir);
            }

            // write file
            XmlSerializer serializer = new XmlSerializer(typeof(Preferences));
            // FileMode.Create truncates an existing file, so the previous settings are replaced
            // wholesale; exceptions from here or from Serialize reach the caller rather than
            // producing false.
            FileStream fs = new FileStream(GetSettingFilePath(), FileMode.Create);
            if (fs != null)
            {
                // Writes every public field of this instance, including the history collection, as
                // XML elements.
                serializer.Serialize(fs, this);
                fs.Close();
                ret = true;
            }

            return ret;
        }
    }
}
