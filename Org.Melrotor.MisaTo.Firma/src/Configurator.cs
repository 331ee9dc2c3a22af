/*
 * A Windows Forms dialog edits a signing configuration (SignConfig) and an application
 * configuration (FirmaConfiguration) through a tree of option pages. InitValues clones the
 * caller's objects into working copies, gives the temporary copies to ConfiguratorPanels, builds
 * the tree from nodosArbol by parent and priority, runs each node's initData and then shows the
 * requested page. Clicking a node moves the controls of the matching tab page into a panel shown
 * in panelView. Header nodes cannot be selected, and cannot collapse unless allowCollapse is set.
 * Apply and Accept copy the temporary configs into SC_FutureConfig and FC_FutureConfig and make
 * the dialog report OK.
 */
using System;
using System.Collections.Generic;
using Org.Melrotor.MisaTo.API_Firma;
using System.Drawing;
using System.Windows.Forms;
using Org.Melrotor.MisaTo.Firma;
using Org.Melrotor.MisaTo.NortaRio;
using Org.Melrotor.MisaTo.NortaRio.Configuration;
using static Org.Melrotor.MisaTo.NortaRio.Utils;
using Org.Melrotor.MisaTo.Firma.Properties;

namespace Org.Melrotor.MisaTo.Firma {
   public class Configurator : Form
   {
      /// <summary>
      /// Values the caller reads after the dialog closes; only saveValues replaces them, each time
      /// with a new clone.
      /// </summary>
      internal SignConfig SC_FutureConfig;
      /// <summary>
      /// Snapshot of the configuration as passed to InitValues.
      /// </summary>
      internal SignConfig SC_OldConfig;
      /// <summary>
      /// Working copy that the panels edit; it reaches the Future fields only through saveValues.
      /// </summary>
      private SignConfig SC_temp;
      private SignConfig SC_default;
      internal FirmaConfiguration FC_FutureConfig;
      internal FirmaConfiguration FC_OldConfig;
      private FirmaConfiguration FC_temp;
      private FirmaConfiguration FC_default;
      /// <summary>
      /// Builds and fills the option pages; every NodoConfig callback receives this object.
      /// </summary>
      private ConfiguratorPanels cPanels;
      /// <summary>
      /// Node under the pointer at the last MouseMove, so the cursor is only recomputed when the
      /// pointer crosses to another node.
      /// </summary>
      private TreeNode oldTn;

      private System.ComponentModel.IContainer components;
      private Button aceptaBut;
      private Button cancelBut;
      private Button applyBut;
      private Org.Melrotor.MisaTo.NortaRio.CustomTreeView treeView1;
      private PictureBox pictureBox10;
      private PictureBox pictureBox11;
      private Panel panelView;
      private Panel panel5;
      private Label label24;
      private Label label1;
      /// <summary>
      /// Node definitions by id that survive the restriction checks; the tree is built only from
      /// these.
      /// </summary>
      private Dictionary<string, NodoConfig> tablaNodos = new Dictionary<string, NodoConfig>();
      /// <summary>
      /// Maps each built TreeNode back to its id, which all tree event handlers use to find the
      /// NodoConfig.
      /// </summary>
      private Dictionary<TreeNode, string> nodeReflect = new Dictionary<TreeNode, string>();

