namespace WellaRen {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ResourceBraneno {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ResourceBraneno() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WellaRen.ResourceBraneno", typeof(ResourceBraneno).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AppTitle {
            get {
                return ResourceManager.GetString("AppTitle", resourceCulture);
            }
        }
        
        internal static string CanvasCrossed {
            get {
                return ResourceManager.GetString("CanvasCrossed", resourceCulture);
            }
        }
        
        internal static string CanvasFine {
            get {
                return ResourceManager.GetString("CanvasFine", resourceCulture);
            }
        }
        
        internal static string CanvasHemp {
            get {
                return ResourceManager.GetString("CanvasHemp", resourceCulture);
            }
        }
        
        internal static string CanvasLoose {
            get {
                return ResourceManager.GetString("CanvasLoose", resourceCulture);
            }
        }
        
        internal static string CanvasMedium {
            get {
                return ResourceManager.GetString("CanvasMedium", resourceCulture);
            }
        }
        
        internal static string CorkMarble {
            get {
                return ResourceManager.GetString("CorkMarble", resourceCulture);
            }
        }
        
        internal static string CorkNatural {
            get {
                return ResourceManager.GetString("CorkNatural", resourceCulture);
            }
        }
        
        internal static string Edleen {
            get {
                return ResourceManager.GetString("Edleen", resourceCulture);
            }
        }
        
        internal static string ErBrowse {
            get {
                return ResourceManager.GetString("ErBrowse", resourceCulture);
            }
        }
        
        internal static string ErOpenImage {
            get {
                return ResourceManager.GetString("ErOpenImage", resourceCulture);
            }
        }
        
        internal static string Estpa {
            get {
                return ResourceManager.GetString("Estpa", resourceCulture);
            }
        }
        
        internal static string Farica {
            get {
                return ResourceManager.GetString("Farica", resourceCulture);
            }
        }
        
        internal static string Gotchi {
            get {
                return ResourceManager.GetString("Gotchi", resourceCulture);
            }
        }
        
        internal static string Illena {
            get {
                return ResourceManager.GetString("Illena", resourceCulture);
            }
        }
        
        internal static string Ira {
            get {
                return ResourceManager.GetString("Ira", resourceCulture);
            }
        }
        
        internal static string Liks {
            get {
                return ResourceManager.GetString("Liks", resourceCulture);
            }
        }
        
        internal static string LimitFormX {
            get {
                return ResourceManager.GetString("LimitFormX", resourceCulture);
            }
        }
        
        internal static string LimitFormXnon {
            get {
                return ResourceManager.GetString("LimitFormXnon", resourceCulture);
            }
        }
        
        internal static string LimitFormY {
            get {
                return ResourceManager.GetString("LimitFormY", resourceCulture);
            }
        }
        
        internal static string LimitFormYnon {
            get {
                return ResourceManager.GetString("LimitFormYnon", resourceCulture);
            }
        }
        
        internal static string MenuAdd {
            get {
                return ResourceManager.GetString("MenuAdd", resourceCulture);
            }
        }
        
        internal static string MenuAddRegular {
            get {
                return ResourceManager.GetString("MenuAddRegular", resourceCulture);
            }
        }
        
        internal static string MenuAddScore {
            get {
                return ResourceManager.GetString("MenuAddScore", resourceCulture);
            }
        }
        
        internal static string MenuDelete {
            get {
                return ResourceManager.GetString("MenuDelete", resourceCulture);
            }
        }
        
        internal static string MenuHelp {
            get {
                return ResourceManager.GetString("MenuHelp", resourceCulture);
            }
        }
        
        internal static string MenuOrder {
            get {
                return ResourceManager.GetString("MenuOrder", resourceCulture);
            }
        }
        
        internal static string MenuOrderDown {
            get {
                return ResourceManager.GetString("MenuOrderDown", resourceCulture);
            }
        }
        
        internal static string MenuOrderUp {
            get {
                return ResourceManager.GetString("MenuOrderUp", resourceCulture);
            }
        }
        
        internal static string MenuRegistration {
            get {
                return ResourceManager.GetString("MenuRegistration", resourceCulture);
            }
        }
        
        internal static string MenuReset {
            get {
                return ResourceManager.GetString("MenuReset", resourceCulture);
            }
        }
        
        internal static string MenuUpdateApp {
            get {
                return ResourceManager.GetString("MenuUpdateApp", resourceCulture);
            }
        }
        
        internal static string MessageFullRack {
            get {
                return ResourceManager.GetString("MessageFullRack", resourceCulture);
            }
        }
        
        internal static string MessageInet {
            get {
                return ResourceManager.GetString("MessageInet", resourceCulture);
            }
        }
        
        internal static string MessageInstall {
            get {
                return ResourceManager.GetString("MessageInstall", resourceCulture);
            }
        }
        
        internal static string MessageInvalidScore {
            get {
                return ResourceManager.GetString("MessageInvalidScore", resourceCulture);
            }
        }
        
        internal static string MessageIsnotFullScore {
            get {
                return ResourceManager.GetString("MessageIsnotFullScore", resourceCulture);
            }
        }
        
