using System;
using System.Windows.Forms;
using System.Drawing;
using Org.Melrotor.MisaTo.API_Firma;

namespace PDFVisor
{
    /**
    Vista de una página de un PDF que permite seleccionar una zona (ver miembro).
    */
    public class PdfViewControl : UserControl
    {
        /**
        Información de la posición seleccionada
        */
        public class SelectPositionEventArgs : EventArgs
        {
        }

        /**
        Prototipo de función que manejará el evento SelectPosition.
        */
        public delegate void SelectPositionEventHandler(object sender, SelectPositionEventArgs e);

        /**
        Prototipo de función que manejará el evento UnselectPosition.
        */
        public delegate void UnselectPositionEventHandler(object sender, EventArgs e);

        /**
        Información relativa para la selección de coordenadas
        */
        public class RelativeRectangle
        {
            /// <summary>
            /// Percentages of the page, 0 to 100. x and y give the lower-left corner, measured from
            /// the page's left and bottom edges (see getSelPosition).
            /// </summary>
            public double x, y, w, h;

            /**
            Obtiene una instancia clonada del objeto pasado por parámetros.

            * - Si "r" es null se devuelve null
            */
            public static RelativeRectangle Clone(RelativeRectangle r) {
                // A null source gives null rather than an empty rectangle.
                if (r==null){
                    return null;
                }
                return new RelativeRectangle() {
                    h = r.h,
                    w = r.w,
                    x = r.x,
                    y = r.y
                };
            }

            public RelativeRectangle Clone()
            {
                return PdfViewControl.RelativeRectangle.Clone(this);
            }

            /**
            Obtiene una instancia del objeto RelativeRectangle a partir de un
            CoordinateRectangle si el CoordinateRectangle no ha sido corregido con
            ninguno de los métodos correct_*()
            Si cr es null o cr ha sido corregido por alguno de los métodos
            correct_[...] se devuelve null.
            No se copiará el modo de lectura ni los ajustes de esquinas (ver SigPos)
            */
            public static RelativeRectangle getFromCoordinateRectangle(CoordinateRectangle cr){
                if (object.ReferenceEquals(cr, null))
                {
                    return null;
                }
                // Works on a clone so the caller's rectangle keeps its flags and mode. Only x, y,
                // w and h reach the result, so the reading mode and corner settings are dropped.
                cr = cr.Clone();
                cr.lor_page = false;
                cr.lor_sig = false;
                cr.dou_page = false;
                cr.dou_sig = false;
                cr.mode = CoordinateRectangle.modeExpressionValues.MODE_PERCENT;//establecemos como modo fijo
                return new RelativeRectangle(){
                    x = cr.x,
                    y = cr.y,
                    h = cr.h,
                    w = cr.w
                };
            }

            /**
            Devuelve una instancia de tipo CoordinateRectangle con los datos actuales
            
            page_height - Alto de la página.
            page_width - Ancho de la página.
            pt - Modo de interpretación de las coordenadas.
            cornerPag - Esquina de referencia para el modo de lectura de la página.
            cornerSig - Esquina de referencia para el modo de lectura de la firma.
            */
            public CoordinateRectangle getCoordinateRectangle(double page_height, double page_width, PdfConfig.PositionType pt, PdfConfig.cornerPositionType cornerPag, PdfConfig.cornerPositionType cornerSig)
            {
                // The geometry comes from this rectangle. The page size, interpretation mode and
                // both reference corners come from the arguments.
                CoordinateRectangle r = new CoordinateRectangle();
                r.mode = 0;//se establece dependiendo de la posición del usuario
                r.lor_page = false;
                r.dou_page = false;
                r.lor_sig = false;
                r.dou_sig = false;
                r.x = this.x;
                r.y = this.y;
                r.w = this.w;
                r.h = this.h;
                r.page_height = page_height;
                r.page_width = page_width;
                r.mode = (int)pt;
                r.setPageCorner(cornerPag);
                r.setSigCorner(cornerSig);
                return r;
            }

