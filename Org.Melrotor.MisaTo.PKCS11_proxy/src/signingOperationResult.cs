using System;

namespace Org.Melrotor.MisaTo.PKCS11_proxy
{
    /// <summary>
    /// Resultado de una operación sobre un token. Se devuelve a través de Remoting, por eso es
    /// serializable: data lleva List&lt;byte[]&gt; (certificados DER) o byte[] (firma).
    /// </summary>
    [Serializable]
    public class signingOperationResult
    {
        public enum enumResult
        {
            OK,
            Error,
            Pin_Not_set,
            Bad_Pin,
            Pin_Locked
        }

        public enumResult result;
        public object data;
    }
}