      /// <summary>
      /// Tree definition: a null idPadre makes a top-level node, priority orders siblings, and
      /// withOutPanel marks headers with no page. initData runs once when the tree is built,
      /// initBeforeShow on every display, and initAfterShow once the page is on a visible form.
      /// </summary>
      private List<NodoConfig> nodosArbol = new List<NodoConfig> {
         new NodoConfig { id="certRoot", idPadre=null, priority=1, icono=Resources.ico_certificados, initData=null, withOutPanel=true, title="Certificates" },
         new NodoConfig { id="selCert", idPadre="certRoot", priority=1, icono=Resources.ico_seleccion_certificados, initData=ConfiguratorPanels.initSelCert, initBeforeShow=ConfiguratorPanels.initShowSelCert, initAfterShow=ConfiguratorPanels.initShowSelCertAfter, title="Certificate selection" },
         new NodoConfig { id="resCert", idPadre="certRoot", priority=2, icono=Resources.ico_restricciones, initData=ConfiguratorPanels.initResCert, title="Certificate restrictions" },
         new NodoConfig { id="firmaRoot", idPadre=null, priority=2, icono=Resources.ico_firma_electronica, initData=null, withOutPanel=true, title="Electronic Signature" },
         new NodoConfig { id="formFirma", idPadre="firmaRoot", priority=1, icono=Resources.ico_formato_de_la_firma, initData=ConfiguratorPanels.initFormFirma, title="Signature format" },
         new NodoConfig { id="prefFirma", idPadre="firmaRoot", priority=2, icono=Resources.ico_politicas_de_firma_electronica, initData=ConfiguratorPanels.initPrefFirma, title="Signature preferences" },
         new NodoConfig { id="policFirma", idPadre="firmaRoot", priority=3, icono=Resources.ico_signerpolicies, initData=ConfiguratorPanels.initPolicFirma, title="Signature policy" },
         new NodoConfig { id="advFirma", idPadre="firmaRoot", priority=4, icono=Resources.ico_opciones_avanzadas_de_firma, initData=ConfiguratorPanels.initAdvFirma, title="Advanced options" },
         new NodoConfig { id="selloRoot", idPadre=null, priority=3, icono=Resources.ico_sellado_de_tiempo, initData=null, withOutPanel=true, title="Timestamp" },
         new NodoConfig { id="servSello", idPadre="selloRoot", priority=1, icono=Resources.ico_servidores_de_sellado_de_tiempo, initData=ConfiguratorPanels.initServSello, title="Timestamp server list" },
         new NodoConfig { id="pdfRoot", idPadre=null, priority=4, initData=null, withOutPanel=true, icono=Resources.ico_opciones_pdf, title="PDF Options" },
         new NodoConfig { id="textPdf", idPadre="pdfRoot", priority=1, icono=Resources.ico_informacion_pdf, initData=ConfiguratorPanels.initTextPdf, title="PDF information" },
         new NodoConfig { id="widgPdf", idPadre="pdfRoot", priority=2, icono=Resources.ico_marca_visible, initData=ConfiguratorPanels.initWidgPdf, title="PDF visible widget" },
         new NodoConfig { id="advPdf", idPadre="pdfRoot", priority=3, icono=Resources.ico_otras_opciones, initData=ConfiguratorPanels.initAdvPDF, title="PDF advanced options" },
         new NodoConfig { id="outRoot", idPadre=null, priority=5, icono=Resources.ico_opciones_de_salida, initData=null, withOutPanel=true, title="Output Options" },
         new NodoConfig { id="dirOut", idPadre="outRoot", priority=1, icono=Resources.ico_carpeta_de_salida, initData=ConfiguratorPanels.initDirOut, title="Output folder" },
         new NodoConfig { id="modeOut", idPadre="outRoot", priority=2, icono=Resources.ico_modo_de_salida, initData=ConfiguratorPanels.initModeOut, title="Output mode" },
         new NodoConfig { id="advRoot", idPadre=null, priority=6, icono=Resources.ico_opciones_avanzadas, initData=null, isCollapsed=true, allowCollapse=true, withOutPanel=true, title="Advanced options" },
         new NodoConfig { id="regAdv", idPadre="advRoot", priority=1, icono=Resources.ico_registro_de_firmas, initData=ConfiguratorPanels.initRegAdv, title="Signatures log" },
         new NodoConfig { id="otherAdv", idPadre="advRoot", priority=2, icono=Resources.ico_otras_opciones, initData=ConfiguratorPanels.initOtherAdv, title="Other options" }
      };

      /// <summary>
      /// Tab page to the panel that took its controls, so each page's controls are moved once and
      /// the same panel is reused on later visits.
      /// </summary>
      private Dictionary<Panel, Panel> movedPanels = new Dictionary<Panel, Panel>();
      /// <summary>
      /// Stays Cancel until a save happens, then OnClosing copies it into DialogResult.
      /// </summary>
      private DialogResult dr = DialogResult.Cancel;     //El resultado del dialogo

      /// <summary>
      /// Double buffering with all painting in WM_PAINT reduces flicker when pages are swapped.
      /// </summary>
      public Configurator() {
         InitializeComponent();

         this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
         this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

         Lang.changeFormLang(this);
      }

