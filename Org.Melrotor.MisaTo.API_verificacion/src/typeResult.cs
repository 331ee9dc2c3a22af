/*
 * Classifies a result as unknown, document, signature or error.
 */
namespace Org.Melrotor.MisaTo.API_verificacion
{
    public enum typeResult { unknown, Document, Sign, Error }
}
