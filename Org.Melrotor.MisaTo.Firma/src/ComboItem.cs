using System;
using System.Windows.Forms;

namespace Org.Melrotor.MisaTo.Firma
{
    /// <summary>
    /// Crea un objecto que permite manejar fácilmente un ComboItem
    /// </summary>
    public class ComboItem<A>
    {
        private string title;
        private A id;
        /// <summary>
        /// Crea un elemento de ComboItem estableciendo el título a mostrar
        /// y su identificador ID para que el control pueda manejarlo.
        /// </summary>
        /// <param name="title">El título a mostrar en el ComboBox</param>
        /// <param name="id">Un objeto que contenga el ID del objeto</param>
        public ComboItem(string title,A id){
            this.title = title;
            this.id = id;
        }

        /// <summary>
        /// The ComboBox displays items through ToString, so this is the text the user sees.
        /// </summary>
        public override string ToString()
        {
            return this.title;
        }

        public A getId()
        {
            return id;
        }

        /// <summary>
        /// Selecciona de forma libre un elemento ComboItem, basándose en el ID de los establecidos
        /// en el objeto. 
        /// </summary>
        /// <param name="cb">ComboBox en la que se desea seleccionar el elemento</param>
        /// <param name="it">El elemento que se desea seleccionar</param>
        /// <returns>True si ha podido encontrar el elemento dentro de la lista.</returns>
        public static bool selectComboItem(ComboBox cb, ComboItem<A> it)
        {
            if (cb.Items == null)
            {
                return false;
            }
            // The first match in list order wins. When nothing matches, false is returned and the
            // current selection is left unchanged.
            foreach (object o in cb.Items)
            {
                if (o is ComboItem<A>)
                {
                    ComboItem<A> ci = (ComboItem<A>)o;
                    // ComboItem does not override Equals, so this matches only the very instance
                    // passed in, not another item with the same id.
                    if (ci.Equals(it))
                    {
                        cb.SelectedItem = ci;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Selecciona de forma libre un elemento ComboItem, basándose en el ID de los establecidos
        /// en el objeto. 
        /// </summary>
        /// <param name="cb">ComboBox en la que se desea señeccionar el elemento</param>
        /// <param name="id">ID del objeto</param>
        /// <returns>True si ha podido encontrar el elemento dentro de la lista</returns>
        public static bool selectComboItem(ComboBox cb, A id)
        {
            if (cb.Items == null)
            {
                return false;
            }
            foreach (object o in cb.Items)
            {
                if (o is ComboItem<A>)
                {
                    ComboItem<A> ci = (ComboItem<A>)o;
                    // Compares ids with the id type's Equals, so a newly created id equal to a
                    // stored one is found.
                    if (ci.id.Equals(id))
                    {
                        cb.SelectedItem = ci;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
