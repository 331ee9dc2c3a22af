/*
 * Shows a global options dialog: a tree of option sections on the left and the matching panel on
 * the right, with Accept, Apply and Cancel buttons. InitValues must run after the constructor and
 * before the form is shown. It clones the in-use configuration into GC_OldConfig and GC_temp, lets
 * the ConfiguraSuite panels edit GC_temp, and builds the tree from nodosArbol. tablaNodos maps ids
 * to NodoConfig, and nodeReflect maps each TreeNode back to its id; the tree handlers go through
 * both. Accept and Apply copy GC_temp into GC_FutureConfig and record OK, which OnClosing hands to
 * DialogResult.
 */
using System.Collections.Generic;
using Org.Melrotor.MisaTo.NortaRio.Configuration;
using static Org.Melrotor.MisaTo.NortaRio.Utils;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using Org.Melrotor.MisaTo.NortaRio;

namespace Org.Melrotor.MisaTo.ACenter
{
    public class Configurator : Form
    {
        /// <summary>
        /// Holds the option panels and their tab pages. InitValues creates it around GC_temp, so it
        /// is null until then.
        /// </summary>
        private ConfiguraSuite cPanels;

        /// <summary>
        /// Lookup from id to node, rebuilt in InitValues. Ids in nodosArbol must be unique, or Add
        /// throws.
        /// </summary>
        private Dictionary<string, NodoConfig> tablaNodos = new Dictionary<string, NodoConfig>();
        /// <summary>
        /// Reverse map from each built TreeNode to its id. Handlers look a node up here first, then
        /// in tablaNodos.
        /// </summary>
        private Dictionary<TreeNode, string> nodeReflect = new Dictionary<TreeNode, string>();

        /// <summary>
        /// Before any save this is the same object passed in as the in-use config; after Accept or
        /// Apply it is a clone of GC_temp.
        /// </summary>
        internal GlobalConfig GC_FutureConfig;
        /// <summary>
        /// Clone of the configuration as it was when InitValues ran.
        /// </summary>
        internal GlobalConfig GC_OldConfig;

        /// <summary>
        /// Working copy that the panels edit. It only reaches GC_FutureConfig through saveValues,
        /// so closing without saving leaves GC_FutureConfig untouched.
        /// </summary>
        internal GlobalConfig GC_temp;
        internal GlobalConfig GC_default;

        /// <summary>
        /// The node the cursor was last over, so MouseMove recomputes the cursor only when the
        /// hovered node changes.
        /// </summary>
        private TreeNode oldTn = null;
        /// <summary>
        /// True between BeginUpdate in MouseDown and the matching EndUpdate, so the two calls stay
        /// paired.
        /// </summary>
        private bool onUpdate = false;

        /// <summary>
        /// Nodes with idPadre null are top level; every other node goes under the node whose id
        /// matches its idPadre. Within one parent, a lower priority comes first.
        /// </summary>
        private List<NodoConfig> nodosArbol = new List<NodoConfig>(new NodoConfig[] {
            // Nodos raiz a priori, no se añadiran mas por el usuario
            #region Nodos Raiz a priori
            new NodoConfig {
                // initRoot is also the tab InitValues falls back to when the requested tab id is
                // unknown.
                id = "initRoot",
                idPadre = null,
                priority = 1f,
                icono = Properties.Resources.ico_aplicacion_inicio,
                initData = new Proc<object>(ConfiguraSuite.initInitRoot),
                title = "Startup Application"
            },
            new NodoConfig {
                id = "langRoot",
                idPadre = null,
                priority = 2f,
                icono = Properties.Resources.ico_idioma,
                initData = new Proc<object>(ConfiguraSuite.initLangRoot),
                title = "Application Language"
            },
            new NodoConfig {
                id = "pk11Root",
                idPadre = null,
                priority = 3f,
                icono = Properties.Resources.ico_librerias_pkcs11,
                initData = new Proc<object>(ConfiguraSuite.initPk11Root),
                title = "PKCS11 library options"
            },
            new NodoConfig {
                id = "advRoot",
                idPadre = null,
                priority = 4f,
                icono = Properties.Resources.ico_opciones_avanzadas,
                withOutPanel = true,
                isCollapsed = false, allowCollapse = true,
                title = "Advanced Options"
            },
            #endregion
            // Sub nodos de cada rama raiz a priori
            #region Nodos rama "advRoot"
            new NodoConfig {
                id = "proxyAdv",
                idPadre = "advRoot",
                priority = 1f,
                icono = Properties.Resources.ico_opciones_proxy,
                initData = new Proc<object>(ConfiguraSuite.initProxyAdv),
                title = "Proxy configuration"
            },
            new NodoConfig {
                id = "logAdv",
                idPadre = "advRoot",
                priority = 2f,
                icono = Properties.Resources.ico_opciones_log,
                initData = new Proc<object>(ConfiguraSuite.initLogAdv),
                title = "Log options"
            },
            new NodoConfig {
                id = "updateAdv",
                idPadre = "advRoot",
                priority = 3f,
                icono = Properties.Resources.ico_opciones_actualizaciones,
                initData = new Proc<object>(ConfiguraSuite.initUpdateAdv),
                title = "Update options"
            },
            #endregion

        });

