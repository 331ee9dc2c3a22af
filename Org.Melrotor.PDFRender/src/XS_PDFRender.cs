using System;
using System.IO;

namespace Org.Melrotor.PDFRender {
    /// <summary>
    /// classe contendo metodos para manipular o motor de renderizacao de PDF
    /// </summary>
    public class XS_PDFRender {
        /// <summary>
        /// caminho do arquivo pdf ou stream com o conteudo
        /// </summary>
        private object pdfSource;
        /// <summary>
        /// senha do arquivo pdf
        /// </summary>
        private string pdfPassword;
        private O2S.Components.PDFRender4NET.PDFFile oFileDoc;
        private string exMessage;
        #region Construtores
        /// <summary>
        /// Construtor para manipular o componente de PDF
        /// </summary>
        /// <param name="filePath">caminho do arquivo pdf</param>
        /// <param name="passPdf">senha do arquivo pdf</param>
        public XS_PDFRender(string filePath, string passPdf)
        {
            this.pdfSource = filePath;
            this.pdfPassword = passPdf;
        }
        public XS_PDFRender(Stream strIn, string passPdf)
        {
            this.pdfSource = strIn;
            this.pdfPassword = passPdf;
        }
        #endregion
        #region Metodos
        /// <summary>
        /// Inicializa o componente de renderizacao do pdf
        /// </summary>
        /// <returns>se for false, visualizar a mensagem de "getExMessage"</returns>
        public bool InitRender()
        {
            try
            {
                bool isPass = false;
                byte[] passwordPDF = null;
                // A null password opens without one, while an empty string still takes the
                // password overload. Non-ASCII characters are replaced during the ASCII
                // conversion.
                if (this.pdfPassword != null)
                {
                    passwordPDF = System.Text.Encoding.ASCII.GetBytes(this.pdfPassword);
                    isPass = true;
                }
                else
                {
                    isPass = false;
                }
                // Anything that is not a Stream is cast to string, matching the two constructors.
                if (pdfSource is Stream)
                {
                    this.oFileDoc =  isPass ? 
                        O2S.Components.PDFRender4NET.PDFFile.Open((Stream)pdfSource, passwordPDF) : 
                        O2S.Components.PDFRender4NET.PDFFile.Open((Stream)pdfSource);
                }
                else
                {
                    this.oFileDoc = isPass ?
                        O2S.Components.PDFRender4NET.PDFFile.Open((string)pdfSource, passwordPDF) :
                        O2S.Components.PDFRender4NET.PDFFile.Open((string)pdfSource);
                }
                this.oFileDoc.SerialNumber = "YOUR-PDFRENDER4NET-SERIAL";
                return true;
            }
            catch (Exception ex)
            {
                // Only the last error message is kept; a later success does not clear it.
                this.exMessage = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// retorna a mensagem da ultima exception
        /// </summary>
        /// <returns>retorna a mensagem caso ocorrar exception</returns>
        public string getExMessage()
        {
            return this.exMessage;
        }
        /// <summary>
        /// imprime a pagina pelo numero
        /// </summary>
        /// <param name="pagen">numero da pagina a ser exibida</param>
        /// <returns>imagem da pagina</returns>
        public System.Drawing.Image getImage4Page(int pagen)
        {
            return this.getImage4Page(pagen, 150);
        }
        /// <summary>
        /// imprime a pagina pelo numero
        /// </summary>
        /// <param name="pagen">numero da pagina a ser exibida</param>
        /// <param name="resolution">resolução da imagem em dpi</param>
        /// <returns>imagem da pagina</returns>
        public System.Drawing.Image getImage4Page(int pagen, int resolution)
        {
            try
            {
                // Pages are numbered from 1 for the caller and from 0 for the engine. Failures,
                // including calls before a successful InitRender, return null and leave the
                // message in getExMessage.
                return this.oFileDoc.GetPageImage(pagen - 1, resolution);
            }
            catch (Exception ex)
            {
                this.exMessage = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// funcao que faz o resize da imagem
        /// </summary>
        /// <param name="FullsizeImage">imagem para alterar</param>
        /// <param name="width">largura a ser alterada</param>
        /// <param name="height">altura a ser alterada</param>
        /// <returns>imagem alterada</returns>
        public System.Drawing.Image resizeImage(System.Drawing.Image FullsizeImage, int width, int height)
        {
            int newWidth = width;

            // The width is never enlarged: an image narrower than the requested width keeps its
            // own width, so the result only shrinks or stays the same.
            if (FullsizeImage.Width <= newWidth)
            {
                newWidth = FullsizeImage.Width;
            }

            // Height follows the width ratio, integer math truncating: a 1000x500 image with width
            // 400 gives 400*500/1000 = 200. A zero-width image divides by zero here.
            int newHeight = (FullsizeImage.Height * newWidth) / FullsizeImage.Width;
            if (newHeight > height)
            {
                // Resize with height instead
                newWidth = (FullsizeImage.Width * height) / FullsizeImage.Height;
                newHeight = height;
            }

            System.Drawing.Image NewThumbnail = FullsizeImage.GetThumbnailImage(newWidth, newHeight, null, IntPtr.Zero);
            // The source image is disposed here, so the caller must not use it after this call;
            // only the returned thumbnail stays valid.
            FullsizeImage.Dispose();

            return NewThumbnail;
        }
        /// <summary>
        /// metodo para liberar conteudo do arquivo pdf
        /// </summary>
        public void Close()
        {
            // This throws if InitRender never succeeded, because the document is null.
            this.oFileDoc.Dispose();
        }
        #endregion
    }
}