            /**
            Generación de un nuevo CoordinateRectangle con los datos de de un CoordinateRectangle
            dado, que será suobjeto de configuración (los datos de page_height, page_width,get/setPageCorner
            getSigCorner serán los mismos).
            */
            public CoordinateRectangle getCoordinateRectangle(CoordinateRectangle cr)
            {
                // cr is dereferenced, so it must not be null. Only its page size, mode and corners
                // are reused; position and size come from this instance.
                return this.getCoordinateRectangle(cr.page_height, cr.page_width, (PdfConfig.PositionType)cr.mode, cr.getPageCorner(), cr.getSigCorner());
            }
        }
        /// <summary>
        /// Relative rectangle last applied through setSelPosition. getSelPosition returns it
        /// instead of re-deriving from rounded pixels. It is cleared whenever the user starts or
        /// continues a drag.
        /// </summary>
        private RelativeRectangle set_rr = null;

        //definimos los datos de la página
        private int page_x, page_y, page_w, page_h, vpage_w, vpage_h;

        private Image img;

        public object p;
        //solicitud de tamaño mínimo
        private int min_x ,min_y, min_real_x, min_real_y;

        private int x; //posición del ratón: x
        private int y; //posición del ratón: y
        /// <summary>
        /// Zero in all four coordinates marks "no selection". check_valid always rejects such
        /// values, because 0 is never beyond page_x.
        /// </summary>
        private int sel_x, sel_y; //comienzo de la selección
        private bool old_inside = false; //parámetro que contrasta si estaba o no pulsado en algún momento

        private bool _disableSelect = false;

        private bool onPush = false; //se pulsa o no sobre el área que pueda generar una región
        private int push_x; //posición del evento de pulsación con el ratón
        private int push_y; //posición del evento de pulsación con el ratón

        /// <summary>
        /// Evento que informa de que se ha hecho una selección válida.
        /// </summary>
        public event SelectPositionEventHandler SelectPosition;

        /// <summary>
        /// Evento que informa de que se ha cancelado una selección del área gráfica.
        /// </summary>
        public event UnselectPositionEventHandler UnselectPosition;