        internal static string MessageIsnotScore {
            get {
                return ResourceManager.GetString("MessageIsnotScore", resourceCulture);
            }
        }
        
        internal static string MessageLoadScore {
            get {
                return ResourceManager.GetString("MessageLoadScore", resourceCulture);
            }
        }
        
        internal static string MessageLoadSure {
            get {
                return ResourceManager.GetString("MessageLoadSure", resourceCulture);
            }
        }
        
        internal static string MessageReadDone {
            get {
                return ResourceManager.GetString("MessageReadDone", resourceCulture);
            }
        }
        
        internal static string MessageRegistNg {
            get {
                return ResourceManager.GetString("MessageRegistNg", resourceCulture);
            }
        }
        
        internal static string MessageRegistOk {
            get {
                return ResourceManager.GetString("MessageRegistOk", resourceCulture);
            }
        }
        
        internal static string MessageScoreDescription {
            get {
                return ResourceManager.GetString("MessageScoreDescription", resourceCulture);
            }
        }
        
        internal static string MessageScoreTitle {
            get {
                return ResourceManager.GetString("MessageScoreTitle", resourceCulture);
            }
        }
        
        internal static string MessageSureReset {
            get {
                return ResourceManager.GetString("MessageSureReset", resourceCulture);
            }
        }
        
        internal static string MessageUpdate {
            get {
                return ResourceManager.GetString("MessageUpdate", resourceCulture);
            }
        }
        
        internal static string MessageWait {
            get {
                return ResourceManager.GetString("MessageWait", resourceCulture);
            }
        }
        
        internal static string PaperMedium {
            get {
                return ResourceManager.GetString("PaperMedium", resourceCulture);
            }
        }
        
        internal static string PaperPastel {
            get {
                return ResourceManager.GetString("PaperPastel", resourceCulture);
            }
        }
        
        internal static string PaperRough {
            get {
                return ResourceManager.GetString("PaperRough", resourceCulture);
            }
        }
        
        internal static string PaperSmooth {
            get {
                return ResourceManager.GetString("PaperSmooth", resourceCulture);
            }
        }
        
        internal static string Parmi {
            get {
                return ResourceManager.GetString("Parmi", resourceCulture);
            }
        }
        
        internal static string PathHelp {
            get {
                return ResourceManager.GetString("PathHelp", resourceCulture);
            }
        }
        
        internal static string Patomis {
            get {
                return ResourceManager.GetString("Patomis", resourceCulture);
            }
        }
        
        internal static string Plaster {
            get {
                return ResourceManager.GetString("Plaster", resourceCulture);
            }
        }
        
        internal static string Plince {
            get {
                return ResourceManager.GetString("Plince", resourceCulture);
            }
        }
        
        internal static string Ponit {
            get {
                return ResourceManager.GetString("Ponit", resourceCulture);
            }
        }
        
        internal static string Purts {
            get {
                return ResourceManager.GetString("Purts", resourceCulture);
            }
        }
        
        internal static string Quapeo {
            get {
                return ResourceManager.GetString("Quapeo", resourceCulture);
            }
        }

        internal static string Rabica {
            get {
                return ResourceManager.GetString("Rabica", resourceCulture);
            }
        }
        
        internal static string SandFine {
            get {
                return ResourceManager.GetString("SandFine", resourceCulture);
            }
        }
        
        internal static string SandRough {
            get {
                return ResourceManager.GetString("SandRough", resourceCulture);
            }
        }
        
        internal static string Saplet {
            get {
                return ResourceManager.GetString("Saplet", resourceCulture);
            }
        }
        
        internal static string Stone {
            get {
                return ResourceManager.GetString("Stone", resourceCulture);
            }
        }
        
        internal static string StuccoRough {
            get {
                return ResourceManager.GetString("StuccoRough", resourceCulture);
            }
        }
        
        internal static string StuccoSmooth {
            get {
                return ResourceManager.GetString("StuccoSmooth", resourceCulture);
            }
        }
        
        internal static string TrialTitle {
            get {
                return ResourceManager.GetString("TrialTitle", resourceCulture);
            }
        }
        
        internal static string UrlHome {
            get {
                return ResourceManager.GetString("UrlHome", resourceCulture);
            }
        }
        
        internal static string UrlNews {
            get {
                return ResourceManager.GetString("UrlNews", resourceCulture);
            }
        }
        
        internal static string UrlPurchase {
            get {
                return ResourceManager.GetString("UrlPurchase", resourceCulture);
            }
        }
        
        internal static string Vufea {
            get {
                return ResourceManager.GetString("Vufea", resourceCulture);
            }
        }
        
        internal static string Washi {
            get {
                return ResourceManager.GetString("Washi", resourceCulture);
            }
        }
        
        internal static string WoodRough {
            get {
                return ResourceManager.GetString("WoodRough", resourceCulture);
            }
        }
        
        internal static string WoodSmooth {
            get {
                return ResourceManager.GetString("WoodSmooth", resourceCulture);
            }
        }
    }
}
