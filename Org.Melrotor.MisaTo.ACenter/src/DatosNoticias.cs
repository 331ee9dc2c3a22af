using System.Collections.Generic;

namespace Org.Melrotor.MisaTo.ACenter
{
    /// <summary>
    /// News of a theme: a title and one dictionary per news item ("title", "url", "date").
    /// </summary>
    public class DatosNoticias
    {
        public List<Dictionary<string, string>> Datos = new List<Dictionary<string, string>>();
        public string Titulo;
    }
}