        /// <summary>
        /// Contenedor componentes visuales.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Producción de comportamiento visual de forma libre
        /// </summary>
        public PdfViewControl()
        {
            // InitializeComponent sets the control size before the Resize handler is attached.
            // These defaults are therefore the page rectangle until the first setPageDimensions.
            this.InitializeComponent();
            page_x = 30;
            page_y = 10;
            page_w = 200;
            page_h = 260;
            // Custom painting with double buffering, so the selection rectangle redraws on every
            // mouse move without flicker.
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        private Color _borderColor = Color.Empty;
        [System.ComponentModel.Description("Color del borde intermedio")]
        public Color IntermediateBorderColor
        {
            get { return this._borderColor; }
            set { this._borderColor = value; }
        }

        [System.ComponentModel.Description("Tamaño de la página interna")]
        public Size PageSize
        {
            // Virtual page units, for example the pixel size of the background image, not control
            // pixels.
            get {
                return new Size(this.vpage_w, this.vpage_h);
            }
            set {
                this.setPageDimensions(value.Width, value.Height);
            }
        }

        /// <summary>
        /// Permite desactivar la selección de una región por parte del usuario.
        /// </summary>
        [System.ComponentModel.Description("Permite desactivar la selección")]
        public bool DisableSelect
        {
            get
            {
                return this._disableSelect;
            }
            set
            {
                this._disableSelect = value;
            }
        }

        /// <summary>
        /// Establece el tamaño mínimo a aceptar en la selección.
        /// Los valores deben de estar contemplados con respecto
        /// a la página virtual (según se establece con setPageDimensions())
        /// </summary>
        [System.ComponentModel.Description("Tamaño mínimo de la selección (según unidades de la página)")]
        public Size MinimumSelectionSize {
            get {
                return new Size(this.min_x, this.min_y);
            }
            set {
                this.SetMinimumSelectionSize(value);
            }
        }
        /// <summary>
        /// Establece el tamaño mínimo a aceptar en la selección.
        /// Los valores deben de estar contemplados con respecto
        /// a la página virtual (según se establece con setPageDimensions())
        /// </summary>
        public void SetMinimumSelectionSize(Size value) {
            if (value.Width<0 || value.Height<0){
                throw new Exception("Valores negativos no permitidos");
            }
            this.min_x = value.Width;
            this.min_y = value.Height;
            //estima el tamaño mínimo mediante el factor virtual/real
            this.min_real_x = this.vpage_w > 0 ? (int)(this.min_x * (float)this.page_w/(float)this.vpage_w) : this.min_x;
            this.min_real_y = this.vpage_h > 0 ? (int)(this.min_y * (float)this.page_h/(float)this.vpage_h) : this.min_y;
        }


        [System.ComponentModel.Description("Establece las dimensiones de la página virtual")]
        public void setPageDimensions(int w, int h)
        {
            // If either side is below 2, both become 2, so a 1x500 request yields a 2x2 square
            // page.
            if (w < 2 || h < 2)
            {
                w = 2;
                h = 2;
            }
            vpage_w = w;
            vpage_h = h;

            //calculamos el espacio central del componente visual
            int fullw = this.Size.Width; //ancho real del componente visual
            int fullh = this.Size.Height; //alto real

            //estimamos las posiciones de inicio y fin verticales con respecto a la pantalla
            int pos_clip_x = (int)Math.Round((double)((float)fullw*0.05));
            int pos_clip_w = (int)Math.Round((double)((float)fullw*0.9));
            int pos_clip_y = (int)Math.Round((double)((float)fullh*0.05));
            int pos_clip_h = (int)Math.Round((double)((float)fullh*0.9));

            //calculamos el área útil (dimensiones y espacio horizontal)
            //De esta forma se adaptará la página según el espacio central.
            
            float areaRatio = (float)pos_clip_w/(float)pos_clip_h;
            float ratio = (float)w/(float)h;
            // Example: a 595x842 page in that 202x204 area has ratio 0.7067 < 0.990. That gives
            // page_h 204, page_w 144, page_y 11 and page_x 11 + 29 = 40.
            if (ratio<areaRatio){ //La página es más alta que el área destinada, se toma como ancho el espacio proporcional de la página
                this.page_h = pos_clip_h; //el alto es el total
                this.page_w = (int)Math.Truncate((double)( pos_clip_h * ratio )); //picamos el ancho según ratio
                this.page_y = pos_clip_y;//situamos y según espacio superior vertical
                this.page_x = pos_clip_x + (int)Math.Truncate((double)((pos_clip_w-page_w)/2.0)); //el inicio horizontal será el espacio superior horizontal más el centrador del área destinada
            } else {
                //La página es más horizontal que vertical, se toma como alto el espacio proporcional de la página
                this.page_w = pos_clip_w;
                // A ratio equal to the area's also lands here: full width, with the height scaled
                // and centred vertically.
                this.page_h = (int)Math.Truncate((double)(pos_clip_w / ratio));
                this.page_x = pos_clip_x;
                this.page_y = pos_clip_y + (int)Math.Truncate((double)((pos_clip_h-page_h)/2.0));
            }

            Invalidate(); //provoca nuevo dibujado
            //se escala de nuevo el área de la página
            SetMinimumSelectionSize(new Size(min_x, min_y));
        }

        [System.ComponentModel.Description("Establece una imagen de fondo")]
        public void setImageBackground(Image newimg)
        {
            // A null image removes the background without relayout or repaint. The page keeps the
            // previous virtual size and shows as a white sheet on the next repaint.
            if (newimg == null)
            { 
                if (this.img == null)
                {
                    return;
                }
                this.img = null;
                return;
            }
            this.img = newimg;
            // The virtual page takes the image's pixel size, so the drawn page keeps the image's
            // aspect ratio.
            this.setPageDimensions(newimg.Width, newimg.Height);
        }

        private void PdfViewControl_Paint(object sender, PaintEventArgs e)
        {
            p = sender;
            Graphics g = e.Graphics;
            g.ResetClip();

            Rectangle pgrect = new Rectangle(this.page_x, this.page_y, this.page_w, this.page_h);

            Pen bordes = new Pen(Color.FromArgb(80,80,80), 1); //color bordes oscuro
            Pen marco = new Pen(Color.FromArgb(180,180,180), 1); //marco segundo
            Pen sombra = new Pen(Color.FromArgb(220,220,220), 1); //tercer 'borde'
            
            Rectangle selrect; //área si hay selección
            
            if (this.img != null)
            {
                // The image is stretched to the page rectangle; setPageDimensions has already
                // matched that rectangle to the image's aspect ratio.
                g.DrawImage(this.img, pgrect);
            }
            else
            {
                g.FillRectangle(new SolidBrush(Color.White), pgrect); //creamos el fondo blanco
            }
            g.DrawRectangle(bordes, pgrect); //pintamos el área a modificar ( como una hoja)

            //Pequeños detalles para hacerlo más chulo
            g.DrawLine(marco, new Point(this.page_x+this.page_w+1, this.page_y+1), new Point(this.page_x+this.page_w + 1, this.page_y+this.page_h + 1));
            g.DrawLine(marco, new Point(this.page_x+1, this.page_y+this.page_h + 1), new Point(this.page_x+this.page_w + 1, this.page_y+this.page_h + 1));

            g.DrawLine(sombra, new Point(this.page_x+this.page_w + 2, this.page_y+2), new Point(this.page_x+this.page_w + 2, this.page_y+this.page_h + 2));
            g.DrawLine(sombra, new Point(page_x+2, page_y+this.page_h + 2), new Point(page_x+this.page_w + 2, page_y+this.page_h + 2));

            if (_disableSelect){
                Cursor = Cursors.Default;
            }else{
                Cursor = Cursors.Cross;
            }

            // Inset by one pixel so the selection never paints over the page border. A drag that
            // leaves the page is cut at the edge.
            g.SetClip(new Rectangle(page_x+1, page_y+1, page_w-2, page_h-2)); //la zona de selección va a estar cortada

            //calculamos las posiciones relativas para poder formar los ~ejes x e y
            int c_x1 = Math.Min(push_x, sel_x);
            int c_x2 = Math.Max(push_x, sel_x);
            int c_y1 = Math.Min(push_y, sel_y);
            int c_y2 = Math.Max(push_y, sel_y);

            Pen rect_pen;
            Color rect_col;

            // Blue when the drag would be accepted on release and red otherwise, so the user sees
            // validity while dragging.
            if (this.check_valid(this.sel_x, this.sel_y, this.push_x, this.push_y))
            {
                rect_pen = new Pen(Color.FromArgb(0,0,120), 1);//preparamos el color del marco
                rect_col = Color.FromArgb(180, 220, 220, 255);
            }
            else
            {
                rect_pen = new Pen(Color.FromArgb(120, 0, 0), 1);//preparamos el color del marco
                rect_col = Color.FromArgb(180, 255, 220, 220);
            }

            selrect = new Rectangle(c_x1, c_y1, (c_x2 - c_x1), (c_y2 - c_y1));//generamos las posiciones
            g.DrawRectangle(rect_pen, selrect); //pintamos el rectágulo de selección

            // The fill sits one pixel inside the outline, so it needs more than one pixel on each
            // side.
            if (c_x2-c_x1 > 1 && c_y2-c_y1 > 1)
            {
                g.FillRectangle(new SolidBrush(rect_col), new Rectangle(c_x1 + 1, c_y1 + 1, (c_x2 - c_x1 - 1), (c_y2 - c_y1 - 1)));//opcional
            }
        }

        /**
        Parámetro comprobador mediante x e y , con la selección actual
        **/
        private bool check_valid(int x, int y, int push_x, int push_y)
        {
            // (x, y) is the moving corner and must lie strictly inside the page; a point on the
            // border counts as outside.
            if (x <= page_x || x >= page_x + page_w || y <= page_y || y >= page_y + page_h)
            {
                return false;
            }
            // The drag must span at least min_real_x by min_real_y control pixels. The press point
            // must not lie right of the page or above it.
            if (Math.Abs(x - push_x) < this.min_real_x || Math.Abs(y - push_y) < this.min_real_y || push_x > page_x + page_w || push_y < page_y)
            {
                return false;
            }
            return true;
        }

        public bool isSelectedArea()
        {
            return check_valid(this.sel_x, this.sel_y, this.push_x, push_y);
        }

        /**
        En el movimiento del ratón
        **/
        private void PdfViewControl_MouseMove(object sender, MouseEventArgs e)
        {
            bool nw_inside; //evalúa si es interno o externo para la selección
            // Uses the same strict bounds as check_valid, so border pixels count as outside.
            if (e.X > page_x && e.X < page_x + page_w && e.Y > page_y && e.Y < page_y + page_h)
            {
                nw_inside = true;
            }
            else
            {
                nw_inside = false;
            }
            // The cursor changes only when the pointer crosses the page edge, not on every move.
            if (old_inside != nw_inside)
            {
                old_inside = nw_inside;
                if (nw_inside && DisableSelect == false)
                {
                    Cursor = Cursors.Cross;
                }
                else
                {
                    Cursor = Cursors.Default;
                }
            }

            if (onPush)
            {
                Invalidate();
            }

            x = e.X;
            y = e.Y;
            if (onPush == true)
            {
                sel_x = e.X;
                sel_y = e.Y;
                // The stored relative rectangle no longer matches the drag in progress.
                set_rr = null;
            }
        }

        /**
        Qué ocurre al pulsar botón del ratón
        */
        private void PdfViewControl_MouseDown(object sender, MouseEventArgs e)
        {
            //si está dentro de la página actualmente
            if (old_inside == true)
            {
                // innerwork records that a finished selection was dropped, so the area is
                // repainted once the new press is recorded.
                bool innerwork = false;
                //si no está esperando un evento de pulsación por parte del usuario
                if (onPush == false && push_x != 0 && push_y != 0 && sel_x != 0 && sel_y != 0)
                {
                    //entonces informamos que se ha cancelado el área designada.
                    if (UnselectPosition != null)
                    {
                        UnselectPosition(this, new EventArgs());
                    }
                    innerwork = true;
                }

                // UnselectPosition may already have fired at this point. With selection disabled,
                // the old coordinates stay and nothing is redrawn.
                if (_disableSelect == true)
                {
                    return;
                }
                else
                {
                    // Press and current point start equal, a zero-size drag that check_valid
                    // rejects until the pointer moves.
                    onPush = true;
                    push_x = e.X;
                    push_y = e.Y;
                    sel_x = e.X;
                    sel_y = e.Y;
                    set_rr = null;
                    if (innerwork)
                    {
                        Invalidate();
                    }
                }
            }
        }

        /**
        Qué ocurre al soltar un botón del ratón
        */
        void PdfViewControl_MouseUp(object sender, MouseEventArgs e)
        {
            //si no se estaba pulsando no se trata ni el evento ni su posterior liberación
            if (onPush == true)
            {
                // Repaints so the drag colouring gives way to the final state.
                Invalidate();

                onPush = false;
                //comprobación de área mínima
                if (!check_valid(this.sel_x, this.sel_y, this.push_x, this.push_y))
                {
                    // Zeroing every coordinate is the "no selection" state. getSelPosition then
                    // returns null, and Paint shows nothing because the clip excludes the
                    // control's corner.
                    push_x = 0;
                    push_y = 0;
                    sel_x = 0;
                    sel_y = 0;
                    set_rr = null;//the selection is not valid
                    if (UnselectPosition != null)
                    {
                        UnselectPosition(this, new EventArgs());
                    }
                }
                else
                {              
                    if (SelectPosition != null)
                    {
                        SelectPosition(this, new SelectPositionEventArgs());
                    }
                }
            }
        }
        
        /// <summary>
        /// Callback en la pantalla
        /// </summary>
        void PdfViewControl_Resize(object sender, EventArgs e)
        {
            // The selection is saved and restored around this relayout.
            RelativeRectangle rr = this.getSelPosition();
            this.setPageDimensions(vpage_w, vpage_h);
            this.setSelPosition(rr);
        }

        /// <summary>
        /// Establece o obtiene el tamaño del componente visual
        /// Desaconsejado su uso de forma libre
        /// </summary>
        public new Size Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                // Must be read before base.Size changes, because getSelPosition converts using the
                // current page rectangle. Setting base.Size raises Resize, which lays out the page
                // again before the selection is reapplied as percentages.
                RelativeRectangle rr = this.getSelPosition();
                base.Size = value;
                this.setSelPosition(rr);
            }
        }

