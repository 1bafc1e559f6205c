using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;

using de.talviza.pd.janusServerProxy;

using System.Xml;





namespace de.talviza.gui
{
    /// <summary>
    /// Representiert eine Janus Server Dialogbox. Die Dialogbox wird auf folgende Weise angzeigt:
    /// <code>
    /// JForm myDialog = new JForm(...);
    /// myDialog.show();
    /// </code>
    /// </summary>
    public class JForm :IDisposable
    {
        /// <summary>
        /// Ein Objekt der Klasse JForm.BaseObjectChangedEventArgs wird bei Auftreten des <code>JForm.BaseObjectChanged</code>
        /// Events übergeben. Es enthält eine Referenz auf das neue Basisobjekt.
        /// </summary>
        public class BaseObjectChangedEventArgs :EventArgs
        {
            /// <summary>
            /// Das Basisobjekt der Dialogbox.
            /// </summary>
            private PDObject baseObject;

            /// <summary>
            /// Erstellt ein <code>JForm.BaseOnjectChangedEventArgs</code> Objekt.
            /// </summary>
            /// <param name="baseObject">Das Basisobjekt einer Dialogbox.</param>
            public BaseObjectChangedEventArgs(PDObject baseObject)
            {
                this.baseObject=baseObject;
            }
            
            /// <summary>
            /// Das Basisobjekt der Dialogbox.
            /// </summary>
            public PDObject BaseObject
            {
                get{return this.baseObject;}
                set{this.baseObject=value;}
            }
        }

        /// <summary>
        /// Signatur eines Handlers für das <code>JForm.BaseObjectChanged</code> Event.
        /// </summary>
        public delegate void BaseObjectChangedEventHandler(object sender,BaseObjectChangedEventArgs e);

        
        /// <summary>
        /// Event das bei Änderung des Basisobjektes einer Dialogbox geworfen wird.
        /// Die im <code>JForm.BaseObjectChangedEventArgs</code> Parameter enthaltene
        /// Objektreferenz enthält den veränderten Ausdruck auf der transaktionsfähigen
        /// Kopie des Basisobjektes einer Dialogbox.
        /// </summary>
        public event BaseObjectChangedEventHandler BaseObjectChanged;
        
        /// <summary>
        /// Tritt nachdem ein Janus Dialog vollständig initialisiert wurde auf.
        /// </summary>
        public event EventHandler FormInitialized;
        
        /// <summary>
        /// Tritt nachdem die in der JanusXP Datei angegebenen Werte gesetzt wurden auf.
        /// </summary>
        public event EventHandler SetControlDataCalled;
        
        /// <summary>
        /// Tritt nachdem die in der JanusXP Datei angegebenen Werte abgefragt wurden auf.
        /// </summary>
        public event EventHandler GetControlDataCalled;
        
        /// <summary>
        /// Das Anwendungsverzeichnis
        /// </summary>
        private string applicationDir;
        
        /// <summary>
        /// <code>true</code> wenn dieses Objekt schon disposed wurde.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Der Name der Modellklasse deren Objekte mit diesem JForm Objekt editiert werden können.
        /// </summary>
        private string modelClass;

        /// <summary>
        /// Der Titel des Dialogfensters.
        /// </summary>
        private string title;

        /// <summary>
        /// Das JPanel das den gesamten Dialoginhalt darstellt.
        /// </summary>
        private JPanel mainPanel;

        /// <summary>
        /// Das .Net Form Objekt das den Dialog darstellt.
        /// </summary>
        private Form netForm;
        
        /// <summary>
        /// Die Objektdefinition, die zu dem windesignobjekt/datadictionary/fwmasken gehört, welches die XML enthält
        /// </summary>
        private PDMeta pdMeta;
        
        /// <summary>
        /// Das PD Originalobjekt.
        /// </summary>
        PDObject realObject;

        /// <summary>
        /// Das transaktionsfähige PD-Objekt dessen Attribute editiert werden.
        /// </summary>
        PDObject transObject;

        /// <summary>
        /// Die Nummer der Editiersperr-Gruppe unter der Objektsperren für diese Dialogbox getätigt werden.
        /// </summary>
        int lockGroup;

