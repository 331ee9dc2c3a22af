/*
 * Pairs a display title with any object, so a list control shows the title through ToString while
 * the caller gets the object back by casting.
 */
using System;

namespace Org.Melrotor.MisaTo.NortaRio
{
    public class ComboBoxItem
    {
        private string title;
        private object obj;
        public ComboBoxItem(string title, object obj)
        {
            this.title = title;
            this.obj = obj;
        }

        public A getObject<A>()
        {
            // The cast throws InvalidCastException when A does not match the stored object's
            // runtime type.
            return ((A)obj);
        }

        public override string ToString()
        {
            return title;
        }
        
        public static ComboBoxItem create(String title, Object obj)
        {
            return new ComboBoxItem(title, obj);
        }
    }
}