        /// <summary>
        /// Maps each original tab page to the panel its controls were moved into. Each page's
        /// controls are moved only once and are reused on later visits.
        /// </summary>
        private Dictionary<Panel, Panel> movedPanels = new Dictionary<Panel, Panel>();

        /// <summary>
        /// Result reported on close. It stays Cancel unless saveValues has run, so Apply followed
        /// by Cancel still reports OK.
        /// </summary>
        private DialogResult dr = DialogResult.Cancel;

        private IContainer components;
        private PictureBox pictureBox10;
        private Panel panel5;
        private Button applyBut;
        private Button aceptaBut;
        private Button cancelBut;
        private CustomTreeView treeView1;
        private Panel panelView;
        private Label label1;
        private Label label2;
        private PictureBox pictureBox11;

        /// <summary>
        /// Double buffering reduces flicker when panels are swapped. Lang.changeFormLang translates
        /// the form's texts after the designer has created the controls.
        /// </summary>
        public Configurator()
        {
            this.InitializeComponent();
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            Lang.changeFormLang(this);
        }

        /// <summary>
        /// Call once before showing the form. tabVisible picks the panel shown first; an id not in
        /// tablaNodos falls back to initRoot.
        /// </summary>
        public void InitValues(string tabVisible, GlobalConfig gc_inuse, GlobalConfig gc_default)
        {
            GC_default = gc_default;

            // Config in use
            GC_FutureConfig = gc_inuse;

            // Cloned so that edits never reach the caller's object until saveValues replaces
            // GC_FutureConfig.
            GC_OldConfig = GC_FutureConfig.Clone();

            // Config temp i'm working
            GC_temp = GC_FutureConfig.Clone();

            // Configure panels
            cPanels = new ConfiguraSuite(this, GC_temp, GC_default, this.enableApplyButton);

            // Configure treeview for use
            tablaNodos = new Dictionary<string, NodoConfig>();
            // Before the tree is built, each node gets the shared panel container as the argument
            // for its init delegates, plus a translated display name.
            foreach (NodoConfig nodo in this.nodosArbol)
            {
                nodo.containerRef = this.cPanels;
                this.setNodoTittle(nodo);
                this.tablaNodos.Add(nodo.id, nodo);
            }

            this.nodeReflect = new Dictionary<TreeNode, string>();
            this.treeView1.ImageList = new ImageList();
            // Shared across the whole recursion, so each distinct icon image gets a single index.
            Dictionary<Image, int> bitmaps = new Dictionary<Image, int>();
            this.ProcessNodeTree(bitmaps, this.treeView1.ImageList.Images, this.treeView1.Nodes, null, this.tablaNodos, this.nodeReflect);

            // Add custom events
            this.treeView1.BeforeSelect += new TreeViewCancelEventHandler(this.treeView1_BeforeSelect);
            this.treeView1.MouseMove += new MouseEventHandler(this.treeView1_MouseMove);
            this.treeView1.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.treeView1_NodeMouseClick);
            this.treeView1.MouseDown += new MouseEventHandler(this.treeView1_MouseDown);
            this.treeView1.MouseUp += new MouseEventHandler(this.treeView1_MouseUp);
            this.treeView1.BeforeCollapse += new TreeViewCancelEventHandler(this.treeView1_BeforeCollapse);

