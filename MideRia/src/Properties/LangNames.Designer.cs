namespace MideRia.Properties {
    /// <summary>
    ///   一個強型別資源類別，用以查詢當地語系化的字串等等。
    /// </summary>
    // 這個類別是自動利用 StronglyTypedResourceBuilder
    // 類別透過類似 ResGen 或 Visual Studio 的工具。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後再重新執行 ResGen
    // (以 /str 選項)，或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LangNames {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LangNames() {
        }
        
        /// <summary>
        ///   傳回这個類別使用的快取的 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MideRia.Properties.LangNames", typeof(LangNames).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   以這個強類型資源類別，對所有資源查閱
        ///   覆寫目前執行緒的 CurrentUICulture 屬性。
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
        ///   查詢類似 Afrikaans 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_AFRIKAANS {
            get {
                return ResourceManager.GetString("IDS_TRAN_AFRIKAANS", resourceCulture);
            }
        }

        /// <summary>
        ///   查詢類似 Albanian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_ALBANIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_ALBANIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Amharic 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_AMHARIC {
            get {
                return ResourceManager.GetString("IDS_TRAN_AMHARIC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Arabic 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_ARABIC {
            get {
                return ResourceManager.GetString("IDS_TRAN_ARABIC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Armenian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_ARMENIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_ARMENIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Azerbaijani 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_AZERBAIJANI {
            get {
                return ResourceManager.GetString("IDS_TRAN_AZERBAIJANI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Basque 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_BASQUE {
            get {
                return ResourceManager.GetString("IDS_TRAN_BASQUE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Belarusian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_BELARUSIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_BELARUSIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Bengali 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_BENGALI {
            get {
                return ResourceManager.GetString("IDS_TRAN_BENGALI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Bosnian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_BOSNIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_BOSNIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Bulgarian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_BULGARIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_BULGARIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Burmese 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_BURMESE {
            get {
                return ResourceManager.GetString("IDS_TRAN_BURMESE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Catalan 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CATALAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_CATALAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Cebuano 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CEBUANO {
            get {
                return ResourceManager.GetString("IDS_TRAN_CEBUANO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Chinese-Guangdong 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CHINESE_GUANGDONG {
            get {
                return ResourceManager.GetString("IDS_TRAN_CHINESE_GUANGDONG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Chinese-Hongkong 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CHINESE_HONGKONG {
            get {
                return ResourceManager.GetString("IDS_TRAN_CHINESE_HONGKONG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Chinese-Hongkong_H 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CHINESE_HONGKONG_H {
            get {
                return ResourceManager.GetString("IDS_TRAN_CHINESE_HONGKONG_H", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Chinese-Hongkong_V 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CHINESE_HONGKONG_V {
            get {
                return ResourceManager.GetString("IDS_TRAN_CHINESE_HONGKONG_V", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Chinese-Shanghai 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CHINESE_SHANGHAI {
            get {
                return ResourceManager.GetString("IDS_TRAN_CHINESE_SHANGHAI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Chinese-Simplified 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CHINESE_SIMPLIFIED {
            get {
                return ResourceManager.GetString("IDS_TRAN_CHINESE_SIMPLIFIED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Chinese-Simplified_H 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CHINESE_SIMPLIFIED_H {
            get {
                return ResourceManager.GetString("IDS_TRAN_CHINESE_SIMPLIFIED_H", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Chinese-Simplified_V 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CHINESE_SIMPLIFIED_V {
            get {
                return ResourceManager.GetString("IDS_TRAN_CHINESE_SIMPLIFIED_V", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Chinese_Traditional 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CHINESE_TRADITIONAL {
            get {
                return ResourceManager.GetString("IDS_TRAN_CHINESE_TRADITIONAL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Chinese_Traditional_H 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CHINESE_TRADITIONAL_H {
            get {
                return ResourceManager.GetString("IDS_TRAN_CHINESE_TRADITIONAL_H", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Chinese_Traditional_V 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CHINESE_TRADITIONAL_V {
            get {
                return ResourceManager.GetString("IDS_TRAN_CHINESE_TRADITIONAL_V", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Corsican 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CORSICAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_CORSICAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Croatian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CROATIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_CROATIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Czech 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_CZECH {
            get {
                return ResourceManager.GetString("IDS_TRAN_CZECH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Danish 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_DANISH {
            get {
                return ResourceManager.GetString("IDS_TRAN_DANISH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Dutch 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_DUTCH {
            get {
                return ResourceManager.GetString("IDS_TRAN_DUTCH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Dutch-Belgium 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_DUTCH_BELGIUM {
            get {
                return ResourceManager.GetString("IDS_TRAN_DUTCH-BELGIUM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Dutch-Netherlands 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_DUTCH_Netherlands {
            get {
                return ResourceManager.GetString("IDS_TRAN_DUTCH-Netherlands", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 English 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_ENGLISH {
            get {
                return ResourceManager.GetString("IDS_TRAN_ENGLISH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Esperanto 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_ESPERANTO {
            get {
                return ResourceManager.GetString("IDS_TRAN_ESPERANTO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Estonian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_ESTONIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_ESTONIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Filipino 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_FILIPINO {
            get {
                return ResourceManager.GetString("IDS_TRAN_FILIPINO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Finnish 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_FINNISH {
            get {
                return ResourceManager.GetString("IDS_TRAN_FINNISH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 French 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_FRENCH {
            get {
                return ResourceManager.GetString("IDS_TRAN_FRENCH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Frisian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_FRISIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_FRISIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Galician 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_GALICIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_GALICIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Georgian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_GEORGIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_GEORGIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 German 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_GERMAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_GERMAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 German-Luxembourg 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_GERMAN_Luxembourg {
            get {
                return ResourceManager.GetString("IDS_TRAN_GERMAN-Luxembourg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 German-new_spelling 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_GERMAN_new_spelling {
            get {
                return ResourceManager.GetString("IDS_TRAN_GERMAN-new_spelling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Greek 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_GREEK {
            get {
                return ResourceManager.GetString("IDS_TRAN_GREEK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Gujarati 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_GUJARATI {
            get {
                return ResourceManager.GetString("IDS_TRAN_GUJARATI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Haitian-Creole 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_HAITIANCREOLE {
            get {
                return ResourceManager.GetString("IDS_TRAN_HAITIANCREOLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Hebrew 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_HEBREW {
            get {
                return ResourceManager.GetString("IDS_TRAN_HEBREW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Hindi 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_HINDI {
            get {
                return ResourceManager.GetString("IDS_TRAN_HINDI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Hmong 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_HMONG {
            get {
                return ResourceManager.GetString("IDS_TRAN_HMONG", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Hungarian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_HUNGARIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_HUNGARIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Icelandic 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_ICELANDIC {
            get {
                return ResourceManager.GetString("IDS_TRAN_ICELANDIC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Indonesian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_INDONESIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_INDONESIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Irish 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_IRISH {
            get {
                return ResourceManager.GetString("IDS_TRAN_IRISH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Italian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_ITALIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_ITALIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Japanese 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_JAPANESE {
            get {
                return ResourceManager.GetString("IDS_TRAN_JAPANESE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Japanese_H 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_JAPANESE_H {
            get {
                return ResourceManager.GetString("IDS_TRAN_JAPANESE_H", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Japanese_V 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_JAPANESE_V {
            get {
                return ResourceManager.GetString("IDS_TRAN_JAPANESE_V", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Javanese 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_JAVANESE {
            get {
                return ResourceManager.GetString("IDS_TRAN_JAVANESE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Kannada 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_KANNADA {
            get {
                return ResourceManager.GetString("IDS_TRAN_KANNADA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Kazakh 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_KAZAKH {
            get {
                return ResourceManager.GetString("IDS_TRAN_KAZAKH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Khmer 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_KHMER {
            get {
                return ResourceManager.GetString("IDS_TRAN_KHMER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Korean 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_KOREAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_KOREAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Kyrgyz 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_KYRGYZ {
            get {
                return ResourceManager.GetString("IDS_TRAN_KYRGYZ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Lao 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_LAO {
            get {
                return ResourceManager.GetString("IDS_TRAN_LAO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Latin 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_LATIN {
            get {
                return ResourceManager.GetString("IDS_TRAN_LATIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Latvian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_LATVIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_LATVIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Lithuanian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_LITHUANIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_LITHUANIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Macedonian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_MACEDONIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_MACEDONIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Malay 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_MALAY {
            get {
                return ResourceManager.GetString("IDS_TRAN_MALAY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Maltese 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_MALTESE {
            get {
                return ResourceManager.GetString("IDS_TRAN_MALTESE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Marathi 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_MARATHI {
            get {
                return ResourceManager.GetString("IDS_TRAN_MARATHI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Mongolian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_MONGOLIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_MONGOLIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Nepali 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_NEPALI {
            get {
                return ResourceManager.GetString("IDS_TRAN_NEPALI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Norwegian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_NORWEGIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_NORWEGIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Norwegian-Bokmal 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_NORWEGIAN_Bokmal {
            get {
                return ResourceManager.GetString("IDS_TRAN_NORWEGIAN-Bokmal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Norwegian-Nynorsk 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_NORWEGIAN_Nynorsk {
            get {
                return ResourceManager.GetString("IDS_TRAN_NORWEGIAN-Nynorsk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Pashto 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_PASHTO {
            get {
                return ResourceManager.GetString("IDS_TRAN_PASHTO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Persian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_PERSIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_PERSIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Polish 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_POLISH {
            get {
                return ResourceManager.GetString("IDS_TRAN_POLISH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Portuguese 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_PORTUGUESE {
            get {
                return ResourceManager.GetString("IDS_TRAN_PORTUGUESE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Portuguese-Brazil 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_PORTUGUESE_Brazil {
            get {
                return ResourceManager.GetString("IDS_TRAN_PORTUGUESE-Brazil", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Portuguese-Portugal 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_PORTUGUESE_Portugal {
            get {
                return ResourceManager.GetString("IDS_TRAN_PORTUGUESE-Portugal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Region-ASIA 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_REGION_ASIA {
            get {
                return ResourceManager.GetString("IDS_TRAN_REGION-ASIA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Region-EE的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_REGION_EE {
            get {
                return ResourceManager.GetString("IDS_TRAN_REGION-EE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Region-NE 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_REGION_NE {
            get {
                return ResourceManager.GetString("IDS_TRAN_REGION-NE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Region-WESA 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_REGION_WESA {
            get {
                return ResourceManager.GetString("IDS_TRAN_REGION-WESA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Romanian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_ROMANIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_ROMANIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Russian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_RUSSIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_RUSSIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Russian-old_spelling 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_RUSSIAN_old_spelling {
            get {
                return ResourceManager.GetString("IDS_TRAN_RUSSIAN-old_spelling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Serbian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_SERBIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_SERBIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Sinhala 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_SINHALA {
            get {
                return ResourceManager.GetString("IDS_TRAN_SINHALA", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Slovak 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_SLOVAK {
            get {
                return ResourceManager.GetString("IDS_TRAN_SLOVAK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Slovenian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_SLOVENIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_SLOVENIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Spanish 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_SPANISH {
            get {
                return ResourceManager.GetString("IDS_TRAN_SPANISH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Sundanese 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_SUNDANESE {
            get {
                return ResourceManager.GetString("IDS_TRAN_SUNDANESE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Swahili 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_SWAHILI {
            get {
                return ResourceManager.GetString("IDS_TRAN_SWAHILI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Swedish 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_SWEDISH {
            get {
                return ResourceManager.GetString("IDS_TRAN_SWEDISH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Tamil 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_TAMIL {
            get {
                return ResourceManager.GetString("IDS_TRAN_TAMIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Telugu 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_TELUGU {
            get {
                return ResourceManager.GetString("IDS_TRAN_TELUGU", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Thai 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_THAI {
            get {
                return ResourceManager.GetString("IDS_TRAN_THAI", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Tibetan 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_TIBETAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_TIBETAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Turkish 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_TURKISH {
            get {
                return ResourceManager.GetString("IDS_TRAN_TURKISH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Ukrainian 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_UKRAINIAN {
            get {
                return ResourceManager.GetString("IDS_TRAN_UKRAINIAN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Urdu 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_URDU {
            get {
                return ResourceManager.GetString("IDS_TRAN_URDU", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Uyghur 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_UYGHUR {
            get {
                return ResourceManager.GetString("IDS_TRAN_UYGHUR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Uzbek 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_UZBEK {
            get {
                return ResourceManager.GetString("IDS_TRAN_UZBEK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Vietnamese 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_VIETNAMESE {
            get {
                return ResourceManager.GetString("IDS_TRAN_VIETNAMESE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Welsh 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_WELSH {
            get {
                return ResourceManager.GetString("IDS_TRAN_WELSH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Yiddish 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_YIDDISH {
            get {
                return ResourceManager.GetString("IDS_TRAN_YIDDISH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Zulu 的當地語系化字串。
        /// </summary>
        internal static string IDS_TRAN_ZULU {
            get {
                return ResourceManager.GetString("IDS_TRAN_ZULU", resourceCulture);
            }
        }
    }
}
