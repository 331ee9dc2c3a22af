using System;
using System.Collections.Generic;
using System.Configuration;
using Org.Melrotor.MisaTo.NortaRio.Configuration;
using System.Xml.Serialization;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.API_Firma;

namespace Org.Melrotor.MisaTo.Firma
{
    /// <summary>
    /// Clase que usa Microsoft para almacenar las configuraciones del usuario.
    /// </summary>
    [SettingsProvider(typeof(CustomXmlSettingsProvider))]
    [SettingsSerializeAs(SettingsSerializeAs.ProviderSpecific)]
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    public sealed class ThemeSettings : ApplicationSettingsBase
    {
        public ThemeSettings()
        {
        }
        private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        public override void Save()
        {
            base.Save();
            CustomXmlSettingsProvider.Save(this);
        }

        private static ThemeSettings defaultInstance = ((ThemeSettings)(ApplicationSettingsBase.Synchronized(new ThemeSettings())));

        public static ThemeSettings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        public SignConfigRestrictions signConfigRestrictions
        {
            get
            {
                return (SignConfigRestrictions)this["signConfigRestrictions"];
            }
            set
            {
                this["signConfigRestrictions"] = value;
            }
        }

        [UserScopedSetting]
        [System.Diagnostics.DebuggerNonUserCode]
        public FirmaConfigurationRestrictions firmaConfigRestrictions
        {
            get
            {
                return (FirmaConfigurationRestrictions)this["firmaConfigRestrictions"];
            }
            set
            {
                this["firmaConfigRestrictions"] = value;
            }
        }
    }



    /// <summary>
    /// Información relacionada con un servidor TSA
    /// A tener en cuenta: El serializador que usamos en Settings no serializa bien los enumerados
    /// </summary>
    [Serializable]
    [CustomSerializable()]
    public class TSAServerData : ICloneable
    {
        // Atributos con acceso en lectura/escritura
        [CustomSerializable()]
        public string uniq;
        [CustomSerializable()]
        private string nombre_desc;
        [CustomSerializable()]
        private string url;
        [CustomSerializable()]
        private string user;
        [CustomSerializable()]
        private string pass;
        [CustomSerializable()]
        private string policyId;
        [CustomSerializable()]
        private Boolean preemptive;
        [CustomSerializable()]
        private Boolean includeNonce;
        [CustomSerializable()]
        private Boolean needs_auth;
        [CustomSerializable()]
        private Boolean is_system;
        [CustomSerializable()]
        private TSAHashAlg _tsaHashAlg;

        public TSAServerData()
        {
            uniq = genUUID();
        }

        public static string genUUID()
        {
            return System.Guid.NewGuid().ToString();
        }

        public TSAServerData(string nom, string uniq, string uri, string user, string pass, Boolean isAuth, Boolean isSyst, string policyid, TSAHashAlg newtsHashA, Boolean preemptive, Boolean includeNonce)
        {
            this.nombre_desc = nom;
            this.uniq = uniq;
            this.url = uri;
            this.user = user;
            this.pass = pass;
            this.policyId = policyid;
            this.is_system = isSyst;
            this.needs_auth = isAuth;
            this.tsaHashAlg = newtsHashA;
            this.preemptive = preemptive;
            this.includeNonce = includeNonce;
        }

        public enum TSAHashAlg
        {
            SHA1, SHA256
        }

        public String Nombre
        {
            get { return this.nombre_desc; }
            set { this.nombre_desc = value; }
        }

        public String Url
        {
            get { return this.url; }
            set { this.url = value; }
        }

        public String Usuario
        {
            get { return this.user; }
            set { this.user = value; }
        }

        public String Password
        {
            get { return this.pass; }
            set { this.pass = value; }
        }

        public String PolicyId
        {
            get { return this.policyId; }
            set { this.policyId = value; }
        }

        public Boolean Preemptive
        {
            get { return this.preemptive; }
            set { this.preemptive = value; }
        }

        public Boolean IncludeNonce
        {
            get { return this.includeNonce; }
            set { this.includeNonce = value; }
        }

        public Boolean Autenticado
        {
            get { return this.needs_auth; }
            set { this.needs_auth = value; }
        }

        public Boolean DeSistema
        {
            get { return this.is_system; }
            set { this.is_system = value; }
        }

        public TSAHashAlg tsaHashAlg
        {
            get { return _tsaHashAlg; }
            set { _tsaHashAlg = value; }
        }

        #region Manejo de serialización

        // Colección de objetos TSAServerData que se va a guardar en la configuracion
        [CustomSerializable]
        public class GrupoServidores
        {
            private GrupoServidores()
            {
                _listaServidores = new List<TSAServerData>();
            }
            public GrupoServidores(List<TSAServerData> servidores)
                : this()
            {
                foreach (TSAServerData ts in servidores)
                {
                    if (!ts.DeSistema)
                    {
                        _listaServidores.Add(ts);
                    }
                }
            }

            // Toma los servidores del diccionario, salvo los del sistema.
            public GrupoServidores(Dictionary<string, TSAServerData> servidores)
                : this()
            {
                foreach (KeyValuePair<string, TSAServerData> valor in servidores)
                {
                    if (!valor.Value.DeSistema)
                    {
                        _listaServidores.Add(valor.Value);
                    }
                }
            }

