/*
 * Transform input kinds, given the explicit values 1, 2 and 3.
 */
namespace Org.Melrotor.MisaTo.API_verificacion.XAdES.MS.Core
{
    internal enum TransformInputType
    {
        XmlDocument = 0x1,
        XmlStream = 0x2,
        XmlNodeSet = 0x3
    }
}
