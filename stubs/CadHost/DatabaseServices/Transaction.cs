// Stand-in for the CAD host's transactions. Opening an object for write records a copy of it;
// Commit keeps the changes (a nested transaction hands its records and open objects to its
// parent), Abort or Dispose without Commit (of it, or of an outer one) puts every recorded object
// back and erases the objects added in it. An object held open for read by an open-close
// transaction cannot be opened for write again (UpgradeOpen is the way), and no entity on a locked
// layer can be opened for write. What the native side changed in a transaction outside the
// drawing (a data-cache row) is undone with it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

[assembly: InternalsVisibleTo("Native")]

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class TransactionManager
    {
        internal readonly List<Transaction> m_stack = new List<Transaction>();

        internal TransactionManager() { }

        public Transaction TopTransaction => m_stack.Count == 0 ? null : m_stack[m_stack.Count - 1];

        public virtual Transaction StartTransaction()
        {
            Transaction transaction = new Transaction(this);
            m_stack.Add(transaction);
            return transaction;
        }

        public virtual OpenCloseTransaction StartOpenCloseTransaction() => new OpenCloseTransaction(this);

        public virtual DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);

        public virtual DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => Top.GetObject(id, mode, openErased);

        public virtual void AddNewlyCreatedDBObject(DBObject obj, bool add) => Top.AddNewlyCreatedDBObject(obj, add);

        private Transaction Top => TopTransaction ?? throw new AcException(ErrorStatus.NoActiveTransactions);
    }

    public class Transaction : DisposableWrapper
    {
        internal readonly Dictionary<DBObject, bool> m_opens = new Dictionary<DBObject, bool>();
        private readonly Dictionary<DBObject, DBObject> m_undo = new Dictionary<DBObject, DBObject>();
        private readonly List<Action> m_onAbort = new List<Action>();
        private bool m_ended;

        internal Transaction(TransactionManager manager)
        {
            TransactionManager = manager;
        }

        public TransactionManager TransactionManager { get; }

        public virtual DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false);

        public virtual DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            DBObject obj = id.Object;
            if (obj?.Database == null)
                throw new AcException(id.IsNull ? ErrorStatus.NullObjectId : ErrorStatus.NotInDatabase);
            if (obj.IsErased && !openErased)
                throw new AcException(ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite && !(m_opens.TryGetValue(obj, out bool write) && write))
                CheckWritable(obj, null);
            Keep(obj, mode == OpenMode.ForWrite);
            return obj;
        }

        public virtual void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add)
                RecordAdded(obj);
        }

        public virtual void Commit() => End(true);

        public virtual void Abort() => End(false);

        protected override void Dispose(bool disposing)
        {
            if (!m_ended)
                End(false);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Refuses a write-open while an open-close transaction other than 'self' holds the object,
        /// or while the entity's layer is locked.
        /// </summary>
        internal static void CheckWritable(DBObject obj, Transaction self)
        {
            foreach (Transaction t in obj.m_openers)
                if (t is OpenCloseTransaction && t != self)
                    throw new AcException(t.m_opens[obj] ? ErrorStatus.WasOpenForWrite : ErrorStatus.WasOpenForRead);
            if (obj is Entity entity && entity.IsOnLockedLayer)
                throw new AcException(ErrorStatus.OnLockedLayer);
        }

        /// <summary>Holds the object open in this transaction; a write-open records its state first.</summary>
        internal void Keep(DBObject obj, bool write)
        {
            if (!m_opens.TryGetValue(obj, out bool wasWrite))
                obj.m_openers.Add(this);
            m_opens[obj] = write || wasWrite;
            if (write && !wasWrite)
            {
                Record(obj);
                if (this is OpenCloseTransaction)
                    TransactionManager.TopTransaction?.Record(obj);
            }
        }

        private void Record(DBObject obj)
        {
            if (!m_undo.ContainsKey(obj))
                m_undo[obj] = obj.CopyWith(id => id);
        }

        /// <summary>Runs the action when the transaction (or an outer one it was committed into) is aborted.</summary>
        internal void OnAbort(Action undo) => m_onAbort.Add(undo);

        internal void RecordAdded(DBObject obj)
        {
            if (!m_undo.ContainsKey(obj))
                m_undo[obj] = null;
            if (!m_opens.ContainsKey(obj))
                obj.m_openers.Add(this);
            m_opens[obj] = true;
            obj.m_direct = false;
        }

        private void End(bool commit)
        {
            if (m_ended)
                throw new AcException(ErrorStatus.InvalidOpenState);
            Transaction parent = null;
            if (!(this is OpenCloseTransaction))
            {
                List<Transaction> stack = TransactionManager.m_stack;
                while (!commit && stack.Contains(this) && TransactionManager.TopTransaction != this)
                    TransactionManager.TopTransaction.End(false);
                if (TransactionManager.TopTransaction != this)
                    throw new AcException(ErrorStatus.NotTopTransaction);
                stack.RemoveAt(stack.Count - 1);
                parent = TransactionManager.TopTransaction;
            }
            m_ended = true;
            if (commit)
                parent?.m_onAbort.AddRange(m_onAbort);
            else
                m_onAbort.ForEach(undo => undo());
            foreach (KeyValuePair<DBObject, DBObject> entry in m_undo)
            {
                if (commit)
                {
                    if (parent != null && !parent.m_undo.ContainsKey(entry.Key))
                        parent.m_undo[entry.Key] = entry.Value;
                }
                else if (entry.Value == null)
                    entry.Key.m_erased = true;
                else
                    entry.Key.RestoreFrom(entry.Value);
            }
            foreach (KeyValuePair<DBObject, bool> open in m_opens)
            {
                open.Key.m_openers.Remove(this);
                if (commit && parent != null)
                {
                    parent.Keep(open.Key, false);
                    parent.m_opens[open.Key] |= open.Value;
                }
            }
        }
    }

    /// <summary>Opens objects directly; it is not on the transaction stack.</summary>
    public class OpenCloseTransaction : Transaction
    {
        internal OpenCloseTransaction(TransactionManager manager) : base(manager) { }
    }
}