            /// <summary>
            /// Obtiene un diccionario (para ser rápidos) de la lista de servidores TSA que almacena esta Carpeta de cliente.
            /// IMPORTANTE: recuerde que el diccionario usa la clave para identificar a un elemento, por tanto, solo usar los
            /// métodos que permite tal clase (.Add(Key, TSAData), etc...) y nunca hacer .Put o .Set.
            /// </summary>
            public Dictionary<String, TSAServerData> getListaServidores(Boolean clone)
            {
                Dictionary<string, TSAServerData> lista = new Dictionary<string, TSAServerData>();
                if (SystemTSA.listaSystemTSA.Count <= 0) // hay que inicializar
                {
                    SystemTSA.initSystemTSA();
                }
                foreach (TSAServerData ts in SystemTSA.listaSystemTSA)
                {
                    lista.Add(ts.Nombre, ts);
                }
                if (_listaServidores != null)
                {
                    foreach (TSAServerData ts in _listaServidores)
                    {
                        if (!clone)
                        {
                            lista.Add(ts.Nombre, ts);
                        }
                        else
                        {
                            lista.Add(ts.Nombre, ts.Clone());
                        }
                    }
                }
                return lista;
            }

            /// <summary>
            /// Obtiene la lista de Servidores TSA sin clonar como antes siempre se hacía
            /// </summary>
            public Dictionary<string, TSAServerData> getListaServidores()
            {
                return this.getListaServidores(false);
            }

            public TSAServerData TsaActive
            {
                get
                {
                    return this.getStablishedTSA();
                }
                set
                {
                    this.setStablishedTSA(value);
                }
            }

            private TSAServerData getTSA(String uniq)
            {
                TSAServerData result = null;
                Dictionary<String, TSAServerData> dict = this.getListaServidores();
                if (uniq != null)
                {
                    foreach (KeyValuePair<string, TSAServerData> kp in dict)
                    {
                        if (kp.Value.uniq == uniq)
                        {
                            result = kp.Value;
                            break;
                        }
                    }
                }
                return result;
            }

            public TSAServerData getStablishedTSA()
            {
                TSAServerData selected = this.getTSA(uuidSelectedTSA);
                if (selected == null)
                {
                    selected = this.getTSA(SystemTSA.getDefaultUUID());
                }
                return selected;
            }

            public void setStablishedTSA(TSAServerData tsa)
            {
                if (this.getTSA(tsa.uniq) != null) // si el TSA existe
                {
                    this.uuidSelectedTSA = tsa.uniq;
                }
            }

            public GrupoServidores Clone()
            {
                GrupoServidores grupoTSA = new GrupoServidores(this._listaServidores);
                grupoTSA.setStablishedTSA(this.getStablishedTSA());
                return grupoTSA;
            }

            [CustomSerializable()]
            private List<TSAServerData> _listaServidores;

            [CustomSerializable()]
            private string uuidSelectedTSA;

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;
                if (!(obj is GrupoServidores))
                    return false;
                if (this._listaServidores == null)
                    return false;
                GrupoServidores obj2 = (GrupoServidores)obj;
                if (obj2._listaServidores == null)
                    return false;
                if (this._listaServidores.Count != obj2._listaServidores.Count)
                    return false;
                foreach (TSAServerData tsaData in this._listaServidores)
                {
                    TSAServerData tsaData2 = obj2.getTSA(tsaData.uniq);
                    if (tsaData2 == null)
                        return false;
                    if (!tsaData2.Equals(tsaData))
                        return false;
                }
                if (this.getStablishedTSA().uniq != obj2.getStablishedTSA().uniq)
                    return false;
                return true;

            }

            public void Fix()
            {
            }
        }


        #endregion

        #region Métodos Autogenerados por VisualStudio

        private static int counter = 1;

        public override int GetHashCode()
        {
            return this.uniq.GetHashCode();
        }

        public Boolean Equals(TSAServerData obj)
        {
            try
            {
                TSAServerData obj2 = (TSAServerData)obj;
                if (this.Autenticado != obj2.Autenticado)
                    return false;
                if (this.DeSistema != obj2.DeSistema)
                    return false;
                if (this.Nombre != obj2.Nombre)
                    return false;
                if (this.Password != obj2.Password)
                    return false;
                if (this.Url != obj2.Url)
                    return false;
                if (this.Usuario != obj2.Usuario)
                    return false;
                if (this.PolicyId != obj2.PolicyId)
                    return false;
                if (this.uniq != obj2.uniq)
                    return false;
                if (this.tsaHashAlg != obj2.tsaHashAlg)
                    return false;
                if (this.Preemptive != obj2.Preemptive)
                    return false;
                if (this.IncludeNonce != obj2.IncludeNonce)
                    return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override Boolean Equals(Object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is TSAServerData))
                return false;
            return this.Equals((TSAServerData)obj);
        }

        #endregion

        object ICloneable.Clone()
        {
            return this.Clone();
        }

        public TSAServerData Clone()
        {
            TSAServerData clon = new TSAServerData(this.Nombre, this.uniq, this.Url, this.Usuario, this.Password, this.Autenticado, this.DeSistema, this.PolicyId, this.tsaHashAlg, this.Preemptive, this.IncludeNonce);
            clon.uniq = this.uniq;
            return clon;
        }
    }
}
