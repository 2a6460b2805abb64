namespace PictureSetViewLite.Properties {
    using System;
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PictureSetViewLite.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   このリソース クラスを使用して、すべての文字列の検索に対する現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   PictureSetViewLite を検索します。
        /// </summary>
        public static string r_About {
            get {
                return ResourceManager.GetString("r_About", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Alphabetical(A-Z) を検索します。
        /// </summary>
        public static string r_Alphabetical {
            get {
                return ResourceManager.GetString("r_Alphabetical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Close を検索します。
        /// </summary>
        public static string r_Close {
            get {
                return ResourceManager.GetString("r_Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Exit を検索します。
        /// </summary>
        public static string r_Exit {
            get {
                return ResourceManager.GetString("r_Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Image File を検索します。
        /// </summary>
        public static string r_FileFilterName {
            get {
                return ResourceManager.GetString("r_FileFilterName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Files を検索します。
        /// </summary>
        public static string r_Files {
            get {
                return ResourceManager.GetString("r_Files", resourceCulture);
            }
        }
        
        /// <summary>
        ///   History を検索します。
        /// </summary>
        public static string r_FilesDlgTitle {
            get {
                return ResourceManager.GetString("r_FilesDlgTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Full を検索します。
        /// </summary>
        public static string r_Full {
            get {
                return ResourceManager.GetString("r_Full", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Go を検索します。
        /// </summary>
        public static string r_Go {
            get {
                return ResourceManager.GetString("r_Go", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Go Menu を検索します。
        /// </summary>
        public static string r_GoMenu {
            get {
                return ResourceManager.GetString("r_GoMenu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Gray Scale を検索します。
        /// </summary>
        public static string r_GrayScale {
            get {
                return ResourceManager.GetString("r_GrayScale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   History を検索します。
        /// </summary>
        public static string r_History {
            get {
                return ResourceManager.GetString("r_History", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Left to Right を検索します。
        /// </summary>
        public static string r_LtoR {
            get {
                return ResourceManager.GetString("r_LtoR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Minimize を検索します。
        /// </summary>
        public static string r_Minimize {
            get {
                return ResourceManager.GetString("r_Minimize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Next を検索します。
        /// </summary>
        public static string r_Next {
            get {
                return ResourceManager.GetString("r_Next", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Next One を検索します。
        /// </summary>
        public static string r_Next1 {
            get {
                return ResourceManager.GetString("r_Next1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Select を検索します。
        /// </summary>
        public static string r_OK {
            get {
                return ResourceManager.GetString("r_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Open を検索します。
        /// </summary>
        public static string r_Open {
            get {
                return ResourceManager.GetString("r_Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Open Recent を検索します。
        /// </summary>
        public static string r_OpenRecent {
            get {
                return ResourceManager.GetString("r_OpenRecent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Page Number を検索します。
        /// </summary>
        public static string r_PageNumber {
            get {
                return ResourceManager.GetString("r_PageNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Prev を検索します。
        /// </summary>
        public static string r_Prev {
            get {
                return ResourceManager.GetString("r_Prev", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Prev One を検索します。
        /// </summary>
        public static string r_Prev1 {
            get {
                return ResourceManager.GetString("r_Prev1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Single を検索します。
        /// </summary>
        public static string r_Single {
            get {
                return ResourceManager.GetString("r_Single", resourceCulture);
            }
        }
        
        /// <summary>
        ///   With Subdirectory を検索します。
        /// </summary>
        public static string r_WithSubdirectory {
            get {
                return ResourceManager.GetString("r_WithSubdirectory", resourceCulture);
            }
        }
    }
}
