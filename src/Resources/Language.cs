namespace Resto.Front.Api.DrabeDex.Resources {
        /// <summary>
        ///   A strongly-typed resource class, for looking up localized strings, etc.
        /// </summary>
        // Этот класс создан автоматически классом StronglyTypedResourceBuilder
        // с помощью такого средства, как ResGen или Visual Studio.
        // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
        // с параметром /str или перестройте свой проект VS.
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        internal class Language {
            
            private static global::System.Resources.ResourceManager resourceMan;
            
            private static global::System.Globalization.CultureInfo resourceCulture;
            
            [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            internal Language() {
            }
            
            /// <summary>
            ///   Returns the cached ResourceManager instance used by this class.
            /// </summary>
            [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
            internal static global::System.Resources.ResourceManager ResourceManager {
                get {
                    // Created lazily on first access; no lock, so concurrent first calls may each
                    // build one, which is harmless as they are equivalent.
                    if ((resourceMan == null)) {
                        global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Resto.Front.Api.DrabeDex.Resources.Language", typeof(Language).Assembly);
                        resourceMan = temp;
                    }
                    return resourceMan;
                }
            }
            
            /// <summary>
            ///   Overrides the current thread's CurrentUICulture property for all
            ///   resource lookups using this strongly typed resource class.
            /// </summary>
            [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
            internal static global::System.Globalization.CultureInfo Culture {
                get {
                    // A null culture means lookups use the current thread's UI culture.
                    return resourceCulture;
                }
                set {
                    resourceCulture = value;
                }
            }
            
            /// <summary>
            ///   Ищет локализованную строку, связанную с CafeSessionIsClosedError.
            /// </summary>
            internal static string CafeSessionIsClosedError {
                get {
                    // Returns null if the key is missing from the resources.
                    return ResourceManager.GetString("CafeSessionIsClosedError", resourceCulture);
                }
            }
            
            /// <summary>
            ///   Ищет локализованную строку, связанную с Prepayment.
            /// </summary>
            internal static string Prepayment {
                get {
                    return ResourceManager.GetString("Prepayment", resourceCulture);
                }
            }
            
            /// <summary>
            ///   Ищет локализованную строку, связанную с TooLongCafeSessionError.
            /// </summary>
            internal static string TooLongCafeSessionError {
                get {
                    return ResourceManager.GetString("TooLongCafeSessionError", resourceCulture);
                }
            }
        }
}