        /// <summary>
        /// Obtiene la selección realizada por el usuario como tijera relativa.
        /// Si no se ha seleccionado nada devolverá null.
        /// </summary>
        /// <returns>Selección de la página por el usuario</returns>
        public RelativeRectangle getSelPosition()
        {
            //enviamos datos de la selección
            if (!check_valid(this.sel_x, this.sel_y, this.push_x, this.push_y))
            {
                return null;
            }
            // Returning the stored copy makes a setSelPosition value round-trip exactly, without
            // picking up pixel rounding.
            if (set_rr != null)
            {
                return set_rr.Clone();
            }

            RelativeRectangle rr = new RelativeRectangle();
            // Percent of the page, with y measured up from the bottom edge. Example: with page
            // 40,11,144x204 and a drag from (76,62) to (112,113), x is 25, w is 25, y is (204 -
            // 102) / 204 = 50 and h is 25.
            double nu_x = (Math.Min(sel_x, push_x) - page_x) * 100.0 / (double)page_w;
            double nu_w = Math.Abs(sel_x - push_x) * 100.0 / (double)page_w;
            double nu_y = (page_h - (Math.Max(sel_y, push_y) - page_y)) * 100.0 / (double)page_h;//la inversión es para adaptar las coordenadas a x,y como punto inferior izquierdo
            double nu_h = Math.Abs(sel_y - push_y) * 100.0 / (double)page_h;
            rr.x = nu_x;
            rr.w = nu_w;
            rr.y = nu_y;
            rr.h = nu_h;
            return rr;
        }