            // Other options
            this.treeView1.ShowRootLines = false;
            this.treeView1.Scrollable = false;
            this.treeView1.BackColor = Color.White;
            this.treeView1.HideSelection = false;
            this.treeView1.ShowPlusMinus = false;
            this.treeView1.HotTracking = true;

            // Fill all data
            this.InitDataForTreeNodes();

            // Disable some buttons
            this.applyBut.Enabled = false;

            // Expande nodes
            foreach (KeyValuePair<TreeNode, string> item in this.nodeReflect)
            {
                // Applies each node's isCollapsed flag after the data is loaded. advRoot sets it
                // to false, so its three children are visible at start.
                if (this.tablaNodos[item.Value].isCollapsed)
                {
                    item.Key.Collapse();
                }
                else
                {
                    item.Key.Expand();
                }
            }

            if (!this.tablaNodos.ContainsKey(tabVisible))
            {
                this.ShowPanelForNode("initRoot");
                this.treeView1.SelectedNode = this.treeView1.Nodes[0];
            }
            else
            {
                this.ShowPanelForNode(tabVisible);
                TreeNode result = null;
                // Ids are unique, so at most one TreeNode matches.
                foreach (KeyValuePair<TreeNode, string> item in this.nodeReflect)
                {
                    if (item.Value == tabVisible)
                    {
                        result = item.Key;
                    }
                }
                if (result != null)
                {
                    this.treeView1.SelectedNode = result;
                }
                else
                {
                    // Reached when the id is known but no TreeNode was built for it, such as a
                    // node whose idPadre matches no built node. It selects the first child of the
                    // first top-level node.
                    this.treeView1.SelectedNode = this.treeView1.Nodes[0].Nodes[0];
                }
            }
        }

        /// <summary>
        /// Uses the translated title when Lang returns a non-empty string; otherwise it uses a
        /// translated generic label, so no node is left without a name.
        /// </summary>
        private void setNodoTittle(NodoConfig nodo)
        {
            string temp = null;
            if ((temp = Lang.getString(nodo.title)) != null && !Utils.isEmpty(temp))
            {
                nodo.nombreNodo = temp;
            }
            else
            {
                nodo.nombreNodo = Lang.getString("Global configuration option");
            }
        }

