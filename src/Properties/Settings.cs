/*
 * Generated application settings that hold the default web service address; the generated
 * wsTestProtocol client reads it in its constructor, and MedInfo then replaces it with the
 * configured root plus the service path.
 */
namespace Medusa.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// One shared instance, wrapped by Synchronized so that concurrent access to it is
        /// serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://webservice.example/se/public/webservices/interface/wsTestProtocol.asmx")]
        public string Medusa_se_garrotix_medusa_wsTestProtocol {
            get {
                // Looks the value up by name, so the settings key must match this property name.
                return ((string)(this["Medusa_se_garrotix_medusa_wsTestProtocol"]));
            }
        }
    }
}