        /// <summary>
        /// Die EventHandler-Instanz der ehemaligen Delphi-Version.
        /// Diese kann im XSLT-Dokument bei den Controls mit co_prefix="pEventHandler^"
        /// referenziert werden. Kommt im .NET Object vor, weil es von einer Janus Dialoginstanz (de.talviza.gui.JForm) aus referenziert wird			</summary>
    	private object eventHandlerInstance;
        
        /// <summary>
        /// Die für das kommerzielle Produkt das derzeit einzige Sprache.
        /// </summary>
        public enum LanguageT
        {
            De
        };

        /// <summary>
        /// Die für diese Dialogbox benutzte Sprache.
        /// </summary>
        LanguageT language;

        /// <summary>
        /// Erstellt und initialisiert eine neue Dialoginstanz.
        /// </summary>
        /// <param name="applicationDir">Das Verzeichnis in dem sich die Datei mit der JForm-Beschreibung befindet.</param>
        /// <param name="xmlDesc">Das XML-Dokument das die XSLT-Transformierte JForm Beschreibung beinhaltet.</param>
        /// <param name="pIPDMeta">Die PDMeta.</param>
        /// <param name="pIPDObject">Das als Basisobjekt zu editierende Objekt.</param>
        public JForm(string applicationDir,string xmlDesc,IPDMeta pIPDMeta,IPDObject pIPDObject)
        {
        	this.applicationDir=applicationDir;

        	//	Der Objektbaum der Modelklasse zu dem das Transaktionsobjekt gehört
            this.pdMeta=PDMeta.createInstance(pIPDMeta,Assembly.GetExecutingAssembly(),false);

            //	Das Wurzelobjekt holen
    		this.realObject=new PDObject(pIPDObject);

            // Each dialog gets its own lock group, so the write lock and transaction below are
            // tied to this instance and released together in Dispose.
            this.lockGroup=pdMeta.PDClass.newLockGroup();

    		//	Editiersperre setzen
    	    if(this.pdMeta.PDClass.createLock(this.realObject,LockMode.LockAll,this.lockGroup,this.realObject.ClientInfo))
    	    {
        		//	Transaktionsobjekt holen
        	    this.transObject=this.pdMeta.PDClass.newTransaction(this.realObject,this.lockGroup,this.realObject.ClientInfo);
    	    }

            // The form must exist before createFromXml, which sets its minimum and maximum size.
            this.netForm=new Form();
            this.createFromXml(xmlDesc);
            // init runs after the whole control tree is parsed, so every child can reach its JForm
            // and the transaction object.
            this.mainPanel.init();
            // The client size is taken from the main panel only after init has applied its
            // preferred bounds.
            this.netForm.ClientSize=this.mainPanel.PreferredSize;
            this.netForm.Text=this.title;
            
            this.netForm.Controls.Add(mainPanel.NetContainerControl);
		}

        /// <summary>
        /// Implementierung von IDisposable.Dispose.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing, so show followed by an explicit Dispose releases the
            // server lock only once.
            if (!this.disposed)
            {
            	this.Dispose(true);
            	System.GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Disposed dieses Objekt.
        /// </summary>
        /// <param name="disposing">>Wenn disposing true ist, wurde Dispose explizit vom Benutzer aufgerufen.
        /// Die Methode ersetzt dann auch die in ihre Referenz haltenden Subobjekte.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
        	   // The transaction copy and its lock exist only if the lock succeeded in the
        	   // constructor and no OK commit has since cleared transObject.
        	   if(this.transObject!=null)
               {
                   // The transaction copy is deleted on the server before the lock on the original
                   // is released.
                   this.pdMeta.PDClass.deleteObject(this.transObject,this.realObject.ClientInfo);
                   this.pdMeta.PDClass.removeLock(this.realObject,this.lockGroup);
                   this.transObject.Dispose();
               }

               this.realObject.Dispose();
               // The lock group is removed last, after the lock it holds.
               this.pdMeta.PDClass.removeLockGroup(this.lockGroup);
            }
            
            // The flag is set for both paths, so the finalizer never runs cleanup twice.
            this.disposed=true;
        }

        /// <summary>
        /// Die Finalisierungsmethode für Dialoginstanzen.
        /// </summary>
        ~JForm()
        {
            // From the finalizer only the flag is set; server objects are not touched, because
            // other managed objects may already be finalized.
            if (!this.disposed)
            {
                this.Dispose(false);
            }
        }

