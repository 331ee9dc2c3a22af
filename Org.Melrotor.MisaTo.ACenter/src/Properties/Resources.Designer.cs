namespace Org.Melrotor.MisaTo.ACenter.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Org.Melrotor.MisaTo.ACenter.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        private static global::System.Drawing.Bitmap get(string name) {
            return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject(name, resourceCulture)));
        }
        
        internal static global::System.Drawing.Bitmap ico_aplicacion_inicio { get { return get("ico_aplicacion_inicio"); } }
        internal static global::System.Drawing.Bitmap ico_idioma { get { return get("ico_idioma"); } }
        internal static global::System.Drawing.Bitmap ico_librerias_pkcs11 { get { return get("ico_librerias_pkcs11"); } }
        internal static global::System.Drawing.Bitmap ico_opciones_avanzadas { get { return get("ico_opciones_avanzadas"); } }
        internal static global::System.Drawing.Bitmap ico_opciones_proxy { get { return get("ico_opciones_proxy"); } }
        internal static global::System.Drawing.Bitmap ico_opciones_log { get { return get("ico_opciones_log"); } }
        internal static global::System.Drawing.Bitmap ico_opciones_actualizaciones { get { return get("ico_opciones_actualizaciones"); } }
        internal static global::System.Drawing.Bitmap img_cabecera { get { return get("img_cabecera"); } }
        internal static global::System.Drawing.Bitmap img_pie { get { return get("img_pie"); } }
        internal static global::System.Drawing.Bitmap news_loading { get { return get("news_loading"); } }
    }
}