      /// <summary>
      /// Only stored and returned here; nothing else in this class reads it.
      /// </summary>
      private string firstPDFFile;
      public void setFirstPDFFile(string file) {
         this.firstPDFFile = file;
      }

      public string getFirstPDFFile() {
         return firstPDFFile;
      }
      public void InitValues(string tabVisible, SignConfig sc_inuse, SignConfig sc_default, FirmaConfiguration fc_inuse, FirmaConfiguration fc_default) {
         this.SC_default=sc_default;
         // Cloning keeps the caller's objects untouched until the caller takes the Future fields.
         this.SC_FutureConfig=sc_inuse.Clone();
         this.FC_default=fc_default;
         this.FC_FutureConfig=fc_inuse.Clone();

         this.SC_OldConfig=this.SC_FutureConfig.Clone();
         this.FC_OldConfig=this.FC_FutureConfig.Clone();

         this.SC_temp=this.SC_FutureConfig.Clone();
         this.FC_temp=this.FC_FutureConfig.Clone();

         // enableApplyButton is handed to the panels as the callback that turns Apply on after an
         // edit.
         cPanels=new ConfiguratorPanels(this,this.SC_temp,this.FC_temp,this.enableApplyButton,SC_default,FC_default);

         tablaNodos=new Dictionary<string, NodoConfig>();

         // Every node gets the shared panels object and a translated title. A duplicate id would
         // make Add throw.
         foreach(NodoConfig nc in nodosArbol) {
            nc.containerRef=cPanels;
            setNodoTittle(nc);
            this.tablaNodos.Add(nc.id,nc);
         }

         if(SignConfig.restrictions!=null) {
            // A restriction level of HIDDEN or more removes the node before the tree is built, so
            // its panel is never listed, initialised or shown.
            if(SignConfig.restrictions.modoDeSalida>=RestrictionType.HIDDEN) {
               RemoveNode(tablaNodos,"modeOut");
            }

            if(SignConfig.restrictions.pathCarpetaSalida>=RestrictionType.HIDDEN) {
               RemoveNode(tablaNodos,"dirOut");
            }
         }

         // bitmaps maps each distinct icon to its image-list index, so an icon used by two nodes,
         // such as ico_otras_opciones, gets one index.
         this.nodeReflect=new Dictionary<TreeNode, string>();
         treeView1.ImageList=new ImageList();
         Dictionary<Image,int> bitmaps = new Dictionary<Image,int>();
         ProcessNodeTree(bitmaps,treeView1.ImageList.Images, treeView1.Nodes, null, tablaNodos, nodeReflect);

         treeView1.BeforeSelect+=new TreeViewCancelEventHandler(treeView1_BeforeSelect);
         treeView1.MouseMove+=new MouseEventHandler(treeView1_MouseMove);
         treeView1.NodeMouseClick+=new TreeNodeMouseClickEventHandler(treeView1_NodeMouseClick);
         treeView1.MouseDown+=new MouseEventHandler(treeView1_MouseDown);
         treeView1.MouseUp+=new MouseEventHandler(treeView1_MouseUp);
         treeView1.BeforeCollapse+=new TreeViewCancelEventHandler(treeView1_BeforeCollapse); //Evitamos el colapso del nodo raiz.

         treeView1.ShowRootLines=false;
         treeView1.Scrollable=false;
         treeView1.BackColor=Color.White;
         treeView1.HideSelection=false;
         treeView1.ShowPlusMinus=false;
         treeView1.HotTracking=true;

         // The panels are filled after the tree exists because the walk follows the tree nodes.
         // Apply is then disabled, so it starts off even if filling a page called
         // enableApplyButton.
         InitDataForTreeNodes();
         applyBut.Enabled=false;

         // Only nodes flagged isCollapsed (advRoot in the list) start closed; all others are
         // expanded.
         foreach(KeyValuePair<TreeNode,string> kvp in nodeReflect) {
            if(tablaNodos[kvp.Value].isCollapsed)
               kvp.Key.Collapse();
            else
               kvp.Key.Expand();
         }

         // An unknown id, or one removed by restrictions such as "modeOut" when its restriction is
         // HIDDEN, falls back to selCert. Nodes[0].Nodes[0] is selCert because certRoot and
         // selCert both have priority 1.
         if(!tablaNodos.ContainsKey(tabVisible)) {
            ShowPanelForNode("selCert");
            this.treeView1.SelectedNode=this.treeView1.Nodes[0].Nodes[0];
         }else {
            ShowPanelForNode(tabVisible);
            TreeNode selected = null;
            // Ids are unique, so at most one TreeNode matches.
            foreach(KeyValuePair<TreeNode,string> kvp in nodeReflect) {
               if(kvp.Value==tabVisible)
                  selected=kvp.Key;
            }
            if(selected!=null) {
               this.treeView1.SelectedNode=selected;
            }else {
               this.treeView1.SelectedNode=this.treeView1.Nodes[0].Nodes[0];
            }
         }
      }