        /// <summary>
        /// 	Baut die Janus-Dialogbox aus der XML-Beschreibung auf.
        /// </summary>
        /// <param name="xmlDesc">Der Janus-Dialogboxenbeschreibung im XML-Format.</param>
        private void createFromXml(string xmlDesc)
        {
            //	den XML-Speicher laden
            XmlDocument xmldoc = new XmlDocument();
            System.IO.TextReader xmlStream=new StringReader(xmlDesc);
            XmlTextReader textReader=new System.Xml.XmlTextReader(xmlStream);
            // With the resolver set to null, no external entities or DTDs are fetched while the
            // description is read.
            textReader.XmlResolver=null;
            System.Xml.XmlValidatingReader validatingReader=new XmlValidatingReader(textReader);
            validatingReader.XmlResolver=null;

            xmldoc.Load(validatingReader);
            textReader.Close();

        	//	das Dokumentelement
            XmlElement docElement = xmldoc.DocumentElement;
            
        	// auslesen von Dokumentweiten Attributen
            modelClass=docElement.GetAttribute("modelClass");

            //	Dialogtitel: das Title-Element in der Sprache des Dialogs, wie beim JGroupBox
            if(this.language==LanguageT.De)
            {
                XmlElement titleElement=docElement.SelectSingleNode("Title[@lang='de']") as XmlElement;
                if(titleElement!=null)
                    this.title=titleElement.GetAttribute("value");
            }

            // A zero size means no limit in Windows Forms, so missing min or max attributes leave
            // the form unbounded.
            System.Drawing.Size minSize=new Size(0,0);
            System.Drawing.Size maxSize=new Size(0,0);

            // int.Parse throws on a non-numeric value, and the dialog is then not built.
            if(docElement.HasAttribute("minWidth"))
                minSize.Width = int.Parse(docElement.GetAttribute("minWidth"));
            if(docElement.HasAttribute("minHeight"))
                minSize.Height = int.Parse(docElement.GetAttribute("minHeight"));
            if(docElement.HasAttribute("maxWidth"))
                maxSize.Width = int.Parse(docElement.GetAttribute("maxWidth"));
            if(docElement.HasAttribute("maxHeight"))
                maxSize.Height = int.Parse(docElement.GetAttribute("maxHeight"));
            

            this.netForm.MinimumSize=minSize;
            this.netForm.MaximumSize=maxSize;

            //	Event Handling
            XmlElement xmlElementEH = docElement.SelectSingleNode("EventHandlerInstance") as XmlElement;

        	// The event-handler element is optional; without it EventHandlerInstance stays null.
        	if(xmlElementEH!=null)
        	{
                this.createEventHandlerInstance(xmlElementEH.GetAttribute("assembly"),xmlElementEH.GetAttribute("class"));
        	}
            
        	//	Layout
            XmlElement xmlPanelElement=xmldoc.DocumentElement.SelectSingleNode("Panel") as XmlElement;
            // A null parent makes the panel the root, and it reaches this form through the third
            // argument.
            this.mainPanel=JPanel.createPanelFromXml(xmlPanelElement,null,this);
        }

        /// <summary>
        /// Startet die modale Darstellung der Dialogbox. 
        /// Daten werden aus dem Objektmodel in die Eingabefelder gelanden und die Eingabefelder
        /// auf eine dem Gegenstandstype optimale Größe skaliert und platziert.
        /// </summary>
        public void show()
        {
            // Data is loaded into the fields before the modal loop starts, so the first paint
            // shows the object values.
            this.setControlData();
            netForm.StartPosition=FormStartPosition.CenterParent;
            // ShowDialog returns when OK or Cancel disposes the form, or when the window is
            // closed.
            this.netForm.ShowDialog();
            // Disposing here releases the lock and the transaction on every way out of the dialog,
            // including the close box.
            this.Dispose();
        }

        public void layout()
        {
            
        }

        /// <summary>
        /// Die für diese Dialogbox definierten Attribute werden von dem Objektmodel in
        /// die einzelnen Dialogfelder geladen.
        /// </summary>
        public void setControlData()
        {
            this.mainPanel.setControlData();
        }
        
        /// <summary>
        /// Die für diese Dialoginstanz definierten Attribute werden vom Objektmodel in
        /// die einzelnen Dialogfelder geschrieben.
        /// </summary>
        public void getControlData()
        {
            this.mainPanel.getControlData();
        }
        
