// Stand-in for the CAD host's documents: each open drawing has a database and an editor; strings
// sent for execution wait in a queue that the runner reads before its own input.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public partial class Document
    {
        internal Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; private set; }
        public Editor Editor { get; }
        public string Name { get; }

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Application.DocumentManager.PendingInput.Enqueue(command);
        }

        internal void Close()
        {
            Database?.Dispose();
            Database = null;
        }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public partial class DocumentCollection : IEnumerable
    {
        private readonly List<Document> m_documents = new List<Document>();

        /// <summary>Text sent with SendStringToExecute, read by the runner as typed input.</summary>
        public Queue<string> PendingInput { get; } = new Queue<string>();

        public event DocumentCollectionEventHandler DocumentToBeDestroyed;

        public int Count => m_documents.Count;

        public Document MdiActiveDocument { get; set; }

        /// <summary>Opens a new drawing from a template name (ignored here) and makes it active.</summary>
        public Document Add(string templateFileName)
        {
            int number = m_documents.Count + 1;
            return Open(new Database(true, false), "Drawing" + number + ".dwg");
        }

        /// <summary>Makes a document of the given database and activates it.</summary>
        public Document Open(Database database, string name)
        {
            Document document = new Document(database, name);
            m_documents.Add(document);
            MdiActiveDocument = document;
            return document;
        }

        /// <summary>Closes a document: listeners hear of it first, then its database goes.</summary>
        public void CloseDocument(Document document)
        {
            DocumentToBeDestroyed?.Invoke(this, new DocumentCollectionEventArgs(document));
            m_documents.Remove(document);
            if (MdiActiveDocument == document)
                MdiActiveDocument = m_documents.Count > 0 ? m_documents[m_documents.Count - 1] : null;
            document.Close();
        }

        public IEnumerator GetEnumerator() => m_documents.GetEnumerator();
    }
}
