namespace Ixrero.Lesen.Properties {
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
    internal class Resources_Du {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources_Du() {
        }
        
        /// <summary>
        ///   このクラスによって使用されるキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ixrero.Lesen.Properties.Resources-Du", typeof(Resources_Du).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   メールの件名のローカライズされた文字列を検索します。
        /// </summary>
        internal static string App_MaiItem_Subject {
            get {
                return ResourceManager.GetString("App_MaiItem_Subject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Log files are attached to this email. に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string App_MailItem_Text {
            get {
                return ResourceManager.GetString("App_MailItem_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Unhandled Exception に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string App_UnhandledException_Caption {
            get {
                return ResourceManager.GetString("App_UnhandledException_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   An exception occurred! Would you like to send an email with all log files attached? に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string App_UnhandledException_Text {
            get {
                return ResourceManager.GetString("App_UnhandledException_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Erstellen に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string ChildMenuPage_Create {
            get {
                return ResourceManager.GetString("ChildMenuPage_Create", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wirklich löschen? に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string ChildMenuPage_DeleteChild_Caption {
            get {
                return ResourceManager.GetString("ChildMenuPage_DeleteChild_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Möchtest du das Kind wirklich löschen? に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string ChildMenuPage_DeleteChild_Text {
            get {
                return ResourceManager.GetString("ChildMenuPage_DeleteChild_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wähle zuerst ein Kind aus, indem du auf „Kind ändern“ klickst oder lege ein neues Kind mit dem „Neues Kind“
        ///Button an.Anschliessend geht es weiter, indem du einfach auf die Buchstaben „A“ oder „B“ klickst. に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string ChildMenuPage_Help {
            get {
                return ResourceManager.GetString("ChildMenuPage_Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Kein Kind angemeldet に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string ChildMenuPage_NoChild_Caption {
            get {
                return ResourceManager.GetString("ChildMenuPage_NoChild_Caption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Es ist kein Kind angemeldet. Willst du ein neues Kind anlegen? に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string ChildMenuPage_NoChild_Text {
            get {
                return ResourceManager.GetString("ChildMenuPage_NoChild_Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Suche den Buchstaben bzw. das passende Wort zum Bild. に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string FibelMenuPage_Help {
            get {
                return ResourceManager.GetString("FibelMenuPage_Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Kind に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string General_Child {
            get {
                return ResourceManager.GetString("General_Child", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Begleitheft geladen に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string General_DataLoaded {
            get {
                return ResourceManager.GetString("General_DataLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Rechne {0} Aufgaben und erreiche mindestens {1}% richtige. に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string General_Exam {
            get {
                return ResourceManager.GetString("General_Exam", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Übe dich. Die Anzahl der Aufgaben ist flexibel. に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string General_Practice {
            get {
                return ResourceManager.GetString("General_Practice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Suche das passende Wort zum Bild. に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string MainMenuPage_Help {
            get {
                return ResourceManager.GetString("MainMenuPage_Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Schreibe alle Wörter richtig auf. に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string PracticeMenuPage_Help {
            get {
                return ResourceManager.GetString("PracticeMenuPage_Help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ergebnis (% richtig) ist mindestens に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string PracticeResultPage_ScoreReached {
            get {
                return ResourceManager.GetString("PracticeResultPage_ScoreReached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Schaue dir deine Ergebnisse an, wenn du fertig bist. に類似したローカライズされた文字列を検索します。
        /// </summary>
        internal static string PracticeSummaryPage_Help {
            get {
                return ResourceManager.GetString("PracticeSummaryPage_Help", resourceCulture);
            }
        }
    }
}