        /// <summary>
        /// Lies Attribute aus den Eingabefeldern und schreibt sie auf das Objektmodel.
        /// Wird der Parameter fClose auf true gesetzt, wird das Objektmodel auf den Server
        /// übertragen und das zugreifende Fenster wird beendet.
        /// </summary>
        /// <param name="fClose"> Wenn true wird das Diaalogfenster beendet und die Daten auf den Server übertragen.</param>
        public void apply(bool fClose)
        {
            // Without the edit lock there is no transaction copy, so nothing is taken over.
            if(this.transObject==null)
            {
                MessageBox.Show("Das Objekt ist gesperrt, die Daten können nicht übernommen werden!");
                return;
            }

            //	Daten aus Eingabefeldern holen
            getControlData();
    		
            //	Konsistenstests
            if(this.transObject.checkConstraintsAndCommit(this.realObject,false)==0) // keine Fehler aufgetreten
            {
            	// After a successful OK commit, transObject is cleared so Dispose neither deletes
            	// the copy nor removes the lock again.
            	if(fClose)
                {
            	    this.transObject.Dispose();
            	    this.transObject=null;
        		    this.netForm.Dispose();
                }
            	else
            	{
    			    // Apply keeps the dialog open, so a new transaction copy is taken from the
    			    // committed original for further edits; the committed copy is released.
    			    this.transObject.Dispose();
    			    this.transObject=this.pdMeta.PDClass.newTransaction(this.realObject,this.lockGroup,this.realObject.ClientInfo);

                    // Bound controls listen to this event and switch to the new copy; without it
                    // they would keep writing into the committed one.
                    BaseObjectChangedEventArgs baseObjectChangedEventArgs=new BaseObjectChangedEventArgs(this.transObject);
            	
            	    //	zugreifende Dialoge über BaseObject-Änderungen beim Apply benachrichtigen
                    if(this.BaseObjectChanged!=null)
                        this.BaseObjectChanged(this,baseObjectChangedEventArgs);
            	}
            }else{
                // On a failed check the transaction and the dialog stay as they are, so the user
                // can correct the input.
                MessageBox.Show("Die eingegebenen Daten sind fehlerhaft!");
            }
        }
        
        /// <summary>
        /// Dialogfelder einlesen, auf Basisobjekt speichern und Dialog schließen.
        /// </summary>
        public void doOk()
        {
            this.apply(true);
        }

        /// <summary>
        /// Dialogfeld schließen ohne Daten zu übernehmen.
        /// </summary>
        public void doCancel()
        {
            // Nothing is read back from the fields; the transaction copy is discarded later in
            // Dispose.
            this.netForm.Dispose();
        }

        /// <summary>
        /// Erzeugt die EventHandler-Instanz für diesen Dialog.
        /// </summary>
        /// <param name="sAssemblyPath"></param>
        /// <param name="sEventHandlerClass"></param>
        private void createEventHandlerInstance(string sAssemblyPath,string sEventHandlerClass)
        {
            // A failed load is only reported; the dialog keeps working without a handler instance.
            try
            {
                //	Das Assembly, in dem die EventHandler-Instanz enthalten ist, laden
                System.Reflection.Assembly a=Assembly.LoadFrom(Path.Combine(applicationDir,sAssemblyPath));

                //	Eine Instanz der EventHandler-Klasse erzeugen.
                this.eventHandlerInstance=a.CreateInstance(sEventHandlerClass);
            }catch(Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Beim Laden des Assemblys '"+sAssemblyPath+"' ist ein Fehler aufgetreten: "+e.ToString());
            }
            
        }

        /// <summary>
        /// Das Basisobjekt zzu dem Editiersperre besteht; ohne Editiersperre das Original, das nur
        /// angezeigt und nie geschrieben wird.
        /// </summary>
        public PDObject BaseObject
        {
            get { return this.transObject!=null ? this.transObject : this.realObject;}
        }

        /// <summary>
        /// Die dem Basisobjekt zugrunde liegende Objektdefinition.
        /// </summary>
        public PDMeta PDMeta
        {
            get {return this.pdMeta;}
        }

        public object EventHandlerInstance
        {
            get{return this.eventHandlerInstance;}
        }

        public LanguageT Language
        {
            get{return this.language;}
        }
    }
}