      /// <summary>
      /// A missing id is ignored. Children of a removed node are never built, because the tree is
      /// walked only from nodes that were added.
      /// </summary>
      private void RemoveNode(Dictionary<string, NodoConfig> tablaNodos, string p) {
         if(tablaNodos.ContainsKey(p))
            tablaNodos.Remove(p);
      }

      /// <summary>
      /// If the translation of the title key is empty, a generic translated label is used instead.
      /// </summary>
      private void setNodoTittle(NodoConfig nodo) {
         string title=Lang.getString(nodo.title);
         if(!Utils.isEmpty(title)) {
            nodo.nombreNodo=title;
         }else {
            nodo.nombreNodo=Lang.getString("Configuration option");
         }
      }
      
      /// <summary>
      /// Both branches return when the pointer is still on the same node, including when it stays
      /// off any node.
      /// </summary>
      private void treeView1_MouseMove(object sender, MouseEventArgs e) {
         TreeNode tn=treeView1.GetNodeAt(e.Location);

         if(oldTn!=null) {
            if(tn==oldTn) {
               return;
            }
         }else {
            if(oldTn==tn)
               return;
         }
         
         oldTn=tn;

         // Page nodes and collapsible headers get a hand cursor. Any lookup failure, such as a
         // null node, falls into the catch and gets the default cursor.
         try {
            if(tn!=null&&(this.tablaNodos[this.nodeReflect[tn]].withPanel||this.tablaNodos[this.nodeReflect[tn]].allowCollapse)) {
               treeView1.Cursor=Cursors.Hand;
               if(tn.NodeFont!=null)
                  tn.NodeFont.Underline.ToString();
            }else {
               treeView1.Cursor=Cursors.Default;
            }
         }catch {
            treeView1.Cursor=Cursors.Default;
         }
      }

      /// <summary>
      /// Ends a redraw freeze started in MouseDown.
      /// </summary>
      private void treeView1_LostFocus(object sender,EventArgs e) {
         if(onUpdate) {
            treeView1.EndUpdate();
            onUpdate=false;
         }
      }

      /// <summary>
      /// Ends a redraw freeze started in MouseDown.
      /// </summary>
      private void treeView1_MouseLeave(object sender,EventArgs e) {
         if(onUpdate) {
            treeView1.EndUpdate();
            onUpdate=false;
         }
      }

      /// <summary>
      /// Releasing the button ends the freeze started in MouseDown, so the tree paints again.
      /// </summary>
      private void treeView1_MouseUp(object sender, MouseEventArgs e) {
         if(onUpdate) {
            treeView1.EndUpdate();
            onUpdate=false;
         }
      }
      
      private bool onUpdate; 
      /// <summary>
      /// Pressing a fixed header suspends tree painting until release, so the pressed state is not
      /// drawn. A click on empty space gives a null node, and the lookup exception is swallowed.
      /// </summary>
      private void treeView1_MouseDown(object sender, MouseEventArgs e) {
         TreeNode tn=treeView1.GetNodeAt(e.Location);
         try {
            if(tablaNodos[nodeReflect[tn]].withOutPanel&&!tablaNodos[nodeReflect[tn]].allowCollapse) {
               treeView1.BeginUpdate();
               onUpdate=true;
            }
         }catch {}
      }
      