        /// <summary>
        /// Establece la selección del área a partir de una selección relativa pasada por parámetros.
        /// Si las medidas relativas pasadas por parámetro no se ajustan a las específicadas por el componente visual
        /// no establecerá una selección válida.
        /// </summary>
        /// <param name="r">Medidas relativas en porcentajes de la selección a realizar.</param>
        public void setSelPosition(RelativeRectangle r)
        {
            if (r != null)
            {
                // Inverse of getSelPosition: sel is the lower-left corner and push the
                // upper-right. On the same page, x 25, y 50, w 25, h 25 gives sel (76,113) and
                // push (112,62). An x or y of 0 puts sel on the border, and check_valid then
                // rejects it.
                int new_sel_x = (int)Math.Round((page_w * r.x) / 100.0) + page_x;
                int new_sel_y = page_h - (int)Math.Round((double)(page_h * r.y) / 100.0) + page_y; //la inversión es para adaptar las coordenadas a x,y como punto inferior izquierdo
                int new_push_x = (int)Math.Round((double)(r.w * page_w) / 100.0) + new_sel_x;
                int new_push_y = new_sel_y - (int)Math.Round((double)(r.h * page_h) / 100.0);
                //Se comprueba que el área no sea menor a la selección mínima
                if (this.check_valid(new_sel_x, new_sel_y, new_push_x, new_push_y))
                {
                    //se acepta la selección pues sobrepasa el área mínima
                    sel_x = new_sel_x;
                    sel_y = new_sel_y;
                    push_x = new_push_x;
                    push_y = new_push_y;
                    onPush = false;
                    // Stored as a clone, so later changes to the caller's object do not alter what
                    // getSelPosition returns.
                    set_rr = r.Clone();
                    Invalidate();
                    return;
                }
            }

            // Null or rejected input clears the selection. set_rr is left as it is, but the zeros
            // make getSelPosition return null before reading it.
            sel_x = 0;
            sel_y = 0;
            push_x = 0;
            push_y = 0;
            onPush = false;
            Invalidate();
        }


        /// <summary>
        /// Libera los recursos que se estén usando.
        /// </summary>
        /// <param name="disposing">true si los recursos gestionados se deben desechar; false en caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código generado por el Diseñador de componentes

        /// <summary> 
        /// Método necesario para admitir el Diseñador. No se puede modificar 
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // PdfViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "PdfViewControl";
            this.Size = new System.Drawing.Size(225, 227);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.PdfViewControl_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PdfViewControl_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PdfViewControl_MouseDown);
            this.Resize += new System.EventHandler(this.PdfViewControl_Resize);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PdfViewControl_MouseUp);
            this.ResumeLayout(false);

		}

		#endregion
	}
}
