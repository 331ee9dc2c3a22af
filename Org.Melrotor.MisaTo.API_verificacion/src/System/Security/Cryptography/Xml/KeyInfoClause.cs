namespace System.Security.Cryptography.Xml
{
    public abstract class KeyInfoClause
    {
        /// <summary>
        /// Permite acceder en un objeto XmlElement al contenido XML de la cláusula
        /// </summary>
        /// <returns>Un objeto XmlElement que contiene la representación XML de la cláusula.</returns>
        public abstract System.Xml.XmlElement GetXml();

        /// <summary>
        /// Carga en la cláusula un estado particular a partir de los datos XML específicos dados.
        /// </summary>
        /// <param name="element">Un objeto XmlElement que representa el estado XML de estado de la cláusula.</param>
        public abstract void LoadXml(System.Xml.XmlElement element);

        /// <summary>
        /// Constructor de instancias
        /// </summary>
        protected KeyInfoClause() { }

        /// <summary>
        /// Returns the XML representation of the key info clause in the context of the specified
        /// XML document.
        /// </summary>
        internal virtual System.Xml.XmlElement GetXml (System.Xml.XmlDocument xmlDocument) {
            // GetXml() builds its element in the clause's own document; ImportNode with deep=true
            // copies it and all children into xmlDocument so the caller can append it there.
            System.Xml.XmlElement element = GetXml();
            // Without the import, appending the element to another document throws, because an
            // XmlNode can only be inserted into its owner document.
            return (System.Xml.XmlElement) xmlDocument.ImportNode(element, true);
        } 
    }
}