      /// <summary>
      /// Fixed headers (withOutPanel and not allowCollapse) cannot become the selected node.
      /// Unknown nodes throw in the lookup, the exception is swallowed, and the selection goes
      /// ahead.
      /// </summary>
      private void treeView1_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
         TreeNode tn=e.Node;
         try {
            if(tablaNodos[nodeReflect[tn]].withOutPanel&&!tablaNodos[nodeReflect[tn]].allowCollapse) {
               e.Cancel=true;
            }
         }catch {}
      }

      /// <summary>
      /// Unknown nodes and collapsible ones may collapse. Every other known node is kept open,
      /// which also keeps fixed headers from folding.
      /// </summary>
      private void treeView1_BeforeCollapse(object sender, TreeViewCancelEventArgs e) {
         if(e.Node==null) {
            return;
         }
         if(!nodeReflect.ContainsKey(e.Node)) {
            return;
         }
         if(!tablaNodos.ContainsKey(nodeReflect[e.Node])) {
            return;
         }
         if(tablaNodos[nodeReflect[e.Node]].allowCollapse)
            return;

         e.Cancel=true;
      }
      
      /// <summary>
      /// A click on a collapsible node toggles it. The page is shown on a later loop pass. If sel
      /// is null, the call throws and the catch swallows it, so nothing is shown.
      /// </summary>
      private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e) {
         NodoConfig sel=null;
         if(e.Node!=null&&this.nodeReflect.ContainsKey(e.Node)&&this.tablaNodos.ContainsKey(this.nodeReflect[e.Node])) {
            sel=this.tablaNodos[this.nodeReflect[e.Node]];
         }
         if(sel!=null&&sel.allowCollapse) {
            if(e.Node.IsExpanded)
               e.Node.Collapse();
            else
               e.Node.Expand();
         }
         ThreadHelper.OnNextLoop(new ThreadHelper.THCodeDel(()=> {
            try {
              ShowPanelForNode(sel.id);
            }catch { }
         }));
      }

      /// <summary>
      /// nextVisible, nextChange and nextPaint defer initAfterShow when a page is chosen before the
      /// form is visible: a change becomes a pending paint, and the first paint runs the callback.
      /// </summary>
      private NodoConfig nextVisible;
      private bool nextChange;
      private bool nextPaint;
      /// <summary>
      /// Pages are looked up by id in cPanels.tabContainer. Nodes without a page, and unknown ids,
      /// return before anything is shown.
      /// </summary>
      private void ShowPanelForNode(string idTab) {
         if(!tablaNodos.ContainsKey(idTab))
            return;

         NodoConfig nc=tablaNodos[idTab];

         if(!nc.withPanel)
            return;

         if(nc.initBeforeShow!=null)
            nc.initBeforeShow(cPanels);

         // A null result means there is no tab page for the id, and panelView is just cleared.
         Panel sel = cPanels.tabContainer.TabPages[idTab];
         Panel moved = null;
         if(sel!=null) {
            if(!movedPanels.ContainsKey(sel)) {
               moved=new Panel();
               moved.Size=sel.Size;
               // The controls are copied to a list first because adding a control to moved removes
               // it from sel.Controls, which would change the collection during the loop.
               List<Control> ccs =new List<Control>();
               foreach(Control ctr in sel.Controls)
                  ccs.Add(ctr);

               foreach(Control ctr in ccs)
                  moved.Controls.Add(ctr);

               movedPanels.Add(sel,moved);
            }else {
               moved=movedPanels[sel];
            }
         }

         this.panelView.SuspendLayout();
         // The previous panel is removed, not disposed; it stays in movedPanels for reuse.
         this.panelView.Controls.Clear();
         if(moved!=null)
            this.panelView.Controls.Add(moved);
         
         this.panelView.Refresh();
         // When the form is not yet visible, as during InitValues, the node is remembered and
         // OnVisibleChanged and OnPaint call initAfterShow later.
         if(this.Visible) {
           if(nc.initAfterShow!=null) {
                nc.initAfterShow(cPanels);
           }
         }else {
            this.nextVisible=nc;
            this.nextChange=true;
         }
      }

      /// <summary>
      /// Turns a pending page change into a pending paint once the form becomes visible.
      /// </summary>
      protected override void OnVisibleChanged(EventArgs e) {
         base.OnVisibleChanged(e);
         if(this.Visible) {
          if(this.nextChange) {
                this.nextChange=false;
                this.nextPaint=true;
          }
         }         
      }

      /// <summary>
      /// On the first paint after the form becomes visible, the deferred initAfterShow runs, then
      /// the flag is cleared so it runs only once.
      /// </summary>
      protected override void OnPaint(PaintEventArgs e) {
         base.OnPaint(e);         
         if(this.nextPaint) {
          this.nextPaint=false;
          if(this.nextVisible!=null) {
            if(this.nextVisible.initAfterShow!=null) {
                this.nextVisible.initAfterShow(this.cPanels);
            }
          }
         }
      }
      /// <summary>
      /// The header text is placed 200 px from the right edge at a quarter of the height. For the
      /// 715×45 box: x = 0+715-200 = 515, y = 45/2-45/4 = 22-11 = 11.
      /// </summary>
      private void pictureBox10_Paint(object sender,PaintEventArgs e) {
         e.Graphics.TextRenderingHint=System.Drawing.Text.TextRenderingHint.AntiAlias;
         e.Graphics.DrawString(Lang.getString("Configuration options"),new Font("Arial",14,FontStyle.Bold,GraphicsUnit.Pixel),Brushes.White,new Point(pictureBox10.Location.X+pictureBox10.Width-200,pictureBox10.Height/2-pictureBox10.Height/4));
      }

      /// <summary>
      /// Parents are processed before their children, in display order. Every tree node must be in
      /// nodeReflect and tablaNodos, or the lookup throws.
      /// </summary>
      private void InitDataForTreeNodes() {
         //Nos recorremos el arbol y comprobamos
         Org.Melrotor.MisaTo.PluginBase.Delegates.Proc<TreeNodeCollection> InitNode=null;
         InitNode=delegate(TreeNodeCollection nodes) {
            foreach(TreeNode node in nodes) {
               NodoConfig cnf = tablaNodos[nodeReflect[node]];
               if(cnf.initData!=null)
                  cnf.initData(cnf.containerRef);
               InitNode(node.Nodes);
            }
         };
         InitNode(treeView1.Nodes);
      }

      /// <summary>
      /// Builds the tree recursively: each level gets its sorted children, adds a TreeNode per
      /// child with its icon index, records it in nodeReflect, and then recurses into it.
      /// </summary>
      private void ProcessNodeTree(Dictionary<Image,int> bitmaps,ImageList.ImageCollection imageCol,TreeNodeCollection rama, TreeNode NodePadre,Dictionary<string,NodoConfig> tablaNodos,Dictionary<TreeNode,string> nodeReflect) {

         List<NodoConfig> nextList = this.GetListOrderer4Node(NodePadre,tablaNodos,nodeReflect);
         if(nextList.Count==0)
            return;
         foreach(NodoConfig nodo in nextList) {
            TreeNode next = new TreeNode(nodo.nombreNodo);
            if(nodo.icono!=null) {
               int imgindex;
               // An icon already seen reuses its first index, so both nodes point at the same
               // image slot.
               if(bitmaps.ContainsKey(nodo.icono)) {
                  imgindex=bitmaps[nodo.icono];
               }else {
                  imgindex=bitmaps.Count;
                  bitmaps.Add(nodo.icono,imgindex);
               }
               imageCol.Add(imgindex.ToString(),nodo.icono);
               imageCol.SetKeyName(imgindex,imgindex.ToString());
               next.ImageIndex=imgindex;
               next.SelectedImageIndex=imgindex;
            }
            nodeReflect.Add(next,nodo.id);
            rama.Add(next);
            ProcessNodeTree(bitmaps,imageCol,next.Nodes,next,tablaNodos,nodeReflect);
         }
      }


      /// <summary>
      /// A null node selects the top-level entries. Children are grouped in a SortedDictionary
      /// keyed by priority, so they come out in ascending priority. For firmaRoot: formFirma(1),
      /// prefFirma(2), policFirma(3), advFirma(4). Entries with equal priority keep the table's
      /// enumeration order.
      /// </summary>
      private List<NodoConfig> GetListOrderer4Node(TreeNode node,Dictionary<string,NodoConfig> tablaNodos,Dictionary<TreeNode,string> nodeReflect) {
         string id = null;
         if(node!=null)
            id=nodeReflect[node];
         SortedDictionary<float,List<NodoConfig>> listas=new SortedDictionary<float,List<NodoConfig>>();
         foreach(KeyValuePair<string,NodoConfig> kvp in tablaNodos) {
            if(kvp.Value.idPadre==id) {
               if(!listas.ContainsKey(kvp.Value.priority)) 
                  listas.Add(kvp.Value.priority,new List<NodoConfig>());
               listas[kvp.Value.priority].Add(kvp.Value);
            }
         }
         List<NodoConfig> ret = new List<NodoConfig>();
         foreach(KeyValuePair<float,List<NodoConfig>> kvp in listas) {
            foreach(NodoConfig nc in kvp.Value)
               ret.Add(nc);
         }
         return ret;
      }

      private void enableApplyButton() {
         this.applyBut.Enabled=true;
      }

      /// <summary>
      /// Closing without saving leaves dr as Cancel, unless Apply was pressed earlier, in which
      /// case the dialog still reports OK.
      /// </summary>
      private void cancelBut_Click(object sender, EventArgs e) {
         Close();
      }

      private void aceptaBut_Click(object sender, EventArgs e) {
         this.saveValues();
         Close();
      }

      /// <summary>
      /// Apply stays disabled until a panel reports another change through enableApplyButton.
      /// </summary>
      private void applyBut_Click(object sender, EventArgs e) {
         this.saveValues();
         this.applyBut.Enabled=false;
      }

      /// <summary>
      /// Every way of closing reports dr as the dialog result.
      /// </summary>
      protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
         this.DialogResult=dr;
         base.OnClosing(e);
      }

      /// <summary>
      /// The Future fields get new clones each time, so references taken earlier do not see later
      /// saves. certConfig.mgr is set to the object the temporary copy holds, so both refer to one
      /// manager whatever Clone does with it.
      /// </summary>
      private void saveValues() {
         this.SC_FutureConfig=this.SC_temp.Clone();
         this.SC_FutureConfig.certConfig.mgr=this.SC_temp.certConfig.mgr;
         this.FC_FutureConfig=this.FC_temp.Clone();
         dr=DialogResult.OK;
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Fixed 720×520 layout: header image at the top, option tree on the left, page area at
      /// 212,44, and the button bar at the bottom.
      /// </summary>
      private void InitializeComponent() {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Configurator));
         this.aceptaBut = new Button();
         this.cancelBut = new Button();
         this.applyBut = new Button();
         this.pictureBox10 = new PictureBox();
         this.pictureBox11 = new PictureBox();
         this.panelView = new Panel();
         this.panel5 = new Panel();
         this.label24 = new Label();
         this.label1 = new Label();
         this.treeView1 = new Org.Melrotor.MisaTo.NortaRio.CustomTreeView();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox10)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox11)).BeginInit();
         this.panel5.SuspendLayout();
         this.SuspendLayout();
         // 
         // aceptaBut
         // 
         this.aceptaBut.BackColor = SystemColors.Control;
         this.aceptaBut.ImeMode = ImeMode.NoControl;
         this.aceptaBut.Location = new Point(491, 9);
         this.aceptaBut.Name = "aceptaBut";
         this.aceptaBut.Size = new Size(97, 32);
         this.aceptaBut.TabIndex = 1;
         this.aceptaBut.Text = "Accept";
         this.aceptaBut.UseVisualStyleBackColor = true;
         this.aceptaBut.Click += new EventHandler(this.aceptaBut_Click);
         // 
         // cancelBut
         // 
         this.cancelBut.BackColor = SystemColors.Control;
         this.cancelBut.ImeMode = ImeMode.NoControl;
         this.cancelBut.Location = new Point(603, 9);
         this.cancelBut.Name = "cancelBut";
         this.cancelBut.Size = new Size(97, 32);
         this.cancelBut.TabIndex = 2;
         this.cancelBut.Text = "Cancel";
         this.cancelBut.UseVisualStyleBackColor = true;
         this.cancelBut.Click += new EventHandler(this.cancelBut_Click);
         // 
         // applyBut
         // 
         this.applyBut.BackColor = SystemColors.Control;
         this.applyBut.Enabled = false;
         this.applyBut.ImeMode = ImeMode.NoControl;
         this.applyBut.Location = new Point(378, 9);
         this.applyBut.Name = "applyBut";
         this.applyBut.Size = new Size(97, 32);
         this.applyBut.TabIndex = 3;
         this.applyBut.Text = "Apply";
         this.applyBut.UseVisualStyleBackColor = true;
         this.applyBut.Click += new EventHandler(this.applyBut_Click);
         // 
         // pictureBox10
         // 
         this.pictureBox10.BackColor = Color.FromArgb(9, 40, 180);
         this.pictureBox10.Image = Resources.img_cabecera;
         this.pictureBox10.ImeMode = ImeMode.NoControl;
         this.pictureBox10.Location = new Point(0, 0);
         this.pictureBox10.Name = "pictureBox10";
         this.pictureBox10.Size = new Size(715, 45);
         this.pictureBox10.TabIndex = 5;
         this.pictureBox10.TabStop = false;
         this.pictureBox10.Paint += new PaintEventHandler(this.pictureBox10_Paint);
         // 
         // pictureBox11
         // 
         this.pictureBox11.Image = Resources.img_pie;
         this.pictureBox11.ImeMode = ImeMode.NoControl;
         this.pictureBox11.Location = new Point(0, 0);
         this.pictureBox11.Name = "pictureBox11";
         this.pictureBox11.Size = new Size(349, 50);
         this.pictureBox11.TabIndex = 6;
         this.pictureBox11.TabStop = false;
         // 
         // panelView
         // 
         this.panelView.Location = new Point(212, 44);
         this.panelView.Name = "panelView";
         this.panelView.Size = new Size(500, 392);
         this.panelView.TabIndex = 7;
         // 
         // panel5
         // 
         this.panel5.BackColor = Color.FromArgb(9, 90, 187);
         this.panel5.Controls.Add(this.pictureBox11);
         this.panel5.Controls.Add(this.applyBut);
         this.panel5.Controls.Add(this.aceptaBut);
         this.panel5.Controls.Add(this.cancelBut);
         this.panel5.Location = new Point(0, 436);
         this.panel5.Name = "panel5";
         this.panel5.Size = new Size(714, 52);
         this.panel5.TabIndex = 8;
         // 
         // label24
         // 
         this.label24.BackColor = Color.DarkGray;
         this.label24.ImeMode = ImeMode.NoControl;
         this.label24.Location = new Point(212, 48);
         this.label24.Name = "label24";
         this.label24.Size = new Size(2, 385);
         this.label24.TabIndex = 9;
         // 
         // label1
         // 
         this.label1.BackColor = Color.White;
         this.label1.ImeMode = ImeMode.NoControl;
         this.label1.Location = new Point(1, 46);
         this.label1.Name = "label1";
         this.label1.Size = new Size(210, 5);
         this.label1.TabIndex = 0;
         // 
         // treeView1
         // 
         this.treeView1.BackColor = Color.White;
         this.treeView1.BorderStyle = BorderStyle.None;
         this.treeView1.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
         this.treeView1.Location = new Point(1, 51);
         this.treeView1.Margin = new Padding(3, 15, 3, 3);
         this.treeView1.Name = "treeView1";
         this.treeView1.Size = new Size(210, 383);
         this.treeView1.TabIndex = 4;
         // 
         // Configurator
         // 
         this.AutoScaleMode = AutoScaleMode.None;
         this.BackColor = Color.FromArgb(240, 240, 240);
         this.ClientSize = new Size(714, 487);
         this.Controls.Add(this.label24);
         this.Controls.Add(this.panel5);
         this.Controls.Add(this.pictureBox10);
         this.Controls.Add(this.label1);
         this.Controls.Add(this.treeView1);
         this.Controls.Add(this.panelView);
         this.DoubleBuffered = true;
         this.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
         this.FormBorderStyle = FormBorderStyle.FixedSingle;
         this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
         this.MaximizeBox = false;
         this.MaximumSize = new Size(720, 520);
         this.MinimizeBox = false;
         this.MinimumSize = new Size(720, 520);
         this.Name = "Configurator";
         this.SizeGripStyle = SizeGripStyle.Hide;
         this.StartPosition = FormStartPosition.CenterScreen;
         this.Text = "Configuration";
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox10)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox11)).EndInit();
         this.panel5.ResumeLayout(false);
         this.ResumeLayout(false);
      }
   }
}
