/*
 * Opens the data description editor for a model given as XML and hands back the edited description
 * plus a list of object names and classes. The show method copies its arguments into fields and
 * runs showThread on a new STA thread, then waits for it with Join. showThread parses and
 * validates the model XML and builds a JModel from it. It then opens the editor dialog and, on OK,
 * writes the results back into the shared fields, which show reads once the thread has finished.
 * setHelpFile only takes effect if it is called before show.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace de.talviza.gui.dataSpecifier
{
    [ComVisible(true)]
    public class DataDescriptionEditorAccess : IDataDescriptionEditorAccess
    {
        [STAThread]
        private static void Main()
        {
            DataDescriptionEditorAccess dde = new DataDescriptionEditorAccess();
            string descriptionXml, objectSpecs;
            // Launches the editor with empty inputs and discards both outputs.
            dde.show("", "", "", Language.de, null, null, null, out descriptionXml, out objectSpecs);
        }

        public bool show(string modelXml, string descriptionRoot,
            string descriptionFile, Language lang,
            string[] openedClasses, string[] descriptionObjectsToCreate, string[] descriptionObjectIds,
            out string descriptionXml, out string objectSpecs)
        {
            this.modelXml = modelXml;
            this.descriptionRoot = descriptionRoot;
            this.descriptionFile = descriptionFile;
            this.openedClasses = openedClasses;
            this.descriptionObjectsToCreate = descriptionObjectsToCreate;
            this.descriptionObjectIds = descriptionObjectIds;
            this.language = lang;
            // Both results are reset so that nothing from an earlier call leaks into this one; a
            // null descriptionXml is the signal that the dialog was not confirmed.
            this.descriptionXml = null;
            this.objectSpecs.Length = 0;

            // A Windows Forms dialog needs a single-threaded apartment, so the work runs on its
            // own STA thread. Join blocks the caller until the dialog is closed, so the fields are
            // only read after showThread has written them.
            Thread showThread = new Thread(new ThreadStart(this.showThread));
            showThread.ApartmentState = ApartmentState.STA;
            showThread.Start();
            showThread.Join();

            // descriptionXml is set only when the dialog closed with OK, so every other path,
            // including load errors, returns false with two empty strings.
            if (this.descriptionXml != null)
            {
                descriptionXml = this.descriptionXml;
                objectSpecs = this.objectSpecs.ToString();
                return true;
            }
            else
            {
                descriptionXml = "";
                objectSpecs = "";
                return false;
            }
        }

        public void setHelpFile(string sHelpFile)
        {
            this.helpFile = sHelpFile;
        }

        public void showThread()
        {
            // Erzeuge XmlElement aus Model-XML-Repräsentation.
            // Dabei Validierung des XML-Models gegen das XML-Schema.
            XmlDocument doc = new XmlDocument();
            XmlTextReader txtReader = new XmlTextReader(new StringReader(modelXml));
            // With a handler attached, schema validation problems go to ValidationCallBack and
            // loading continues; only malformed XML raises the XmlException caught below.
            XmlValidatingReader validator = new XmlValidatingReader(txtReader);
            validator.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
            try
            {
                doc.Load(validator);
            }
            catch (XmlException ex)
            {
                MessageBox.Show(ex.Message);
                // Returning here leaves descriptionXml null, so show reports false.
                return;
            }
            txtReader.Close();

            JModel model = JModel.createJModelFromXml(doc.DocumentElement);

            DataDescriptionEditor dde;
            // A non-empty descriptionRoot takes precedence; descriptionFile is used only when the
            // root is null or empty.
            if (descriptionRoot != null && descriptionRoot != "")
            {
                dde = new DataDescriptionEditor(model, new ModelDescription(descriptionRoot), this.language,
                    this.openedClasses, this.descriptionObjectsToCreate,
                    this.descriptionObjectIds);
            }
            else
            {
                try
                {
                    dde = new DataDescriptionEditor(model, descriptionFile, this.language,
                        this.openedClasses, this.descriptionObjectsToCreate,
                        this.descriptionObjectIds);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
            }

            // The help file is applied only if setHelpFile was called beforehand.
            if (helpFile != null)
            {
                dde.HelpFile = helpFile;
            }
            DialogResult result = dde.ShowDialog();
            if (result == DialogResult.OK)
            {
                this.descriptionXml = dde.ModelDescriptionXml;

                // Baue String für Objektinitialisierung im Python-Modul
                string[] objectNames = dde.ObjectNames;
                string[] objectClasses = dde.ObjectClasses;

                // The names and classes are paired by index and joined with "|". For example,
                // names ["a","b"] and classes ["X","Y"] give "a|X|b|Y". If the lengths differ,
                // objectSpecs stays empty while descriptionXml is still set, so show returns true
                // with empty specs.
                if (objectNames.Length == objectClasses.Length)
                {
                    for (int ii = 0; ii < objectNames.Length; ++ii)
                    {
                        if (ii > 0)
                            this.objectSpecs.Append("|");
                        this.objectSpecs.Append(objectNames[ii]);
                        this.objectSpecs.Append("|");
                        this.objectSpecs.Append(objectClasses[ii]);
                    }
                }
            }
        }

        // Display the validation error.
        public void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            // Each validation problem opens its own message box, and loading goes on afterwards.
            MessageBox.Show(args.Message);
        }

        /// <summary>
        /// These fields carry the inputs and results between show on the calling thread and
        /// showThread on the STA thread.
        /// </summary>
        private string modelXml;
        private string descriptionRoot;
        private string descriptionXml;
        private string descriptionFile;
        private string helpFile;
        private string[] openedClasses;
        private string[] descriptionObjectsToCreate;
        private string[] descriptionObjectIds;
        private Language language;

        /// <summary>
        /// The builder is reused across calls and is emptied by show before each run.
        /// </summary>
        StringBuilder objectSpecs = new StringBuilder();        
    }
}
