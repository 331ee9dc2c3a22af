using System;
using System.Collections.Generic;

namespace Org.Melrotor.MisaTo.PKCS11_proxy
{
    /// <summary>
    /// Punto de entrada de la aplicación a los tokens: crea las operaciones (en este proceso o en
    /// el proceso servidor) y carga en ellas las librerías configuradas.
    /// </summary>
    public class PKCS11Control
    {
        public PKCS11Operations operations;

        public PKCS11Control(bool isRemote = false)
        {
            operations = new PKCS11Operations(isRemote);
        }

        /// <summary>
        /// Descarga todos los módulos cargados.
        /// </summary>
        public void resetModules()
        {
            operations.removeModules();
        }

        /// <summary>
        /// Carga cada librería configurada; la primera de la lista tiene la prioridad más alta.
        /// Con null no se carga ninguna.
        /// </summary>
        public void LoadConfigModules(List<PKCS11Library> libs)
        {
            if (libs == null) { return; }
            for (int i = 0; i < libs.Count; i++)
            {
                operations.LoadModule(libs[i].Nombre, libs[i].Ruta, libs.Count - i);
            }
        }
    }
}
