/*
 * Kinds of reference target: stream, XML element or URI.
 */
namespace Org.Melrotor.MisaTo.API_verificacion.XAdES.MS.Core
{
    internal enum ReferenceTargetType
    {
        Stream,
        XmlElement,
        UriReference
        }
}
