using System;
using System.Collections.Generic;
using Org.Melrotor.MisaTo.API_Firma;

namespace Org.Melrotor.MisaTo.Firma
{
	/// <summary>
	/// Clase con métodos estáticos para manejar la lista de servidores TSA del sistema (nativos de la aplicación).
	/// Utilizada para reemplazar una tupla (-1,null) que utilizaba el programa con anterioridad de modo que ahora, si es null, devuelve el valor por defecto. 
	/// </summary>
	public static class SystemTSA
	{
        /// <summary>
        /// Built-in servers are flagged as system (DeSistema), so GrupoServidores leaves them out
        /// when saving user servers. Their fixed uniq values are what user settings store to select
        /// one.
        /// </summary>
        private static TSAServerData systemTSA1_def = new TSAServerData("MisaTo TSA - ACCV",
            "MIID1",
			"https://tsa.firma.example/tsa/",
			"<TSA_USER_1>",
			"<TSA_PASSWORD_1>",
			true,
			true,
            null,
            TSAServerData.TSAHashAlg.SHA256,
            true, false);
        private static TSAServerData systemTSA2_def = new TSAServerData("MisaTo TSA - IZENPE",
            "MIID2",
			"https://tsa.firma.example/tsa/",
			"<TSA_USER_2>",
			"<TSA_PASSWORD_2>",
			true,
			true,
            null,
            TSAServerData.TSAHashAlg.SHA256,
            true, false);
        // Lista de servidores por defecto
        private static List<TSAServerData> lista_def = new List<TSAServerData>() { systemTSA1_def, systemTSA2_def };

        // Estos son los identificadores únicos de los TSA, son los valores a guardar en la configuración de usuario
        // No hay que olvidarse nunca de cambiar ese valor si hay cambios
        // TSA del sistema por defecto
        private static String uuidDefault = "MIID1";
        /// <summary>
        /// Acceso al listado de Servidores del Sistema.
        /// Mantiene el orden en el que se añaden los elementos
        /// </summary>
        public  static List<TSAServerData> listaSystemTSA = new List<TSAServerData>();

		/// <summary>
		/// Inicializa el Array Dinámico de Servidores TSA del Sistema.
		/// </summary>
        public static void initSystemTSA()
        {
            // Clearing first keeps repeated calls from duplicating entries. Clones keep edits from
            // reaching the lista_def templates.
            listaSystemTSA.Clear();
            foreach (TSAServerData ts in SystemTSA.lista_def)
            {
                listaSystemTSA.Add(ts.Clone());
            }
        }

        public static String getDefaultTSAName()
        {
            return SystemTSA.getTSAName(uuidDefault);
        }

        /// <summary>
        /// Searches lista_def, not listaSystemTSA. Returns null for an unknown uuid. If uuids
        /// repeat, the last match wins.
        /// </summary>
        public static String getTSAName(String uuid)
        {
            String result = null;
            foreach (TSAServerData ts in SystemTSA.lista_def)
            {
                if (ts.uniq == uuid)
                {
                    result = ts.Nombre;
                }
            }

            return result;

        }

        /// <summary>
        /// Must equal the uniq of an entry in lista_def, or the fallback in getStablishedTSA finds
        /// nothing.
        /// </summary>
        public static String getDefaultUUID()
        {
            return uuidDefault;
        }
    }
}