        private void treeView1_MouseMove(object sender, MouseEventArgs e)
        {
            TreeNode node = this.treeView1.GetNodeAt(e.Location);
            // Returns only when the hovered node is the same as last time, including when both are
            // null. Any change falls through and updates oldTn.
            if (this.oldTn == null || ((object)node) == this.oldTn)
            {
                if (((object)this.oldTn) == ((object)node))
                {
                    return;
                }
            }
            this.oldTn = node;
            try
            {
                // Shows the hand cursor over nodes that open a panel or can expand and collapse. A
                // lookup that fails throws, the exception is swallowed, and the default cursor is
                // set.
                if (this.oldTn != null && (this.tablaNodos[this.nodeReflect[this.oldTn]].withPanel || this.tablaNodos[this.nodeReflect[this.oldTn]].allowCollapse))
                {
                    this.treeView1.Cursor = Cursors.Hand;
                    if (this.oldTn.NodeFont != null)
                    {
                        bool underline = this.oldTn.NodeFont.Underline;
                    }
                    return;
                }
            }
            catch
            {
            }
            this.treeView1.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Ends a pending BeginUpdate if focus leaves during a press, so tree redrawing is resumed.
        /// </summary>
        private void treeView1_LostFocus(object sender, EventArgs e)
        {
            if (this.onUpdate)
            {
                this.treeView1.EndUpdate();
                this.onUpdate = false;
            }
        }

        /// <summary>
        /// Same pairing as LostFocus, for the pointer leaving the tree while pressed.
        /// </summary>
        private void treeView1_MouseLeave(object sender, EventArgs e)
        {
            if (this.onUpdate)
            {
                this.treeView1.EndUpdate();
                this.onUpdate = false;
            }
        }

        /// <summary>
        /// Normal end of the freeze started in MouseDown.
        /// </summary>
        private void treeView1_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.onUpdate)
            {
                this.treeView1.EndUpdate();
                this.onUpdate = false;
            }
        }

        /// <summary>
        /// For nodes with no panel that cannot collapse, this suspends tree redrawing until mouse
        /// up, mouse leave or focus loss. Off any node, GetNodeAt returns null; the lookup then
        /// throws and the exception is swallowed.
        /// </summary>
        private void treeView1_MouseDown(object sender, MouseEventArgs e)
        {
            TreeNode temp = this.treeView1.GetNodeAt(e.Location);
            try
            {
                if (this.tablaNodos[this.nodeReflect[temp]].withOutPanel && !this.tablaNodos[this.nodeReflect[temp]].allowCollapse)
                {
                    this.treeView1.BeginUpdate();
                    this.onUpdate = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The same kind of node can never be selected, so the selection stays on the last node
        /// that has a panel.
        /// </summary>
        private void treeView1_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            TreeNode temp = e.Node;
            try
            {
                if (this.tablaNodos[this.nodeReflect[temp]].withOutPanel && !this.tablaNodos[this.nodeReflect[temp]].allowCollapse)
                {
                    e.Cancel = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Cancels a collapse only for known nodes whose allowCollapse is false. Null or unknown
        /// nodes keep the default behaviour.
        /// </summary>
        private void treeView1_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node == null)
            {
                return;
            }
            if (!this.nodeReflect.ContainsKey(e.Node))
            {
                return;
            }
            if (!this.tablaNodos.ContainsKey(this.nodeReflect[e.Node]))
            {
                return;
            }
            if (this.tablaNodos[this.nodeReflect[e.Node]].allowCollapse)
            {
                return;
            }
            e.Cancel = true;
        }

        /// <summary>
        /// Collapsible nodes toggle on any click on the node, since the plus and minus signs are
        /// hidden. ShowPanelForNode is deferred through ThreadHelper.OnNextLoop. If the node was
        /// unknown, temp stays null and the resulting exception is swallowed.
        /// </summary>
        private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            NodoConfig temp = null;
            if (e.Node != null && this.nodeReflect.ContainsKey(e.Node))
            {
                if (this.tablaNodos.ContainsKey(this.nodeReflect[e.Node]))
                {
                    temp = this.tablaNodos[this.nodeReflect[e.Node]];
                }
            }
            if (temp != null && temp.allowCollapse)
            {
                if (e.Node.IsExpanded)
                {
                    e.Node.Collapse();
                }
                else
                {
                    e.Node.Expand();
                }
            }
            ThreadHelper.OnNextLoop(new ThreadHelper.THCodeDel(() =>
            {
                try
                {
                    this.ShowPanelForNode(temp.id);
                }
                catch { };

            }));
        }

        /// <summary>
        /// Runs initBeforeShow, moves the tab page's controls into a cached panel and swaps that
        /// panel into panelView. It then runs initAfterShow at once if the form is visible;
        /// otherwise it stores the node for the first paint after the form becomes visible. Unknown
        /// ids and nodes without a panel are ignored.
        /// </summary>
        private void ShowPanelForNode(string idTab)
        {
            if (!this.tablaNodos.ContainsKey(idTab))
            {
                return;
            }
            NodoConfig node = this.tablaNodos[idTab];
            if (!node.withPanel)
            {
                return;
            }
            if (node.initBeforeShow != null)
            {
                node.initBeforeShow.Invoke(this.cPanels);
            }

            // The page is looked up by node id, so each panel node needs a tab page in
            // tabContainer keyed by that id. If there is none, temp is null and panelView is only
            // cleared.
            Panel temp = this.cPanels.tabContainer.TabPages[idTab] as Panel;
            Panel tempNv = null;
            if (temp != null)
            {
                if (!movedPanels.ContainsKey(temp))
                {
                    tempNv = new Panel();
                    tempNv.Size = temp.Size;
                    // Copied to a list first because adding a control to tempNv removes it from
                    // temp.Controls, which would change the collection during the loop.
                    List<Control> controles = new List<Control>();
                    foreach (Control item in temp.Controls)
                    {
                        controles.Add(item);
                    }
                    foreach (Control item in controles)
                    {
                        tempNv.Controls.Add(item);
                    }
                    movedPanels.Add(temp, tempNv);
                }
                else
                {
                    tempNv = movedPanels[temp];
                }
            }

            this.panelView.SuspendLayout();
            // Clearing only detaches the previous panel; it stays in movedPanels and is reused
            // next time.
            this.panelView.Controls.Clear();
            if (tempNv != null)
            {
                this.panelView.Controls.Add(tempNv);
            }
            this.panelView.Refresh();

            if (this.Visible)
            {
                if (node.initAfterShow != null)
                {
                    node.initAfterShow.Invoke(this.cPanels);
                }
            }
            else
            {
                // The form is not shown yet, so initAfterShow is deferred until OnVisibleChanged
                // and OnPaint.
                this.nextVisible = node;
                this.nextChange = true;
            }
        }

        private NodoConfig nextVisible;
        private bool nextChange;
        private bool nextPaint;

        /// <summary>
        /// Second step of the deferral: once the form is visible, a pending change becomes a
        /// pending paint.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (this.Visible && this.nextChange)
            {
                this.nextChange = false;
                this.nextPaint = true;
            }
        }

        /// <summary>
        /// Runs the deferred initAfterShow once, on the first paint after the form becomes visible,
        /// then clears the flag.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (this.nextPaint)
            {
                this.nextPaint = false;
                if (this.nextVisible != null)
                    if (this.nextVisible.initAfterShow != null)
                    {
                        this.nextVisible.initAfterShow(this.cPanels);
                    }
            }

        }

        private void pictureBox10_Paint(object sender, PaintEventArgs e)
        {
            // X is 175 px left of the image's right edge. Y is height/2 − height/4 with integer
            // division; for the 46 px header that is 23 − 11 = 12.
            Point location = new Point(this.pictureBox10.Location.X + this.pictureBox10.Width - 175, this.pictureBox10.Height / 2 - this.pictureBox10.Height / 4);
            Font tempFont = new Font("Arial", (float)14, FontStyle.Bold, GraphicsUnit.Pixel);
            e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            e.Graphics.DrawString(Lang.getString("Global options"), tempFont, Brushes.White, location);
        }

        /// <summary>
        /// Walks the built tree depth first, parents before children, and calls each node's
        /// initData with the shared container. It reads nodeReflect, so it must run after
        /// ProcessNodeTree.
        /// </summary>
        private void InitDataForTreeNodes()
        {
            Org.Melrotor.MisaTo.PluginBase.Delegates.Proc<TreeNodeCollection> InitNode = null;
            InitNode = (nodes) =>
            {
                foreach (TreeNode node in nodes)
                {
                    NodoConfig nodeC = this.tablaNodos[this.nodeReflect[node]];
                    Proc<object> tempFunc = nodeC.initData;
                    if (tempFunc != null)
                    {
                        tempFunc(nodeC.containerRef);
                    }
                    InitNode(node.Nodes);
                }
            };
            InitNode(this.treeView1.Nodes);
        }

        /// <summary>
        /// Builds one level of the tree. It gets the children of NodePadre in priority order,
        /// creates a TreeNode with its icon for each, records it in nodeReflect and recurses into
        /// it. The recursion stops at nodes with no children.
        /// </summary>
        private void ProcessNodeTree(Dictionary<Image, int> bitmaps, ImageList.ImageCollection imageCol, TreeNodeCollection rama, TreeNode NodePadre, Dictionary<string, NodoConfig> tablaNodos, Dictionary<TreeNode, string> nodeReflect)
        {
            List<NodoConfig> nodosOrdenados = this.GetListOrderer4Node(NodePadre, tablaNodos, nodeReflect);
            if (nodosOrdenados.Count == 0)
            {
                return;
            }
            foreach (NodoConfig item in nodosOrdenados)
            {
                TreeNode toAdd = new TreeNode(item.nombreNodo);
                if (item.icono != null)
                {
                    int num;
                    if (bitmaps.ContainsKey(item.icono))
                    {
                        num = bitmaps[item.icono];
                    }
                    else
                    {
                        // A new icon gets the next free index: the first distinct image gets 0 and
                        // the next gets 1. A repeated image reuses its stored index.
                        num = bitmaps.Count;
                        bitmaps.Add(item.icono, num);
                    }
                    imageCol.Add(num.ToString(), item.icono);
                    imageCol.SetKeyName(num, num.ToString());
                    toAdd.ImageIndex = num;
                    toAdd.SelectedImageIndex = num;
                }
                nodeReflect.Add(toAdd, item.id);
                rama.Add(toAdd);
                this.ProcessNodeTree(bitmaps, imageCol, toAdd.Nodes, toAdd, tablaNodos, nodeReflect);
            }
        }

        /// <summary>
        /// Collects the nodes whose idPadre equals the parent's id (null for the top level) and
        /// orders them by priority through a SortedDictionary. Nodes with equal priority share one
        /// list and keep tablaNodos enumeration order. For advRoot this gives proxyAdv (1), logAdv
        /// (2), updateAdv (3).
        /// </summary>
        private List<NodoConfig> GetListOrderer4Node(TreeNode node, Dictionary<string, NodoConfig> tablaNodos, Dictionary<TreeNode, string> nodeReflect)
        {
            string reflectKey = null;
            if (node != null)
            {
                reflectKey = nodeReflect[node];
            }
            SortedDictionary<float, List<NodoConfig>> dictSorter = new SortedDictionary<float, List<NodoConfig>>();
            foreach (KeyValuePair<string, NodoConfig> controller in tablaNodos)
            {
                if (controller.Value.idPadre == reflectKey)
                {
                    if (!dictSorter.ContainsKey(controller.Value.priority))
                    {
                        dictSorter.Add(controller.Value.priority, new List<NodoConfig>());
                    }
                    dictSorter[controller.Value.priority].Add(controller.Value);
                }
            }
            List<NodoConfig> sorted = new List<NodoConfig>();
            foreach (KeyValuePair<float, List<NodoConfig>> controller in dictSorter)
            {
                foreach (NodoConfig item in controller.Value)
                {
                    sorted.Add(item);
                }
            }
            return sorted;
        }

        /// <summary>
        /// Handed to ConfiguraSuite as a callback. It only enables Apply, which InitValues and
        /// applyBut_Click disable.
        /// </summary>
        private void enableApplyButton()
        {
            this.applyBut.Enabled = true;
        }

        private void cancelBut_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Saves, then closes; OnClosing then reports OK.
        /// </summary>
        private void aceptaBut_Click(object sender, EventArgs e)
        {
            this.saveValues();
            this.Close();
        }

        /// <summary>
        /// Saves without closing, then disables Apply until the callback enables it again.
        /// </summary>
        private void applyBut_Click(object sender, EventArgs e)
        {
            this.saveValues();
            this.applyBut.Enabled = false;
        }

        /// <summary>
        /// Overwrites DialogResult with dr on every close. The result shows whether anything was
        /// saved, not which button closed the form.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            this.DialogResult = dr;
            base.OnClosing(e);
        }

        /// <summary>
        /// Cloned so GC_FutureConfig and GC_temp are separate objects, and later edits to GC_temp
        /// do not change what was applied.
        /// </summary>
        private void saveValues()
        {
            this.GC_FutureConfig = this.GC_temp.Clone();
            this.dr = DialogResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: header image at the top, tree on the left, panelView on the right, and
        /// a button strip with a footer image at the bottom.
        /// </summary>
        private void InitializeComponent()
        {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Configurator));
            this.pictureBox10 = new System.Windows.Forms.PictureBox();
            this.panel5 = new System.Windows.Forms.Panel();
            this.pictureBox11 = new System.Windows.Forms.PictureBox();
            this.applyBut = new System.Windows.Forms.Button();
            this.aceptaBut = new System.Windows.Forms.Button();
            this.cancelBut = new System.Windows.Forms.Button();
            this.treeView1 = new global::Org.Melrotor.MisaTo.NortaRio.CustomTreeView();
            this.panelView = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            (this.pictureBox10 as System.ComponentModel.ISupportInitialize).BeginInit();
            this.panel5.SuspendLayout();
            (this.pictureBox11 as System.ComponentModel.ISupportInitialize).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox10
            // 
            this.pictureBox10.Image = global::Org.Melrotor.MisaTo.ACenter.Properties.Resources.img_cabecera;
            this.pictureBox10.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox10.Location = new System.Drawing.Point(0, 0);
            this.pictureBox10.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.pictureBox10.Name = "pictureBox10";
            this.pictureBox10.Size = new System.Drawing.Size(688, 46);
            this.pictureBox10.TabIndex = 6;
            this.pictureBox10.TabStop = false;
            this.pictureBox10.Paint += this.pictureBox10_Paint;
            // 
            // panel5
            // 
            this.panel5.BackColor = System.Drawing.Color.FromArgb(255, 9, 90, 187);
            this.panel5.Controls.Add(this.pictureBox11);
            this.panel5.Controls.Add(this.applyBut);
            this.panel5.Controls.Add(this.aceptaBut);
            this.panel5.Controls.Add(this.cancelBut);
            this.panel5.Location = new System.Drawing.Point(0, 379);
            this.panel5.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(688, 52);
            this.panel5.TabIndex = 9;
            // 
            // pictureBox11
            // 
            this.pictureBox11.Image = global::Org.Melrotor.MisaTo.ACenter.Properties.Resources.img_pie;
            this.pictureBox11.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox11.Location = new System.Drawing.Point(0, 0);
            this.pictureBox11.Name = "pictureBox11";
            this.pictureBox11.Size = new System.Drawing.Size(349, 50);
            this.pictureBox11.TabIndex = 7;
            this.pictureBox11.TabStop = false;
            // 
            // applyBut
            // 
            this.applyBut.BackColor = System.Drawing.SystemColors.Control;
            this.applyBut.Enabled = false;
            this.applyBut.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.applyBut.Location = new System.Drawing.Point(373, 8);
            this.applyBut.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.applyBut.Name = "applyBut";
            this.applyBut.Size = new System.Drawing.Size(96, 33);
            this.applyBut.TabIndex = 3;
            this.applyBut.Text = "Apply";
            this.applyBut.UseVisualStyleBackColor = true;
            this.applyBut.Click += this.applyBut_Click;
            // 
            // aceptaBut
            // 
            this.aceptaBut.BackColor = System.Drawing.SystemColors.Control;
            this.aceptaBut.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.aceptaBut.Location = new System.Drawing.Point(477, 8);
            this.aceptaBut.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.aceptaBut.Name = "aceptaBut";
            this.aceptaBut.Size = new System.Drawing.Size(96, 33);
            this.aceptaBut.TabIndex = 1;
            this.aceptaBut.Text = "Accept";
            this.aceptaBut.UseVisualStyleBackColor = true;
            this.aceptaBut.Click += this.aceptaBut_Click;
            // 
            // cancelBut
            // 
            this.cancelBut.BackColor = System.Drawing.SystemColors.Control;
            this.cancelBut.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cancelBut.Location = new System.Drawing.Point(581, 8);
            this.cancelBut.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.cancelBut.Name = "cancelBut";
            this.cancelBut.Size = new System.Drawing.Size(96, 33);
            this.cancelBut.TabIndex = 2;
            this.cancelBut.Text = "Cancel";
            this.cancelBut.UseVisualStyleBackColor = true;
            this.cancelBut.Click += this.cancelBut_Click;
            // 
            // treeView1
            // 
            this.treeView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.treeView1.Font = new System.Drawing.Font("Microsoft Sans Serif", (float)12, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.treeView1.Location = new System.Drawing.Point(0, 51);
            this.treeView1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(199, 325);
            this.treeView1.TabIndex = 10;
            // 
            // panelView
            // 
            this.panelView.Location = new System.Drawing.Point(204, 46);
            this.panelView.Name = "panelView";
            this.panelView.Size = new System.Drawing.Size(483, 333);
            this.panelView.TabIndex = 11;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.DarkGray;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(200, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(2, 321);
            this.label1.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.Color.White;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(0, 46);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(200, 5);
            this.label2.TabIndex = 12;
            // 
            // Configurator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(255, 240, 240, 240);
            this.ClientSize = new System.Drawing.Size(688, 427);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel5);
            this.Controls.Add(this.pictureBox10);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.panelView);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", (float)11, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "Configurator";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MisaTo - Global Configuration";
            (this.pictureBox10 as System.ComponentModel.ISupportInitialize).EndInit();
            this.panel5.ResumeLayout(false);
            (this.pictureBox11 as System.ComponentModel.ISupportInitialize).EndInit();
            this.ResumeLayout(false);
        }
    }
}
