/*
 * A plain data holder for one configuration node, with ids, title, priority, icon, four callbacks
 * and display flags; withPanel has no storage of its own and is the inverse of withOutPanel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using static Org.Melrotor.MisaTo.NortaRio.Utils;

namespace Org.Melrotor.MisaTo.NortaRio.Configuration
{
	public class NodoConfig
	{
		public String id;
		public String title;
		public String nombreNodo;
		public String idPadre;
		public Single priority;
		public Image icono;

		public bool withPanel
		{
			get { return !withOutPanel; }
			set { withOutPanel = !value; }
		}

		public Proc<Object> initData;
		public Proc<Object> initBeforeShow;
		public Proc<Object> initAfterShow;
		public Proc<Object> saveData;

		public bool isCollapsed;
		public bool withOutPanel;
		public bool allowCollapse;
		public Object containerRef;
	}
}
