using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Org.Melrotor.MisaTo.API_Firma;

namespace Org.Melrotor.MisaTo.Firma {

	class FileData {

		private string name = "";
		private string state = "";
		private Image	result;

		// Estado del fichero en el proceso de firma
		private status _status;
		/// <summary>
		/// A 1x1 bitmap stands in for no icon, so the grid's image cell never gets null.
		/// </summary>
		private Image blank = new Bitmap(1,1);

		public DataGridView parent_grid = null;

		public FileDataIO IO = new FileDataIO();

		private string _error;

		// Propiedades
		public string Nombre
		{
			get 
			{
				return name;
			}
			set 
			{
				name = value;
			}
		}
		public string Estado
		{
			get 
			{
				return state;
			}
			set 
			{
				state = value;				
			}
		}

		/** Cambia el estado del fichero para la actualizaciï¿½n del status de la hoja de trabajo
		 * @param st El nuevo estado del fichero
		 */
		public void change_status(status st)
		{			
			// Clears any earlier error detail so it does not carry into the new status text.
			_status = st;
			_error = null;
			update_status();
		}

		/** Cambia el estado del fichero para la actualizaciï¿½n del status de la hoja de trabajo
		 * @param st El nuevo estado del fichero
		 * @param errorDetail Detalles del error que ha provocado el cambio de estado
		 */
		public void change_status(status st, string errorDetail)
		{
			_status = st;
			_error = errorDetail;
			update_status();
		}

		/** Actualiza el estado del documento despuï¿½s de haber sido firmado
		 */
		private void update_status()
		{
			update_status_work();
		}

		/** Gestiona la actualizaciï¿½n del estado del documento despuï¿½s de haber sido firmado
		 */
		private void update_status_work()
		{
			// Maps the status to a text and an icon. A status not listed here keeps the previous
			// text and icon. In PROCESSING the error detail replaces the progress text, and ERROR
			// texts are not localized.
			if (_status == status.START) {
				state = Lang.getString("Waiting for signature / stamp");
				result = blank;
			} else if (_status == status.PROCESSING) {
				if (_error == null) state = Lang.getString("Processing...");
				else state = _error;
				result = Properties.Resources.espera;
			} else if (_status == status.ERROR) {
				if (_error == null) state = "Error";
				else state = "Error. " + _error;
				result = Properties.Resources.no;
			} else if (_status == status.SIGNING) {
				state = Lang.getString("Signing...");
				result = Properties.Resources.espera;
			} else if (_status == status.FINISHED) {
				state = Lang.getString("Signature / Stamp completed");
				result = Properties.Resources.si;
			}

			// FileData raises no change notification, so the grid is repainted to show the new
			// values.
			if (parent_grid != null) parent_grid.Refresh();

		}


		/** Obtiene los directorios existentes en la lista de ficheros
		 * @param files Lista de ficheros existente
		 * @return Directorios que contienen dichos ficheros
		 */
		public static ArrayList getAllDirs(ArrayList files)
		{
			// Returns each distinct input folder once, in order of first appearance, using exact,
			// case-sensitive comparison.
			ArrayList dirs = new ArrayList();

			for (int i=0; i<files.Count; i++) {
				// Every element must be a FileData, or the cast throws.
				FileData fileData = (FileData) files[i];

				if (!dirs.Contains(fileData.IO.inputFolder)) {
					dirs.Add(fileData.IO.inputFolder);
				}
			}


			return dirs;
		}

		/** Comprueba si existe un fichero dado ya en la lista
		 * @param files Lista de ficheros
		 * @param path Ruta del fichero
		 * @return <code>true</code> si Ya existe, <code>false</code> en caso contrario
		 */
		public static bool Exists(ArrayList files, string path)
		{
			ArrayList dirs = new ArrayList();

			for (int i=0; i<files.Count; i++) {
				FileData fileData = (FileData) files[i];

				// Exact, case-sensitive match on the full input path.
				if (fileData.IO.fileIn.Equals(path)) {				
					return true;
				}
			}

			return false;
			
		}

		/** Obtiene la posiciï¿½n del fichero dado, dentro de la lista de ficheros
		 * @param files Lista de ficheros
		 * @param name Nombre del fichero
		 * @return -1 si no existe o su posiciï¿½n dentro de la lista
		 */
		public static int positionOfFile(ArrayList files, string name)
		{
			ArrayList dirs = new ArrayList();

			for (int i=0; i<files.Count; i++) {
				FileData fileData = (FileData) files[i];			

				// Matches on IO.name, not on Nombre, and returns the first match.
				if (fileData.IO.name.Equals(name)) {
					return i;
				}
			}

			return -1;

		}

		public Image Resultado
		{
			get 
			{
				return result;
			}
			set 
			{
				result = value;
			}
		}

		public FileData()
		{
			result = blank;
		}

	}
}
