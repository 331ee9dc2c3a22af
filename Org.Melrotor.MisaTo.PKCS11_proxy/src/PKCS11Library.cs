using System;

namespace Org.Melrotor.MisaTo.PKCS11_proxy
{
    /// <summary>
    /// Librería PKCS11 configurada: nombre descriptivo (título del módulo) y ruta de la librería.
    /// </summary>
    [Serializable]
    public class PKCS11Library
    {
        public string Nombre;
        public string Ruta;
    }

    /// <summary>
    /// Datos de una librería PKCS11 tal como se guardan serializados en XML.
    /// </summary>
    [Serializable]
    public class PKCS11LibData
    {
        public string Nombre;
        public string Ruta;
    }
}
